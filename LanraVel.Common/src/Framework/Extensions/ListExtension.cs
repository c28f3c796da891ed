/*
 * Adds or removes list items only when their presence allows it, using the list's Contains and
 * therefore the element type's equality.
 */
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Framework.Extensions
{
    public static class ListExtension
    {
        public static void AddIfNotExist<T>(this IList<T> list, T item)
        {
            if (!list.Contains(item))
                list.Add(item);
        }

        public static void RemoveIfExist<T>(this IList<T> list, T item)
        {
            if (list.Contains(item))
                list.Remove(item);
        }

        public static void AddRangeIfNotExist<T>(this IList<T> list, IEnumerable<T> item)
        {
            // Except also drops duplicates within item, so each new value is added once. ToList
            // materialises the result before adding, because Except reads list lazily.
            foreach (var elem in item.Except(list).ToList())
            {
                list.Add(elem);
            }
        }
    }
}
