using System;
using System.ComponentModel;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Enum for content types.
/// </summary>
public enum ContentType
{
    /// <summary>
    /// text/plain content type.
    /// </summary>
    [Description("text/plain")]
    Text,
    /// <summary>
    /// Application/json content type.
    /// </summary>
    [Description("application/json")]
    Json,
}
