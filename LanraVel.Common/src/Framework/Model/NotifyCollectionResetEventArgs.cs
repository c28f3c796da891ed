/*
 * Reset event arguments that also carry the items removed by the reset.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LanraVel.Common.Framework.Model
{
    public class NotifyCollectionResetEventArgs : NotifyCollectionChangedEventArgs
    {
        public List<object> RemovedItems { get; }

        public NotifyCollectionResetEventArgs(List<object> removedItems) : base(NotifyCollectionChangedAction.Reset)
        {
            // Copies the list, so later changes to the caller's list do not reach the event; a
            // null list stays null.
            RemovedItems = removedItems?.ToList();
        }

    }
}
