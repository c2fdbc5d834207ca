using System.Collections.Concurrent;
using System.Drawing;
using Com.Galnobex.Common.Interfaces.Utility;

namespace Galnobex.Tests;

/// <summary>
/// Stands in for the WinUI shell's IAppOperations (Windows only): records the tray icon and
/// tooltip the engine sets and the balloons it shows.
/// </summary>
internal sealed class TrayRecorder : IAppOperations
{
    private readonly ConcurrentQueue<(string Icon, string Tip)> _icons = new();

    public ConcurrentQueue<string> Balloons { get; } = new();

    /// <summary>The last icon asset path and tooltip set.</summary>
    public (string Icon, string Tip) Last => _icons.LastOrDefault();

    public string ApplicationName => "Galnobex Desktop";
    public string[] Parameters => [];
    public void ChangeNotificationIcon(string assetPath, string tip) => _icons.Enqueue((assetPath, tip));
    public void ShowNotificationBalloon(string message, Icon icon = null) => Balloons.Enqueue(message);
    public void ForceExit() { }
}
