/*
 * Holds what the desktop app reports about itself when pairing, serialized under camelCase JSON
 * keys. Generate copies the given location, room and button ids and fills in the user, machine,
 * operating system and app version from AppManager. GenerateTest does the same but uses new random
 * location and room ids and a single fixed button id.
 */
#region Imports

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

// ReSharper disable once CheckNamespace

namespace Com.Galnobex.DtAppCore.Model;

[ExcludeFromCodeCoverage(Justification = "Simple structure")]
public class LocalAppPairingInfo : ILocalAppPairingInfo
{
	[JsonPropertyName("locationId")]
	public string? LocationId { get; set; }

	[JsonPropertyName("roomId")]
	public string? RoomId { get; set; }

	[JsonPropertyName("windowsUserName")]
	public string? WindowsUserName { get; set; }

	[JsonPropertyName("windowsMachineName")]
	public string? WindowsMachineName { get; set; }

	[JsonPropertyName("windowsOperatingSystemVersion")]
	public string? WindowsOperatingSystemVersion { get; set; }

	[JsonPropertyName("desktopAppVersion")]
	public string? DesktopAppVersion { get; set; }

	[JsonPropertyName("panicButtonIdentifiers")]
	public string[]? ButtonIdentifiers { get; set; }


	/// <summary>
	/// buttonIds is stored as given, so an explicit array passed by a caller is shared rather than
	/// copied. Calling with no ids stores an empty array.
	/// </summary>
	public static ILocalAppPairingInfo Generate(string? locationId, string? roomId, params string[] buttonIds)
	{
		return new LocalAppPairingInfo
		{
			LocationId = locationId,
			RoomId = roomId,
			WindowsUserName = AppManager.UserName,
			WindowsMachineName = AppManager.MachineName,
			WindowsOperatingSystemVersion = AppManager.OsVersion,
			DesktopAppVersion = AppManager.ApplicationVersion,
			ButtonIdentifiers = buttonIds
		};
	}

	/// <summary>
	/// Each call yields different location and room ids, so two test instances never share them.
	/// </summary>
	public static ILocalAppPairingInfo GenerateTest()
	{
		return new LocalAppPairingInfo
		{
			LocationId = Guid.NewGuid().ToString(),
			RoomId = Guid.NewGuid().ToString(),
			WindowsUserName = AppManager.UserName,
			WindowsMachineName = AppManager.MachineName,
			WindowsOperatingSystemVersion = AppManager.OsVersion,
			DesktopAppVersion = AppManager.ApplicationVersion,
			ButtonIdentifiers = [ "BUTTON-ID" ]
		};
	}
}
