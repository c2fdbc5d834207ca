/*
 * Carries the content of a message box: id, title, message, sub message, StringItem lines, two
 * MessageButton choices, an optional date and a tag. It also holds a countdown state that
 * MoveToNextCountdownValue steps on.
 */
using Com.Galnobex.Common.Definitions;

namespace Com.Galnobex.Common.Interfaces.Utility
{
    public interface IMessageBoxParameters
    {
        string Id { get; }
        string Title { get; }
        string Message { get; }
        string SubMessage { get; }
        StringItem[] SubSubMessageItems { get; }

        MessageButton ButtonOne { get; }
        MessageButton ButtonTwo { get; }

        DateTime? DateTimeInfo { get; }

        object Tag { get; }
        bool InCountdown { get; }

        void UpdateFrom(IMessageBoxParameters p);
        bool MoveToNextCountdownValue(string msg);
        void SetButtons(MessageButton buttonOne, MessageButton buttonTwo);
    }
}
