using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Screen;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace Com.Galnobex.Common.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Returns null for a null window or when the current presenter is not an overlapped one.
        /// </summary>
        public static OverlappedPresenter GetOverlappedPresenter(this Window win) => win?.AppWindow.Presenter as OverlappedPresenter;

        public static bool IsFrameless(this Window win)
        {
            OverlappedPresenter presenter = win.GetOverlappedPresenter();
            // Returns true when the window has neither border nor title bar, and false when there is
            // no overlapped presenter.
            return presenter != null && !(presenter.HasBorder || presenter.HasTitleBar);
        }

        public static IntRect ScaleRectToDpi(this Window win, IntRect rect)
        {
            if (win == null)
                return rect;
            // The rectangle grows or shrinks around its centre by this factor.
            double scaleFactor = ScreenSetup.Instance.GetDpiScalingFactorForWindow(win);
            return rect.Scale(scaleFactor);
        }
    }
}
