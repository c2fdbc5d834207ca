namespace Com.Galnobex.DtAppCore.Interfaces.Model;

/// <summary>
/// What the integration browser is started with.
/// </summary>
public interface ILaunchLegacyAppInfo
{
    string LaunchUrl { get; }
    string CallbackUrl { get; }
    bool ShowControls { get; }

    /// <summary>
    /// Null leaves the title argument out.
    /// </summary>
    string WindowTitle { get; }
}
