/*
 * Holds the pairing and notification settings the server sends to the desktop app, with value
 * equality over most of its fields. GetIntegrityInfo reports which required settings are missing,
 * and GenerateTestData builds a filled instance for tests. The Equals overloads and GetHashCode
 * all work over the same thirteen string properties. SentryDsn and SentryEnvironment take part in
 * neither equality nor hashing, so two instances that differ only there compare equal.
 */
#region Imports

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

// ReSharper disable once CheckNamespace

namespace Com.Galnobex.DtAppCore.Model;

[DebuggerDisplay("StaffId:{StaffId}, LocationId:{LocationId}, RoomId:{RoomId}")]
public sealed class ServerAppPairingInfo : IServerAppPairingInfo, IEquatable<IServerAppPairingInfo>
{
    /// <summary>
    /// The JSON keys keep the server's spelling, such as pairingURL and sentryDSN, while the C#
    /// names use Url and Dsn.
    /// </summary>
    [JsonPropertyName("staffId")]public string? StaffId { get; set; }
    [JsonPropertyName("locationId")]public string? LocationId { get; set; }
    [JsonPropertyName("roomId")]public string? RoomId { get; set; }
    [JsonPropertyName("pairingURL")]public string? PairingUrl { get; set; }
    [JsonPropertyName("disabledMessage")]public string? DisabledMessage { get; set; }
    [JsonPropertyName("panicButtonNotificationHost")]public string? PanicButtonNotificationHost { get; set; }
    [JsonPropertyName("panicButtonNotificationKey")]public string? PanicButtonNotificationKey { get; set; }
    [JsonPropertyName("panicButtonNotificationChannel")]public string? PanicButtonNotificationChannel { get; set; }
    [JsonPropertyName("panicButtonActivateAlertURL")]public string? PanicButtonActivateAlertUrl { get; set; }
    [JsonPropertyName("panicButtonDisabledReason")]public string? PanicButtonDisabledReason { get; set; }
    [JsonPropertyName("panicButtonRespondToAlertURL")]public string? PanicButtonRespondToAlertUrl { get; set; }
    [JsonPropertyName("panicButtonServerAvailabilityCheckURL")]public string? PanicButtonServerAvailabilityCheckUrl { get; set; }
    [JsonPropertyName("panicButtonActiveAlertsURL")]public string? PanicButtonActiveAlertsUrl { get; set; }
    [JsonPropertyName("sentryDSN")]public string? SentryDsn { get; set; }
    [JsonPropertyName("sentryEnvironment")]public string? SentryEnvironment { get; set; }

    /// <summary>
    /// Returns null when PanicButtonDisabledReason has a value by HasValue(true). Otherwise it
    /// returns the names of public properties whose value is null, skipping DisabledMessage,
    /// PanicButtonDisabledReason and RoomId, or null when none are missing. Only null counts as
    /// missing, so an empty string passes.
    /// </summary>
    public string[]? GetIntegrityInfo()
    {
        if (this.PanicButtonDisabledReason.HasValue(true)) return null;

        // Every property value is cast to string. Adding a public property of another type would
        // therefore throw InvalidCastException here once that property holds a non-null value.
        var result = this.GetType().GetProperties()
            .Select(p => (p.Name, (string?)p.GetValue(this)))
            .Where(t => t.Item2 == null)
            .Where(t => t.Name switch {
                nameof(this.DisabledMessage) or nameof(this.PanicButtonDisabledReason) 
                    or nameof(this.RoomId) => false,
                _ => true,
            })
            .Select(t => t.Name)
            .ToArray();

        return result.Length == 0 ? null : result;
    }

    /// <summary>
    /// Example: with no arguments, every URL, StaffId and LocationId are set but SentryDsn and
    /// SentryEnvironment are not, so GetIntegrityInfo returns those two names. With missingItems
    /// true, it also lists PanicButtonActivateAlertUrl and LocationId. With a disabledReason that
    /// HasValue(true) accepts, it returns null.
    /// </summary>
    public static IServerAppPairingInfo GenerateTestData(string? disabledReason = null, bool missingItems = false)
    {
        return new ServerAppPairingInfo
        {
            PanicButtonNotificationHost = "api-eu.pusher.com",
            PanicButtonNotificationKey = "YOUR_NOTIFICATION_KEY",
            PanicButtonNotificationChannel = "a10001-panic-alerts-018fc42c-4478-71f4-ba61-15a34a0991df",
            PanicButtonActivateAlertUrl = missingItems? null : "https://tenant.api.test.example/integrations/windows-desktop-app/activate-alert?token=YOUR_TOKEN",
            PanicButtonDisabledReason = disabledReason,
            PanicButtonServerAvailabilityCheckUrl = "https://tenant.api.test.example/integrations/windows-desktop-app/availability-check",
            PanicButtonActiveAlertsUrl = "https://tenant.api.test.example/integrations/windows-desktop-app/panic-button/alerts/018fc42c-4478-71f4-ba61-15a34a0991df?token=YOUR_TOKEN",
            PanicButtonRespondToAlertUrl = "https://tenant.api.test.example/integrations/windows-desktop-app/panic-button/response?token=YOUR_TOKEN",
            PairingUrl = "https://tenant.api.test.example/integrations/windows-desktop-app/pair?token=YOUR_TOKEN",
            StaffId = "018fc4f7-97b2-709e-a41e-d7508049693f",
            LocationId = missingItems? null : "018fc42c-4478-71f4-ba61-15a34a0991df",
            RoomId = null,
        };
    }

	/// <summary>
	/// Typed overload used by Equals(object) after its type check. It routes through the interface
	/// comparison so both paths test the same fields.
	/// </summary>
	private bool Equals(ServerAppPairingInfo other)
    {
        return this.Equals((IServerAppPairingInfo)other);
    }

    /// <summary>
    /// Compares thirteen string properties with ordinal, case-sensitive ==, and accepts any
    /// IServerAppPairingInfo, not only this class. A field added here must also go into GetHashCode
    /// so that equal objects keep equal hashes.
    /// </summary>
    public bool Equals(IServerAppPairingInfo? other)
    {
        return other != null &&
               this.StaffId == other.StaffId &&
               this.LocationId == other.LocationId &&
               this.RoomId == other.RoomId &&
               this.PairingUrl == other.PairingUrl &&
               this.DisabledMessage == other.DisabledMessage &&
               this.PanicButtonNotificationHost == other.PanicButtonNotificationHost &&
               this.PanicButtonNotificationKey == other.PanicButtonNotificationKey &&
               this.PanicButtonNotificationChannel == other.PanicButtonNotificationChannel &&
               this.PanicButtonActivateAlertUrl == other.PanicButtonActivateAlertUrl &&
               this.PanicButtonDisabledReason == other.PanicButtonDisabledReason &&
               this.PanicButtonRespondToAlertUrl == other.PanicButtonRespondToAlertUrl &&
               this.PanicButtonServerAvailabilityCheckUrl == other.PanicButtonServerAvailabilityCheckUrl &&
               this.PanicButtonActiveAlertsUrl == other.PanicButtonActiveAlertsUrl;
    }

    /// <summary>
    /// Requires the exact runtime type. Another IServerAppPairingInfo implementation is unequal
    /// here even when Equals(IServerAppPairingInfo) would return true.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj switch
        {
            null => false,
            _ when ReferenceEquals(this, obj) => true,
            _ => obj.GetType() == this.GetType() && this.Equals((ServerAppPairingInfo)obj),
        };
    }

	/// <summary>
	/// Hashes the same thirteen properties in the same order as Equals, so equal instances always
	/// get equal hash codes.
	/// </summary>
	public override int GetHashCode()
    {
        var hashCode = new HashCode();
        hashCode.Add(this.StaffId);
        hashCode.Add(this.LocationId);
        hashCode.Add(this.RoomId);
        hashCode.Add(this.PairingUrl);
        hashCode.Add(this.DisabledMessage);
        hashCode.Add(this.PanicButtonNotificationHost);
        hashCode.Add(this.PanicButtonNotificationKey);
        hashCode.Add(this.PanicButtonNotificationChannel);
        hashCode.Add(this.PanicButtonActivateAlertUrl);
        hashCode.Add(this.PanicButtonDisabledReason);
        hashCode.Add(this.PanicButtonRespondToAlertUrl);
        hashCode.Add(this.PanicButtonServerAvailabilityCheckUrl);
        hashCode.Add(this.PanicButtonActiveAlertsUrl);
        return hashCode.ToHashCode();
    }

    /// <summary>
    /// Shows the same three fields as the DebuggerDisplay attribute.
    /// </summary>
    public override string ToString()
    {
        return $"StaffId:{this.StaffId}, LocationId:{this.LocationId}, RoomId:{this.RoomId}";
    }
}
