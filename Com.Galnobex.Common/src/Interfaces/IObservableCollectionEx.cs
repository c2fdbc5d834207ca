using System.Collections;
using System.Collections.Specialized;

namespace Com.Galnobex.Common.Interfaces
{
    /// <summary>
    /// Contract for a list whose change notices can be held back and sent as one batch, so bulk
    /// edits do not raise one event per item.
    /// </summary>
    public interface IObservableCollectionEx<T> : IList<T>
    {
        bool InUpdate { get; }
        void AddWithPreClear( T item );                 // pre-emptively clear collection then call Add
        void AddRange( IEnumerable<T> items, bool clearBeforehand );
        void AddRangeNotify(IEnumerable<T> items, bool clearBeforehand);
        void AddRangeNotify(bool clearBeforehand, params T[] items);
        int RemoveRange(IEnumerable items);
        void AddWithoutNotify(T item);
        IObservableCollectionEx<T> DeferAdd(T item);
        void ConfirmAdditions();                        // confirm the recently added items - causes only single notification. 
        void Refresh();                                 // call a single Reset notification.
        /// <summary>
        /// Calls are expected to pair with EndUpdate; notices stay postponed while InUpdate is
        /// true.
        /// </summary>
        void StartUpdate();                             // Start postponement of notifications - if using small collections
        bool EndUpdate();                               // End postponement of notifications - and confirm every addition       

        event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
