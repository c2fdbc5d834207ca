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
    public static MessageButton None = new((int)MessageButtonId.None, string.Empty);

    /// <summary>
    /// Standard "Ok" button
    /// </summary>
    public static MessageButton Ok = new((int)MessageButtonId.Ok, "OK", true);

    /// <summary>
    /// Standard "Cancel" button
    /// </summary>
    public static MessageButton Cancel = new((int)MessageButtonId.Cancel, "Cancel");

    /// <summary>
    /// Standard "Yes" button
    /// </summary>
    public static MessageButton Yes = new((int)MessageButtonId.Yes, "Yes", true);

    /// <summary>
    /// Standard "No" button
    /// </summary>
    public static MessageButton No = new((int)MessageButtonId.No, "No");

    /// <summary>
    /// Standard "Abort" button.
    /// </summary>
    public static MessageButton Abort = new((int)MessageButtonId.Abort, "Abort");

    /// <summary>
    /// Standard "Retry" button.
    /// </summary>
    public static MessageButton Retry = new((int)MessageButtonId.Retry, "Retry");

    /// <summary>
    /// Standard "Dismiss" button..
    /// </summary>
    public static MessageButton Dismiss = new((int)MessageButtonId.Dismiss, "Dismiss", true);

    /// <summary>
    /// "Dismiss" button with no accent.
    /// </summary>
    public static MessageButton DismissNoAccent = new((int)MessageButtonId.Dismiss, "Dismiss", false);

    /// <summary>
    /// "Dismiss Now" button .
    /// </summary>
    public static MessageButton DismissNow = new((int)MessageButtonId.DismissNow, "Dismiss now", true);

    /// <summary>
    /// Bindable Command with the identification parameters as input parameter.
    /// </summary>
    public ICommand? ButtonPressed { get; set; }

    /// <summary>
    /// True if valid
    /// </summary>
    public bool IsValid => Id != (int)MessageButtonId.None && Text.HasValue(true);
}
