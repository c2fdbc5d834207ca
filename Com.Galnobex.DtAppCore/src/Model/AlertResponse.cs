/*
 * Represents one staff member's response to an alert as read from JSON, where Action holds a text
 * form of the response. ActionType converts between that text and the ResponseAction enum through
 * each enum value's attached description.
 */
#region Usings

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Extensions;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

namespace Com.Galnobex.DtAppCore.Model;

[ExcludeFromCodeCoverage(Justification = "Simple structure")]
[DebuggerDisplay("{StaffName} - {Action}")]
public class AlertResponse : IAlertResponse
{
    [JsonPropertyName("staffId")]
    public string StaffId { get; set; }

    [JsonPropertyName("staffName")]
    public string StaffName { get; set; }

    [JsonPropertyName("windowsUserId")]
    public string WindowsUserId { get; set; }

    [JsonPropertyName("action")]
    public string Action { get; set; }

    private ResponseAction _actionType;

    [JsonIgnore]
    public ResponseAction ActionType
    {
        get
        {
            // A lookup runs only while the cached value is None, so a parsed value is kept. Text
            // that matches neither description leaves it None and is parsed again on every read.
            if (_actionType == ResponseAction.None)
            {
                if (Action == ResponseAction.Responding.GetAttachedDescription())
                {
                    _actionType = ResponseAction.Responding;
                }
                else if (Action == ResponseAction.NotResponding.GetAttachedDescription())
                {
                    _actionType = ResponseAction.NotResponding;
                }
            }

            return _actionType;
        }
        set
        {
            // Setting the enum also rewrites Action, so the serialized text stays in step with it.
            _actionType = value;
            Action = _actionType.GetAttachedDescription();
        }
    }
}
