/*
 * Event data for a collection change, in a generic form and an untyped IList form. Each form has
 * two constructors. One is for a clear and leaves the item lists null. The other is for added and
 * removed items and leaves IsCleared false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Unit.Common.Framework
{
    /// <summary>
    /// The items added and removed in one update, or IsCleared when everything was removed.
    /// </summary>
    public class NotifyCollectionUpdatedEventArgs<T> : EventArgs
    {
        public NotifyCollectionUpdatedEventArgs(bool isCleared)
        {
            IsCleared = isCleared;
        }

        public NotifyCollectionUpdatedEventArgs(IEnumerable<T> newItems, IEnumerable<T> oldItems)
        {
            // ToList takes a snapshot of each sequence, and a null sequence stays null; the
            // untyped form below keeps the caller's lists instead.
            NewItems = newItems?.ToList();
            OldItems = oldItems?.ToList();
        }

        public bool IsCleared { get; }
        public IList<T> NewItems { get; }
        public IList<T> OldItems { get; }
    }

    public class NotifyCollectionUpdatedEventArgs : EventArgs
    {
        public NotifyCollectionUpdatedEventArgs(bool isCleared)
        {
            IsCleared = isCleared;
        }

        public NotifyCollectionUpdatedEventArgs(IList newItems, IList oldItems)
        {
            NewItems = newItems;
            OldItems = oldItems;
        }

        public bool IsCleared { get; }
        public IList NewItems { get; }
        public IList OldItems { get; }
    }
}
