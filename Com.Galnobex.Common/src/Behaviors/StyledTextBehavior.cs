using Com.Galnobex.Common.Definitions;

using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.Xaml.Interactivity;

namespace Com.Galnobex.Common.Behaviors;

/// <summary>
/// Permit bold/regular styling in a <see cref="TextBlock"/>
/// </summary>
public class StyledTextBehavior : Behavior<TextBlock>
{
    /// <summary>
    /// DependencyProperty for StringItems.
    /// </summary>
    public static readonly DependencyProperty StringItemsProperty =
        DependencyProperty.Register(
            nameof(StringItems),
            typeof(StringItem[]),
            typeof(StyledTextBehavior),
            new PropertyMetadata(null, OnStringItemsChanged));

    /// <summary>
    /// Contains collection of string items to be displayed with bold speficications.
    /// </summary>
    public StringItem[]? StringItems
    {
        get => (StringItem[]?)GetValue(StringItemsProperty);
        set => SetValue(StringItemsProperty, value);
    }

    private static void OnStringItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((StyledTextBehavior)d).UpdateText();

    private void UpdateText()
    {
        // A null array leaves the existing inlines unchanged rather than clearing them; a value set
        // before attachment waits for OnAttached, since there is no target yet.
        if (StringItems == null || AssociatedObject == null)
        {
            return;
        }

        var inlines = AssociatedObject.Inlines;
        // Inlines are rebuilt from scratch so the runs always match the current array.
        inlines.Clear();
        foreach (var item in StringItems)
        {
            // Each item becomes its own Run, so the bold setting applies to that item only.
            inlines.Add(new Run { Text = item.Value, FontWeight = item.Bold ? FontWeights.Bold : FontWeights.Normal });
        }
    }

    /// <inheritdoc />
    protected override void OnAttached()
    {
        // Applies any value bound before attachment, since the change callback may have fired
        // before a target existed.
        UpdateText();
        base.OnAttached();
    }
}
