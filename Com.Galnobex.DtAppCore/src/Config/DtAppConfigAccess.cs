using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.DtAppCore.Interfaces.Config;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Model;
using Com.Galnobex.Logging.Interfaces.Pattern;

namespace Com.Galnobex.DtAppCore.Config;

/// <summary>
/// Keeps each Windows user's pairing info and last paired button as a JSON file in the local
/// application data, read back on the next start. One data instance per user is handed out and
/// updated in place by every save, so holders of it see the saved values.
/// </summary>
public sealed class DtAppConfigAccess(IGalnobexLogger? logger = null) : IDtAppConfigAccess
{
    private readonly Dictionary<string, UserConfigData> _users = new(StringComparer.OrdinalIgnoreCase);

    public IUserConfigData GetUserConfigData(string winUser) => Load(winUser);

    public IUserConfigData SavePairingInfo(string winUser, IServerAppPairingInfo? pairingInfo, string? pairedButtonId)
    {
        var data = Load(winUser);
        data.PairingInfo = pairingInfo;
        data.LastPairedButton = pairedButtonId;
        return Save(winUser, data);
    }

    public IUserConfigData SavePairedButtonId(string winUser, string? buttonId)
    {
        var data = Load(winUser);
        data.LastPairedButton = buttonId;
        return Save(winUser, data);
    }

    private UserConfigData Load(string winUser)
    {
        if (!_users.TryGetValue(winUser, out var data))
        {
            // A missing or unreadable file starts the user with no pairing.
            var path = GetPath(winUser);
            data = (path.FileExists() ? path.FromJsonFile<UserConfigData>(new JsonConcreteConverter<IServerAppPairingInfo, ServerAppPairingInfo>()) : null)
                   ?? new UserConfigData();
            _users[winUser] = data;
        }

        return data;
    }

    private UserConfigData Save(string winUser, UserConfigData data)
    {
        var path = GetPath(winUser);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        var result = data.ToJsonFile(path);
        if (result != SaveResult.Ok)
            logger?.ErrorCallerLog($"{nameof(DtAppConfigAccess)}: saving the config of {winUser} to {path} gave {result}");

        return data;
    }

    private static string GetPath(string winUser) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galnobex", "config", winUser + ".json");

    private sealed class UserConfigData : IUserConfigData
    {
        [JsonPropertyName("pairingInfo")]
        public IServerAppPairingInfo? PairingInfo { get; set; }

        [JsonPropertyName("lastPairedButton")]
        public string? LastPairedButton { get; set; }

        public string? GetStaffId() => PairingInfo?.StaffId;
    }
}
