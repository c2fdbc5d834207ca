/*
 * Declares read-only pairing settings as strings: staff, location and room identifiers, a pairing
 * URL, a disabled message, panic-button notification and alert endpoints, and Sentry settings.
 * Each setting is bound to a fixed JSON key, and the type also offers equality and an integrity
 * string array.
 */
namespace Com.Galnobex.DtAppCore.Interfaces.Model;

using System;
using System.Text.Json.Serialization;

public interface IServerAppPairingInfo : IEquatable<IServerAppPairingInfo>
{
    [JsonPropertyName("staffId")]
    string StaffId { get; }


    [JsonPropertyName("locationId")]
    string LocationId { get; }
    [JsonPropertyName("roomId")]
    string RoomId { get; }

    /// <summary>
    /// System.Text.Json matches names case-sensitively by default, so the key pairingURL would not
    /// bind to PairingUrl by name alone. The attribute string, not the property name, sets the wire
    /// key.
    /// </summary>
    [JsonPropertyName("pairingURL")]
    string PairingUrl { get; }

    [JsonPropertyName("disabledMessage")]
    string DisabledMessage { get; }

    [JsonPropertyName("panicButtonNotificationHost")]
    string PanicButtonNotificationHost { get; }
    [JsonPropertyName("panicButtonNotificationKey")]
    string PanicButtonNotificationKey { get; }
    [JsonPropertyName("panicButtonNotificationChannel")]
    string PanicButtonNotificationChannel { get; }

    [JsonPropertyName("panicButtonActivateAlertURL")]
    string PanicButtonActivateAlertUrl { get; }
    [JsonPropertyName("panicButtonDisabledReason")]
    string PanicButtonDisabledReason { get; }
    [JsonPropertyName("panicButtonRespondToAlertURL")]
    string PanicButtonRespondToAlertUrl { get; }
    [JsonPropertyName("panicButtonServerAvailabilityCheckURL")]
    string PanicButtonServerAvailabilityCheckUrl { get; }
    [JsonPropertyName("panicButtonActiveAlertsURL")]
    string PanicButtonActiveAlertsUrl { get; }

    [JsonPropertyName("sentryDSN")]
    string SentryDsn { get; }
    [JsonPropertyName("sentryEnvironment")]
    string SentryEnvironment { get; }


    string[] GetIntegrityInfo();
}
