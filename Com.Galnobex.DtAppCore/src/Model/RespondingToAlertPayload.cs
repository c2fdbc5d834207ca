/*
 * Describes a reply to a panic alert, under camelCase JSON keys. It holds the alert id, the action
 * taken, and who responded, by Windows user and by staff id.
 */
#region Imports

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.DtAppCore.Extensions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

// ReSharper disable once CheckNamespace

namespace Com.Galnobex.DtAppCore.Model;

[ExcludeFromCodeCoverage(Justification = "Simple structure")]
public class RespondingToAlertPayload : IRespondingToAlertPayload
{
	[JsonPropertyName("panicAlertId")]
	public string? PanicAlertId { get; set; }
	[JsonPropertyName("action")]
	public string? Action { get; set; }
	/// <summary>
	/// RespondingWindowsUser is written and read under the key respondingWindowsUserId.
	/// </summary>
	[JsonPropertyName("respondingWindowsUserId")]
	public string? RespondingWindowsUser { get; set; }
	[JsonPropertyName("respondingStaffId")]
	public string? RespondingStaffId { get; set; }
}
