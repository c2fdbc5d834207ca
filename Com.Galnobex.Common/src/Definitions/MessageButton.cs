using Com.Galnobex.Common.Extensions;

using System.Windows.Input;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Basic definition of button used in <see cref="MessageBoxParameters"/>.
/// </summary>
/// <param name="Id">An identifier for the instance to be used by external code.</param>
/// <param name="Text">The text to be displayed for the button.</param>
/// <param name="Accent">Whether to use accent styling for text.</param>
public record MessageButton(int Id, string Text, bool Accent = false)
{
    /// <summary>
    /// Zero value <see cref="MessageButton"/> with no display must be declared thus to avoid ambiguity with null.
    /// </summary>
    public static MessageButton None = new(0, string.Empty);

    /// <summary>
    /// Standard "Ok" button
    /// </summary>
    public static MessageButton Ok = new(1, "OK", true);

    /// <summary>
    /// Standard "Cancel" button
    /// </summary>
    public static MessageButton Cancel = new(2, "Cancel");

    /// <summary>
    /// Standard "Yes" button
    /// </summary>
    public static MessageButton Yes = new(3, "Yes", true);

    /// <summary>
    /// Standard "No" button
    /// </summary>
    public static MessageButton No = new(4, "No");

    /// <summary>
    /// Standard "Abort" button.
    /// </summary>
    public static MessageButton Abort = new(5, "Abort");

    /// <summary>
    /// Standard "Retry" button.
    /// </summary>
    public static MessageButton Retry = new(6, "Retry");

    /// <summary>
    /// Standard "Dismiss" button..
    /// </summary>
    public static MessageButton Dismiss = new(7, "Dismiss", true);

    /// <summary>
    /// "Dismiss" button with no accent.
    /// </summary>
    public static MessageButton DismissNoAccent = new(7, "Dismiss", false);

    /// <summary>
    /// "Dismiss Now" button .
    /// </summary>
    public static MessageButton DismissNow = new(8, "Dismiss now", true);

    /// <summary>
    /// Bindable Command with the identification parameters as input parameter.
    /// </summary>
    public ICommand? ButtonPressed { get; set; }

    /// <summary>
    /// True if valid
    /// </summary>
    public bool IsValid => Id != 0 && Text.HasValue(true);
}
