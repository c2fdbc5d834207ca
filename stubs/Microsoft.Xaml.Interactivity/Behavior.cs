// Stand-in for the Microsoft.Xaml.Interactivity library (WinUI behaviors), which is not served
// here: only the Behavior<T> base that StyledTextBehavior derives from.
using Microsoft.UI.Xaml;

namespace Microsoft.Xaml.Interactivity;

/// <summary>
/// Adds behaviour to the element it is attached to.
/// </summary>
/// <typeparam name="T">The type of element the behaviour attaches to.</typeparam>
public abstract class Behavior<T> : DependencyObject where T : DependencyObject
{
    /// <summary>The element the behaviour is attached to, or null.</summary>
    public T? AssociatedObject { get; private set; }

    /// <summary>Attaches the behaviour to an element.</summary>
    public void Attach(DependencyObject associatedObject)
    {
        AssociatedObject = (T)associatedObject;
        OnAttached();
    }

    /// <summary>Detaches the behaviour from its element.</summary>
    public void Detach()
    {
        OnDetaching();
        AssociatedObject = null;
    }

    /// <summary>Called once the behaviour is attached.</summary>
    protected virtual void OnAttached()
    {
    }

    /// <summary>Called before the behaviour is detached.</summary>
    protected virtual void OnDetaching()
    {
    }
}
