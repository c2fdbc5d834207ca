/*
 * Settable switches for following the latest content and scrollbar visibility.
 */
namespace Com.Galnobex.Common.Interfaces.Utility
{
    public interface IScrollFunctions
    {
        bool TrackLatest { get; set; }
        bool OnlyShowScrollbarWhenScrolling { get; set; }
    }
}
