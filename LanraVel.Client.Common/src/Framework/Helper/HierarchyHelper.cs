/*
 * Links a flat list of hierarchical items into a tree in place, setting each item's Parent,
 * Children and depth Level. An item whose parent id is not in the list is reported to App Center
 * and is treated as a root when levels are counted.
 */
using LanraVel.Common.Framework.Model;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Framework.Manager;
using LanraVel.Client.Common.Domain.Manager;

namespace LanraVel.Client.Common.Framework.Helper
{
    public class HierarchyHelper
    {
        public static void ChainHierarchy<T>(List<T> items)
            where T : class, IHiearchicalObject<T>
        {
            // A null list, or one with no parent ids, is left untouched, so Level and
            // IsHiearchyChained stay unset.
            if (items == null || items.All(i => !i.ParentId.HasValue)) return;

            var items2 = items.ToList();

            foreach (var item in items2)
            {
                item.Children = items2.Where(i => i.ParentId == item.Id).ToList();
                if (item.ParentId.HasValue)
                {
                    // SingleOrDefault throws if two items share the parent's id.
                    item.Parent = items2.SingleOrDefault(i => i.Id == item.ParentId);
                    if (item.Parent == null) SingletonBase<AppCenterManager>.Instance.Report($"ChainHierarchy: Parent Id {item.ParentId} not found for field type {item.GetType()} id {item.Id}", nameof(ChainHierarchy));
                }
            }

            foreach (T item in items2)
            {
                var level = 0;
                var node = item;

                // Level counts the parent hops, so a child of a child of a root gets 2.
                while ((node = node.Parent) != null)
                    level++;

                item.Level = level;
                item.IsHiearchyChained = true;
            }
        }
    }
}
