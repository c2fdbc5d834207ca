using Com.Galnobex.Common.Extensions;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Utility;
using Microsoft.UI.Xaml;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Define Message Box parameters to encapsulate message content including buttons and submessages.
/// </summary>
/// <remarks>
/// Initialize a new instance of <see cref="MessageBoxParameters"/>.
/// </remarks>
/// <param name="id">An identifier for the instance.</param>
/// <param name="title">The title ot be displayed for the window, if any.</param>
/// <param name="message">The message to be displayed.</param>
/// <param name="subMessage">A message, typically longer, to be displayed as secondary information.</param>
/// <param name="buttonOne">The first button parameter.</param>
/// <param name="buttonTwo">An optional second button parameter.</param>
/// <param name="subMessageTwoItems">An optional secondary message.</param>
/// <param name="dtInfo">The date and time associated with the display of the paramters.</param>
/// <param name="tag">An object with app specific identity information</param>
public class MessageBoxParameters(
    string id,
    string title,
    string message,
    string subMessage,
    MessageButton buttonOne,
    MessageButton buttonTwo = null,
    StringItem[] subMessageTwoItems = null,
    DateTime? dtInfo = null,
    object tag = null) : NotifiableBase, IMessageBoxParameters, IEqualityComparer<IMessageBoxParameters>
{
    /// <summary>
    /// Initialize a new instance of <see cref="MessageBoxParameters"/>.
    /// </summary>
    /// <param name="id">An identifier for the instance.</param>
    /// <param name="title">The title ot be displayed for the window, if any.</param>
    /// <param name="message">The message to be displayed.</param>
    /// <param name="subMessage">A message, typically longer, to be displayed as secondary information.</param>
    /// <param name="buttonOne">The first button parameter.</param>
    /// <param name="buttonTwo">An optional second button parameter.</param>
    /// <param name="subMessageTwoItems">An optional secondary message.</param>
    /// <param name="dtInfo">The date and time associated with the display of the paramters.</param>
    /// <param name="tag">An object with app specific identity information</param>
    public MessageBoxParameters(
        int id,
        string title,
        string message,
        string subMessage,
        MessageButton buttonOne,
        MessageButton? buttonTwo = null,
        StringItem[]? subMessageTwoItems = null,
        DateTime? dtInfo = null,
        object? tag = null) : this(id.ToString(), title, message, subMessage, buttonOne, buttonTwo, subMessageTwoItems, dtInfo, tag) { }

    /// <summary>
    /// Visibility status for <see cref="ButtonTwo"/>
    /// </summary>
    public Visibility ButtonTwoVisibility => ButtonTwo?.Text.HasValue(true) == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// A collection of visible <see cref="MessageButton"/> instances.
    /// </summary>
    public MessageButton[] VisibleButtons
    {
        get
        {
            // Buttons are taken in fixed order, ButtonOne before ButtonTwo, so the first entry is
            // always ButtonOne when it is valid.
            List<MessageButton> buttons = [];
            // ButtonOne is read without a null check; SetButtons accepts null, and a null
            // ButtonOne would throw here.
            if (ButtonOne.IsValid)
            {
                buttons.Add(ButtonOne);
            }
            // A button counts only when IsValid holds, so MessageButton.None or a button with
            // empty text is left out of the array.
            if (ButtonTwo?.IsValid == true)
            {
                buttons.Add(ButtonTwo);
            }
            // A new array is built on every read, so bindings receive a fresh instance after each
            // notification.
            return [.. buttons];
        }
    }

    /// <summary>
    /// The number of <see cref="MessageButton"/> instances for which <see cref="IMessageBoxParameters"/> has been configured.
    /// </summary>
    public int VisibleButtonCount => VisibleButtons?.Length ?? 0;

    /// <summary>
    /// Visibility status for <see cref="SubMessage"/>
    /// </summary>
    public Visibility SubMessageVisibility
    {
        get
        {
            return SubMessage.HasValue(true) ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Visibility status for <see cref="SubSubMessageItems"/>
    /// </summary>
    public Visibility SubSubMessageVisibility
        => SubSubMessageItems?.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    /// <inheritdoc />
    public override string ToString() => Message;

    /// <inheritdoc />
    public string Id { get; } = id;

    private string _title = title;
    /// <inheritdoc />
    public string Title
    {
        get => _title;
        set => ChangeAndNotify(ref _title, value);
    }

    private string _message = message;
    /// <inheritdoc />
    public string Message
    {
        get => _message;
        set => ChangeAndNotify(ref _message, value);
    }

    private string _subMessage = subMessage;
    /// <inheritdoc />
    public string SubMessage
    {
        get => _subMessage;
        // SubMessageVisibility is derived from this value, so its name is raised with the change
        // to keep the binding current.
        set => ChangeAndNotify(ref _subMessage, value, nameof(SubMessage), nameof(SubMessageVisibility));
    }

    private StringItem[]? _subMessageTwoItems = subMessageTwoItems;
    /// <inheritdoc />
    public StringItem[]? SubSubMessageItems
    {
        get => _subMessageTwoItems;
        // SubSubMessageVisibility depends on the array length and is notified along with the
        // items.
        set => ChangeAndNotify(ref _subMessageTwoItems, value, nameof(SubSubMessageItems), nameof(SubSubMessageVisibility));
    }

    /// <inheritdoc />
    public MessageButton ButtonOne { get; private set; } = buttonOne;

    /// <inheritdoc />
    public MessageButton? ButtonTwo { get; private set; } = buttonTwo;

    /// <inheritdoc />
    public DateTime? DateTimeInfo { get; } = dtInfo;

    /// <inheritdoc />
    public object? Tag { get; } = tag;

    /// <summary>
    /// Convenience.  True if countdown value applied to second subtitle.
    /// </summary>
    public bool InCountdown => _countdownValue >= 0;

    /// <summary>
    /// A value of -1 means no countdown is running; zero and above are live countdown values.
    /// </summary>
    private int _countdownValue = -1;
    /// <summary>
    /// Update from another instance of IMessageBoxParameters.
    /// </summary>
    /// <param name="p">Source instance.</param>
    public void UpdateFrom(IMessageBoxParameters p)
    {
        // Only the text fields are copied; Id, buttons, DateTimeInfo and Tag keep their current
        // values.
        Title = p.Title;
        Message = p.Message;
        SubMessage = p.SubMessage;
        SubSubMessageItems = p.SubSubMessageItems;
    }

    /// <summary>
    /// Update countdown Value as subtitle.  Used in context like, "closing in 3 seconds..."
    /// </summary>
    /// <param name="msg"></param>
    /// <returns>True if more countdown cycles</returns>
    public bool MoveToNextCountdownValue(string msg)
    {
        // The first call starts at 5 and each later call steps down by one, giving 5, 4, 3, 2, 1,
        // 0 over six calls.
        _countdownValue = _countdownValue < 0 ? 5 : _countdownValue - 1;
        // The format receives the count as {0} and a plural suffix as {1}; the suffix is "s" only
        // above 1, so 1 and 0 give an empty suffix.
        SubSubMessageItems = [new(string.Format(msg, _countdownValue, _countdownValue > 1 ? "s" : string.Empty), true)];

        bool countdownEnded = false;
        // This is an assignment, not a comparison; countdownEnded becomes true once the count reaches 0.
        if (countdownEnded = _countdownValue == 0)
        {
            // Resetting to -1 ends InCountdown and lets the next call start again at 5.
            _countdownValue = -1;
        }
        // Returns false on the call that shows 0, so a timer loop stops after six ticks.
        return !countdownEnded;
    }

    /// <summary>
    /// Set the message box buttons for display.
    /// </summary>
    /// <param name="btnOne">Button One (left)</param>
    /// <param name="btnTwo">Button Two (right)</param>
    public void SetButtons(MessageButton? btnOne, MessageButton? btnTwo)
    {
        ButtonOne = btnOne;
        ButtonTwo = btnTwo;
        // Visibility and count are computed properties, so they are raised together with the two
        // button names.
        Notify(nameof(ButtonOne), nameof(ButtonTwo), nameof(ButtonTwoVisibility), nameof(VisibleButtonCount), nameof(VisibleButtons));
    }

    /// <summary>
    /// Standard non-increment implementation.
    /// </summary>
    /// <param name="x">Item</param>
    /// <param name="y">Item</param>
    /// <returns>Equal or not</returns>
    [DebuggerStepThrough]
    public bool Equals(IMessageBoxParameters? x, IMessageBoxParameters? y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }
        if (x == null)
        {
            return false;
        }
        if (y == null)
        {
            return false;
        }
        // Instances of different concrete types are never equal, even when their Ids match.
        if (x.GetType() != y.GetType())
        {
            return false;
        }
        // Two instances that both have a null Id are unequal unless they are the same reference.
        return x.Id != null && x.Id == y.Id;
    }

    /// <summary>
    /// Standard non-increment implementation.
    /// </summary>
    /// <param name="obj">Message to return hash value of</param>
    /// <returns>Hash value</returns>
    [DebuggerStepThrough]
    public int GetHashCode(IMessageBoxParameters obj) => HashCode.Combine(obj.Id);
}
