/*
 * Wraps the array of panic alerts carried under the JSON key panicAlerts, with each entry typed as
 * IPanicAlert.
 */
#region Imports

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Com.Galnobex.DtAppCore.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Extensions;
using Com.Galnobex.Common.Utility;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

// ReSharper disable once CheckNamespace

namespace Com.Galnobex.DtAppCore.Model;

[ExcludeFromCodeCoverage(Justification = "Simple structure")]
public class PanicAlertsPayload : IPanicAlertsPayload
{
	[JsonPropertyName("panicAlerts")]
	public IPanicAlert[]? Alerts { get; set; }
}
