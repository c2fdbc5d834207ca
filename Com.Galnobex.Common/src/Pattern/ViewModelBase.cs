using Com.Galnobex.Common.Interfaces.Pattern;
using Com.Galnobex.Common.Utility;

namespace Com.Galnobex.Common.Pattern;

/// <summary>
/// Base for view models: property notification, and an initialisation step that does nothing
/// unless a derived class needs one.
/// </summary>
public abstract class ViewModelBase : NotifiableBase, IViewModelBase
{
    /// <inheritdoc />
    public virtual Task InitialiseAsync(object state = null!) => Task.CompletedTask;
}
