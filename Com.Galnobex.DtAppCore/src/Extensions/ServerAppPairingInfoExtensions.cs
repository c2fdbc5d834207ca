/*
 * Turns server pairing info into the pairing reply. When the info and its LocationId are present,
 * it builds local pairing info with the given button ids and serializes it to JSON; otherwise it
 * returns null.
 */
#region Imports

using System.Text.Json;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Interfaces.Model;
using Com.Galnobex.DtAppCore.Model;

#endregion

// ReSharper disable once CheckNamespace

namespace Com.Galnobex.DtAppCore.Extensions;

public static class ServerAppPairingInfoExtensions
{
	public static string? ToPairingResponse(this IServerAppPairingInfo? self, params string[] buttonIds)
	{
		if (self is { LocationId: not null })
		{
			var loc = LocalAppPairingInfo.Generate(self.LocationId, self.RoomId, buttonIds);

			return loc.ToJson(true, false);
		}

		return null;
	}
}
