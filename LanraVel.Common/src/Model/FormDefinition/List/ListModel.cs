/*
 * Holds a list of selectable items along with its source settings and the item relations between
 * dependent lists. Both query methods drop items whose EndValidityOffset has already passed and
 * sort the rest by Order. GetAllItemsSorted returns one flat list, while GetRootItems returns the
 * top level with filtered children attached.
 */
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;

namespace LanraVel.Common.Model.FormDefinition.List
{
    public class ListModel : BaseModel
    {
        public List<ListItemModel> Items { get; set; } = new List<ListItemModel>();

        /// <summary>
        /// Relations between 2 depending lists of type MasterDetail
        /// </summary>
        public List<ListRelationModel> ItemsRelation { get; set; } = new List<ListRelationModel>();

        /// <summary>
        /// A list built without a source type is treated as static.
        /// </summary>
        public ListModel()
        {
            SourceType = ListSourceType.Static;
        }

        public ListModel(ListSourceType sourceType)
        {
            SourceType = sourceType;
        }

        public string Name { get; set; }

        public short Version { get; set; }

        public string SourceUrl { get; set; }

        public ListSourceType SourceType { get; set; }

        /// <summary>
        /// Excluded from serialization, so a deserialized list always starts with false.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Obtains the sorted items in the current list
        /// </summary>
        /// <returns>A sorted list copy of current items to avoid write procedures</returns>
        public List<ListItemModel> GetAllItemsSorted()
        {
            // Example: items with Order 3, 1 and 2, where the Order 2 item expired yesterday, give
            // [1, 3]. The result is a new list, so adding to it or removing from it leaves Items
            // unchanged, though the item objects are shared.
            return Items.Where(i => i.EndValidityOffset == null || i.EndValidityOffset > System.DateTimeOffset.Now).OrderBy(i => i.Order).ToList();
        }


        public List<ListItemModel> GetRootItems()
        {
            var rootItems = Items.Where(i => i.ParentId == null && (i.EndValidityOffset == null || i.EndValidityOffset > System.DateTimeOffset.Now)).OrderBy(i => i.Order).ToList();

            foreach (var root in rootItems)
            {
                // Replaces each root's Children with a filtered, sorted copy, so this call changes
                // the stored items. Only this first level of children is filtered; deeper levels
                // are left as they are.
                root.Children = root.Children.Where(c => c.EndValidityOffset == null || c.EndValidityOffset > System.DateTimeOffset.Now).OrderBy(i => i.Order).ToList();
            }

            return rootItems;
        }
    }
}
