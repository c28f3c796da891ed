using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanraVel.Client.Common.Tools.Extensions
{
    public static class CollectionExtension
    {
        /// <summary>
        /// Copies the items into the object collection that selection controls take.
        /// </summary>
        public static ObservableCollection<object> ToObservableCollection(this IEnumerable<object> source)
        {
            return new ObservableCollection<object>(source);
        }
    }
}
