namespace Com.Galnobex.Common.Interfaces.Utility
{
    /// <summary>
    /// Enter gives null when the guard is already held, so callers must check before using the
    /// result.
    /// </summary>
    public interface IReentrancyGuard
    {
        // Instantiate with: using ( IReentrancyGuard r = new ReentrancyGuard() ) { (...) }
        IDisposable Enter();        // or null if reentrant!
    }
}
