using System.ComponentModel;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Response to "USR" command in greeting.
/// </summary>
public enum ResponseAction
{
    /// <summary>
    /// nothing
    /// </summary>
    None,
    /// <summary>
    /// Pass (similar to "PASS" in <see cref="InboundConstantsOld.CmdPassSpeechResponse"/>
    /// </summary>
    [Description("responding")]
    Responding,
    /// <summary>
    /// Pass (similar to "INACTIVE" in <see cref="InboundConstantsOld.CmdPassSpeechResponse"/>
    /// </summary>
    [Description("not-responding")]
    NotResponding
}
