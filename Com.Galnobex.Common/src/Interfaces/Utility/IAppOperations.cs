using System.Drawing;

namespace Com.Galnobex.Common.Interfaces.Utility
{
    /// <summary>
    /// Tray icon, balloon notices and process exit for the running application.
    /// </summary>
    public interface IAppOperations
    {
        string ApplicationName { get; }

        // Useful for command dispatching and some parameter discovery ( such as directories etc )
        string[] Parameters { get; }

        void ChangeNotificationIcon(string assetPath, string tip);
        /// <summary>
        /// With no icon given, the balloon uses a default chosen by the implementation.
        /// </summary>
        void ShowNotificationBalloon(string message, Icon icon = null);
        void ForceExit();
    }
}
