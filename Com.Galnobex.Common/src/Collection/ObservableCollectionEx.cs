using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace Com.Galnobex.Common.Collection;

/// <summary>
/// Supersede the base <see cref="ObservableCollection{T}"/> with the following extensions:
/// - Add range of items notifying multiple items added
/// - . . . with initial clear is also an option
/// - We can add items with a single <see cref="NotifyCollectionChangedAction.Add"/> notification
/// - We have a more performant conventional notify mechanism across property notication
///   paths using cached <see cref="PropertyChangedEventArgs"/>
/// - Remove a range of items followed by a <see cref="NotifyCollectionChangedAction.Reset"/> notification
/// - Speaking of action notifications, we support <see cref="MoveItem(int, int)"/> with a <see cref="NotifyCollectionChangedAction.Move"/> notification
/// - We support <see cref="InUpdate"/> as an indicator that we are in an update process which
///   might useful for view models that carry collections of data.
/// - <see cref="AddRangeNotify(IEnumerable{T}, bool)"/> supports an optional clear beforehand
/// - <see cref="AutoUndo"/> will create an undo list automatically host modification such that any permanent
///   operation can be undone
/// - <see cref="Undo"/> support reversal of <see cref="AutoUndo"/> collected data
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "Difficult and counter-productive to test due to UI element")]
public class ObservableCollectionEx<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged
{
    #region Events

    /// <inheritdoc />
    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion

    #region Properties

    /// <summary>
    /// Access member variable for in-update status.
    /// </summary>
    public bool InUpdate => _inUpdateCount > 0;

    /// <summary>
    /// This is a counter rather than a flag, so nested AddWithoutNotify calls keep InUpdate true
    /// until the outermost call returns.
    /// </summary>
    private int _inUpdateCount;

    /// <summary>
    /// Private array of child elements.
    /// </summary>
    private List<T>? _childrenToAdd;

    /// <summary>
    /// Control automatic generation of undo state at first modification to host until AbandonUndo
    /// is called.
    /// </summary>
    public bool AutoUndo { get; set; }

    /// <summary>
    /// Undo state.  Might be clear or set following initial modification after undo mark is set manually
    /// or automatically via <see cref="AutoUndo"/>.
    /// </summary>
    private List<T>? _undoState;

    /// <summary>
    /// Suppress <see cref="CollectionChanged"/> notification
    /// when object changes inhibit the native event during construction.
    /// </summary>
    private int _suppress;

    #endregion

    #region Methods

    #region Public

    /// <summary>
    /// Add a single item while marked as <see cref="InUpdate"/>.  Use this method for
    /// pre-construction of elements.
    /// </summary>
    public void AddWithoutNotify(T item)
    {
        AddWithoutNotifyInternal(item);
    }

    /// <summary>
    /// Add an element with a standard <see cref="INotifyCollectionChanged.CollectionChanged"/> notification that
    /// attempts to intelligently cleared what has gone before.
    /// </summary>
    public void AddWithPreClear(T item) => AddRangeInternal(new T[] { item }, clearBeforehand: true);

    /// <summary>
    /// Add range of items.
    /// </summary>
    /// <param name="items">Items to add.  Assumed destructible.</param>
    /// <param name="clearBeforehand">Clear the collection prior to adding range.</param>
    public void AddRangeNotify(IEnumerable<T> items, bool clearBeforehand)
    {
        AddRangeInternal(items, clearBeforehand);
    }

    /// <summary>
    /// Add an enumerable range.
    /// </summary>
    /// <param name="clearBeforehand">Clear the collection prior to adding range.</param>
    /// <param name="items">Items to add.  Assumed destructible.</param>
    public void AddRangeNotify(bool clearBeforehand, params T[] items)
    {
        AddRangeInternal(items, clearBeforehand);
    }

    /// <summary>
    /// Remove a range, reporting <see cref="NotifyCollectionChangedAction.Reset"/> afterwards.
    /// </summary>
    /// <param name="items">Items to remove</param>
    /// <returns>Items removed</returns>
    public int RemoveRange(IEnumerable items)
    {
        int count = 0;
        // Each element is cast to T, so a foreign type throws partway through after earlier
        // removals have been applied.
        foreach (T item in items)
        {
            // Each successful Remove already raises its own Remove notification before the final
            // Reset.
            if (Remove(item))
            {
                count++;
            }
        }
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        return count;
    }

    /// <summary>
    /// Remove range or items starting from specified start index.  Reports <see cref="NotifyCollectionChangedAction.Reset"/> afterwards.
    /// </summary>
    /// <param name="startIndex">Index where removal begins</param>
    /// <param name="count"># items to remove</param>
    /// <returns>Items removed</returns>
    public int RemoveRange(int startIndex, int count)
    {
        int removeCount = 0;
        // The removal always uses startIndex because later items shift down after each removal. A
        // count running past the end throws after partial removal.
        for (int remIndex = 0; remIndex < count; remIndex++)
        {
            RemoveItem(startIndex);
            removeCount++;
        }
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        return removeCount;
    }

    /// <summary>
    /// Reports <see cref="CollectionChanged"/> with <see cref="NotifyCollectionChangedAction.Reset"/> type.
    /// </summary>
    public void Refresh()
    {
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Force an undo mark such that <see cref="Undo"/> can reverse operations following the mark.
    /// </summary>
    /// <remarks>
    /// Undo mark will be discarded.</remarks>
    public void UndoMark()
    {
        AbandonUndo();
        // The snapshot is taken after the old mark is discarded, so only one undo level exists.
        _undoState = [.. this];
    }

    /// <summary>
    /// Replace current items with the undo state.
    /// </summary>
    public void Undo()
    {
        if (_undoState != null)
        {
            // Restores through a clear-and-add, which raises Reset and then one Add for the whole
            // range.
            AddRangeNotify(_undoState, clearBeforehand: true);
        }
        // Always discards the mark, so a second Undo does nothing until a new mark is set.
        AbandonUndo();
    }

    /// <summary>
    /// Set prior contents as the undo state.  Useful if <see cref="AutoUndo"/> is detected to be problematic
    /// at a particular point in the flow.
    /// </summary>
    /// <remarks>Undo mark will be discarded.</remarks>
    public void AbandonUndo()
    {
        if (_undoState != null)
        {
            _undoState.Clear();
            _undoState = null;
        }
    }

    /// <summary>
    /// Public external API to confirm additions made under <see cref="InUpdate"/> state.
    /// </summary>
    public void ConfirmAdditions() => ConfirmAdditionsInternal();

    #endregion

    #region Protected

    /// <summary>
    /// Central collection change notification.
    /// </summary>
    protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // The handler is copied to a local so an unsubscribe during the call cannot turn it null
        // between check and invoke.
        NotifyCollectionChangedEventHandler? collectionHandler = CollectionChanged;
        try
        {
            collectionHandler?.Invoke(this, e);
        }
        catch (Exception x)
        {
            // Handler exceptions are written to the console and not rethrown, so the collection
            // stays changed even when a listener fails.
            Console.WriteLine(x);
            // Generally this is an unrecoverable exception.
        }
    }

    #endregion

    #region private

    /// <summary>
    /// Notify <see cref="PropertyChangedEventArgs"/> for count
    /// </summary>
    private void OnCountPropertyChanged() => OnPropertyChanged(Cache.CountPropertyChanged);

    /// <summary>
    /// Notify <see cref="PropertyChangedEventArgs"/> for Item[]
    /// </summary>
    private void OnIndexerPropertyChanged() => OnPropertyChanged(Cache.IndexerPropertyChanged);

    /// <summary>
    /// Public external API helper function to <see cref="ConfirmAdditions"/>.
    /// </summary>
    private void ConfirmAdditionsInternal()
    {
        if (_childrenToAdd != null)
        {
            // Pending items are added as one range with a single Add notification.
            AddRangeNotify(_childrenToAdd, clearBeforehand: false);
            _childrenToAdd.Clear();
            _childrenToAdd = null;
        }
    }

    /// <summary>
    /// With AutoUndo on, the first change takes the snapshot before the items change.
    /// </summary>
    private void MarkBeforeFirstChange()
    {
        if (AutoUndo && _undoState == null)
        {
            UndoMark();
        }
    }

    private void ReportReset() => OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

    private void ReportRemove(int originalIndex, T item) => OnCollectionChanged(
        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, originalIndex));

    private void ReportAddToEnd(int priorCount, params T[] items) => OnCollectionChanged(
        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, priorCount));

    private void ReportInsert(T item, int index) => OnCollectionChanged(
        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));

    /// <summary>
    /// Report replacement of one item with another at a specified index.
    /// </summary>
    /// <param name="newItem">Item added.</param>
    /// <param name="oldItem">Item replaced.</param>
    /// <param name="index">Index of item operation.</param>
    private void ReportReplace(T newItem, T oldItem, int index) => OnCollectionChanged(
        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));

    private void ReportMove(T item, int newIndex, int oldIndex) => OnCollectionChanged(
        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));

    /// <summary>
    /// Method to create body that suppresses the object's native events during construction.
    /// </summary>
    /// <param name="action">a pure function</param>
    private void WrapOp(Action action)
    {
        // _suppress is a counter, so nested calls stay quiet until every wrapper has exited.
        Interlocked.Increment(ref _suppress);
        // With no try/finally, an exception here leaves _suppress raised, and later changes stop
        // notifying.
        action.Invoke();
        Interlocked.Decrement(ref _suppress);
    }

    /// <summary>
    /// Central method to add range of items with optional coincident clear.
    /// </summary>
    /// <param name="items">Items to add.  Assumed destructible.</param>
    /// <param name="clearBeforehand">Clear collection before adding new range.</param>
    private void AddRangeInternal(IEnumerable<T>? items, bool clearBeforehand)
    {
        if (items != null)
        {
            if (clearBeforehand)
            {
                // Clear runs outside WrapOp, so it raises its own Reset before the Add.
                Clear();
            }
            int originalCount = Count;
            // The input is copied first so the source is enumerated once, even if it is lazy or is
            // this collection itself.
            T[] toAdd = [.. items];
            foreach (var item in toAdd)
            {
                // Each Add is suppressed so listeners see one range Add, not one event per item.
                WrapOp(() => Add(item));
            }
            NotifyProps(true, true);
            // The range Add starts at originalCount, the index of the first new item; for example
            // 3 existing plus 2 added reports index 3.
            ReportAddToEnd(originalCount, toAdd);
        }
        else if (clearBeforehand)
        {
            // A null range with clearBeforehand still empties the collection.
            Clear();
        }
    }

    /// <summary>
    /// Add items while marked as <see cref="InUpdate"/> - for object initialization purposes.
    /// </summary>
    /// <param name="item">Items to add.  Assumed destructible.</param>
    private void AddWithoutNotifyInternal(T item)
    {
        Interlocked.Increment(ref _inUpdateCount);
        // The item waits in the pending list until ConfirmAdditions adds it with one notification.
        (_childrenToAdd ??= []).Add(item);
        Interlocked.Decrement(ref _inUpdateCount);
    }

    /// <summary>
    /// Cache when/if multiple component changes occur such that <see cref="INotifyPropertyChanged"/> notification must be made.
    /// </summary>
    /// <param name="count"><see cref="IList.Count"/></param>
    /// <param name="idx"><see cref="IList.this[int]"/> coverage.</param>
    private void NotifyProps(bool count = true, bool idx = true)
    {
        if (count)
        {
            OnCountPropertyChanged();
        }
        if (idx)
        {
            OnIndexerPropertyChanged();
        }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Raises the <see cref="INotifyPropertyChanged.PropertyChanged" /> event with the provided arguments.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises the <see cref="INotifyPropertyChanged.PropertyChanged" /> event with the provided arguments.
    /// </summary>
    /// <param name="e">Arguments of the event being raised.</param>
    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Called when a property is modified to support NotifyPropertyChanged calls.
    /// </summary>
    /// <typeparam name="TF">Argument type</typeparam>
    /// <param name="field">Field to test for "suchness"</param>
    /// <param name="value">New value which might replace the existing one.</param>
    /// <param name="propertyName">Notification property name</param>
    /// <returns></returns>
    protected bool SetField<TF>(ref TF field, TF value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<TF>.Default.Equals(field, value))
        {
            return false;
        }
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <inheritdoc />
    protected override void ClearItems()
    {
        MarkBeforeFirstChange();
        // Notifications are raised only after the base change, so handlers see the new contents.
        base.ClearItems();
        if (_suppress == 0)
        {
            OnCountPropertyChanged();
            OnIndexerPropertyChanged();
            ReportReset();
        }
    }

    /// <inheritdoc />
    protected override void RemoveItem(int index)
    {
        MarkBeforeFirstChange();
        // The item is read before removal because the Remove event must carry it with its former
        // index.
        T origItem = this[index];
        base.RemoveItem(index);
        if (_suppress == 0)
        {
            NotifyProps();
            ReportRemove(index, origItem);
        }
    }

    /// <inheritdoc />
    protected override void InsertItem(int index, T item)
    {
        MarkBeforeFirstChange();
        base.InsertItem(index, item);
        if (_suppress == 0)
        {
            NotifyProps();
            ReportInsert(item, index);
        }
    }

    /// <inheritdoc />
    protected override void SetItem(int index, T item)
    {
        MarkBeforeFirstChange();
        var priorItem = this[index];
        base.SetItem(index, item);
        if (_suppress == 0)
        {
            // A replacement keeps the count the same, so only the indexer change is raised.
            NotifyProps(false);
            ReportReplace(item, priorItem, index);
        }
    }

    /// <summary>
    /// Move an item from one index to another.
    /// </summary>
    /// <param name="oldIndex">Current index of the item.</param>
    /// <param name="newIndex">Destination index of the item.</param>
    protected virtual void MoveItem(int oldIndex, int newIndex)
    {
        MarkBeforeFirstChange();
        var item = this[oldIndex];

        // The base members are called directly so the intermediate remove and insert raise no
        // events; only one Move is reported.
        base.RemoveItem(oldIndex);
        base.InsertItem(newIndex, item);
        if (_suppress == 0)
        {
            // A move keeps the count the same, so only the indexer change is raised.
            NotifyProps(false);
            ReportMove(item, newIndex, oldIndex);
        }
    }
    #endregion

    #endregion
}

/// <summary>
/// <see cref="PropertyChangedEventArgs"/> and <see cref="NotifyCollectionChangedEventArgs"/> caching.
/// </summary>
internal static class Cache
{
    internal static readonly PropertyChangedEventArgs CountPropertyChanged = new("Count");
    internal static readonly PropertyChangedEventArgs IndexerPropertyChanged = new("Item[]");
    internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged = new(NotifyCollectionChangedAction.Reset);
}
