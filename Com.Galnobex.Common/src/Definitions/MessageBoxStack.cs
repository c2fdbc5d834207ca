using Com.Galnobex.Common.Collection;
using Com.Galnobex.Common.Interfaces.Utility;
using Com.Galnobex.Common.Utility;

using System.Collections.Generic;
using System.Linq;

namespace Com.Galnobex.Common.Definitions;

/// <summary>
/// Provide a stack of messages sorted by date/time oldest to newest.
/// </summary>
public class MessageBoxStack : NotifiableBase
{
    private readonly ObservableCollectionEx<IMessageBoxParameters> _messages = [];

    /// <summary>
    /// The observable reader friendly collection of messages read as IReadOnlyList.
    /// </summary>
    public IReadOnlyList<IMessageBoxParameters> Messages
    {
        get => _messages;
    }

    /// <summary>
    /// Return index of message if found.
    /// </summary>
    /// <param name="message"><see cref="IMessageBoxParameters"/></param>
    /// <returns>Index slot</returns>
    public int IndexOf(IMessageBoxParameters message) => _messages.IndexOf(message);

    /// <summary>
    /// Remove a message.
    /// </summary>
    /// <param name="messageIndex">Index of that message</param>
    public void Remove(int messageIndex) => _messages.RemoveAt(messageIndex);

    /// <summary>
    /// Update collection sorted oldest first.
    /// Existing messages with a matching id are updated in place.
    /// New messages are slotted accordingly.
    /// </summary>
    /// <remarks>Messages are sorted according to <see cref="IMessageBoxParameters.DateTimeInfo"/></remarks>
    /// <param name="updates">Message parameters</param>
    /// <returns>Previously held IMessageBoxParameters that were not updated</returns>
    public IMessageBoxParameters[] Update(params IMessageBoxParameters[] updates)
    {
        List<IMessageBoxParameters> old = [.. _messages];

        foreach (var update in updates)
        {
            // Matching is by Id only; if several stored messages share an Id, only the first is
            // updated.
            var existing = _messages.FirstOrDefault(t => t.Id == update.Id);
            if (existing == null)
            {
                // The new message goes before the first stored message whose time is the same or
                // later; on a tie it lands ahead of the older entry.
                int mainSlot = 0;
                for (; mainSlot < _messages.Count; mainSlot++)
                {
                    // A lifted comparison with a null DateTimeInfo on either side is false, so a
                    // message without a time goes past those entries and often ends up last.
                    if (update.DateTimeInfo <= _messages[mainSlot].DateTimeInfo)
                    {
                        break;
                    }
                }
                // Single inserts raise one Add notification each, keeping bound lists in order.
                _messages.Insert(mainSlot, update);
                continue;
            }
            existing.UpdateFrom(update);
            // Messages that were updated are taken out of the snapshot, so the result holds only
            // previously stored messages that received no update.
            old.Remove(existing);
        }
        return [.. old];
    }
}
