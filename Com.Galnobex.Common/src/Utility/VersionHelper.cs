using Windows.ApplicationModel;

namespace Com.Galnobex.Common.Utility;

/// <summary />
public static class VersionHelper
{
    /// <summary>
    /// Gets the current version string
    /// </summary>
    public static string GetVersionString()
    {
        // Only works in a packaged app; Package.Current throws when the process has no package
        // identity.
        var version = Package.Current.Id.Version;
        return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
    }
}
