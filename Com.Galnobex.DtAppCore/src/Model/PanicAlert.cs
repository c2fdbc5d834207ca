/*
 * Carries one panic alert as received in JSON: the triggering staff, the location, the start time,
 * the responders and the responses. IsValid checks that the three values GetPanicAlert uses in its
 * message text are all present. IsResponseRequired tells whether a given staff member has any
 * response recorded yet.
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
public class PanicAlert : IPanicAlert
{
	[JsonPropertyName("id")]
	public string? Id { get; set; }
	[JsonPropertyName("triggeringWindowsUser")]
	public string? TriggeringWindowsUser { get; set; }
	[JsonPropertyName("triggeringStaffId")]
	public string? TriggeringStaffId { get; set; }
	[JsonPropertyName("triggeringStaffName")]
	public string? TriggeringStaffName { get; set; }
	[JsonPropertyName("locationName")]
	public string? LocationName { get; set; }
	[JsonPropertyName("alertStartedDateTime")]
	public DateTime? AlertStartedDateTime { get; set; }
	[JsonPropertyName("respondingStaffIds")]
	public string[]? RespondingStaffIds { get; set; }
	[JsonPropertyName("respondingStaffNames")]
	public string[]? RespondingStaffNames { get; set; }
	[JsonPropertyName("respondingWindowsUserIds")]
	public string[]? RespondingWindowsUserIds { get; set; }
	[JsonPropertyName("userHasPermissionToCancelAlert")]
	public bool UserHasPermissionToCancelAlert { get; set; }
	[JsonPropertyName("responses")]
	public IAlertResponse[]? Responses { get; set; }

	/// <summary>
	/// JsonIgnore keeps this computed flag out of serialized JSON.
	/// </summary>
	[JsonIgnore]
	public bool IsValid => this is { TriggeringStaffName: not null, LocationName: not null, AlertStartedDateTime: not null };

	/// <summary>
	/// Returns true when Responses is null or empty, or when no response's StaffId matches staffId
	/// under SafeCompare with true. A response of any action type counts, not just Responding.
	/// </summary>
	public bool IsResponseRequired(string staffId)
	{
		return Responses?.All(r => !r.StaffId.SafeCompare(staffId, true)) ?? true;
	}

	/// <summary>
	/// The D format prints the start as a long date without its time. A null start time or null
	/// Responses leaves that part of the text blank.
	/// </summary>
	public override string ToString()
	{
		return $"TriggeringWindowsUser:{this.TriggeringWindowsUser}, TriggeringStaffId:{this.TriggeringStaffId}, LocationName:{this.LocationName}, AlertStartedDateTime:{this.AlertStartedDateTime:D}, {this.Responses?.Length} responses";
	}
}
