/*
 * Adds an awaitable initialisation step, with optional state, to property-change notification.
 */
using System.ComponentModel;

namespace Com.Galnobex.Common.Interfaces.Pattern
{
    public interface IViewModelBase : INotifyPropertyChanged
    {
        Task InitialiseAsync(object state = null);
    }
}
