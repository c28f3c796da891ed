/*
 * Observable collection whose Reset notifications carry the removed items. Clear takes a snapshot
 * of the items before clearing, so the NotifyCollectionResetEventArgs it raises can list them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LanraVel.Common.Framework.Model
{
    public class SelvedexObservableCollection<T> : ObservableCollection<T> where T : class, IDisposable
    {
        private List<object> _removedItems;

        public new void Clear()
        {
            // The snapshot is taken before base.Clear, which raises Reset synchronously and reads
            // _removedItems in OnCollectionChanged. It is then reset to null. Clear is hidden
            // rather than overridden, so calls through a base-type reference skip the snapshot.
            _removedItems = Items.ToList<object>();
            base.Clear();
            _removedItems = null;
        }

        public void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(e);
        }

         protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Every Reset is replaced, including one passed to NotifyCollectionChanged;
                // outside Clear, _removedItems is null, so RemovedItems is null.
                base.OnCollectionChanged(new NotifyCollectionResetEventArgs(_removedItems));
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }
    }
}
