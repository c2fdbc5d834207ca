/*
 * Extends ICommand with a flag reporting whether a CanExecute check is supplied.
 */
using System.Windows.Input;

namespace Com.Galnobex.Common.Interfaces.Pattern
{
    public interface IRelayCommandEx : ICommand
    {
        public bool HasCanExecute { get; }
    }
}
