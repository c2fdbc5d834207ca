/*
 * Holds the body sent to the server when a panic alert is activated. The JsonPropertyName
 * attributes fix the camel-case keys that System.Text.Json writes for each property.
 */
#region Usings

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Com.Galnobex.DtAppCore.Interfaces.Model;

#endregion

namespace Com.Galnobex.DtAppCore.Model;

[ExcludeFromCodeCoverage(Justification = "Simple structure")]
public class ActivateAlertPayload : IActivateAlertPayload
{
    /// <summary>
    /// Each property stays null unless set; the signalling call fills location, room and Windows
    /// user.
    /// </summary>
    [JsonPropertyName("windowsUser")]
    public string WindowsUser { get; set; }
    
    [JsonPropertyName("staffId")]
    public string StaffId { get; set; }
    
    [JsonPropertyName("locationId")]
    public string LocationId { get; set; }
    
    [JsonPropertyName("roomId")]
    public string RoomId { get; set; }
}
