using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Common;
using Unit.Common.Model.Map.MapElements;

namespace LanraVel.Common.Model.FormDefinition.List
{
    /// <summary>
    /// One entry of a value list. It can form a tree through ParentId, Parent and Children, and it
    /// carries names in four languages.
    /// </summary>
    public class ListItemModel : BaseModel, ILocalizableItem, IHiearchicalObject<ListItemModel>
    {
        /// <summary>
        /// Value description
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Value short description
        /// </summary>
        public string Value { get; set; }


        public string NameDe { get; set; }

        public string NameFr { get; set; }

        public string NameIt { get; set; }

        public string NameEn { get; set; }

        /// <summary>
        /// Order of items
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Indicates if is added from local client or DB Object is Preconfigured by Admin.
        /// </summary>
        public bool IsExternalItem { get; set; }

        /// <summary>
        /// The external key to identify
        /// </summary>
        public string ExternalItemKey { get; set; }

        /// <summary>
        /// Free text entries are recognized only by the shared FreeTextId, so every free text item
        /// has the same Id.
        /// </summary>
        public bool IsFreeText => Id == Constants.ListItem.FreeTextId;

        /// <summary>
        /// Date of end validity
        /// </summary>
        [Obsolete]
        public DateTime? EndValidity
        {
            // Drops the time of day and the offset. Setting a Kind-Unspecified DateTime turns it
            // into an offset using the local time zone.
            get { return EndValidityOffset?.Date; }
            set { EndValidityOffset = value.HasValue ? new DateTimeOffset(value.Value) : (DateTimeOffset?)null; }
        }

        public DateTimeOffset? EndValidityOffset { get; set; }

        public string IconValue { get; set; }

        public string IconBackground { get; set; }

        public WktStyle WktStyleValue { get; set; }


        /// <summary>
        /// Any ParamsValue containing "isselectable=false", in any case, makes the item
        /// unselectable. A null or empty ParamsValue means it is selectable.
        /// </summary>
        public bool IsSelectable => string.IsNullOrEmpty(ParamsValue) ||
                                    !ParamsValue.ToLower().Contains("isselectable=false");

        public string ParamsValue { get; set; }


        /// <summary>
        /// Indicates if the list is hiearchy
        /// </summary>
        public bool IsHiearchyChained { get; set; }

        /// <summary>
        /// Direct parent Id of the list item
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Hierarchy level
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Direct parent of the list item
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ListItemModel Parent { get; set; }

        /// <summary>
        /// Direct children of the list item
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public List<ListItemModel> Children { get; set; } = new List<ListItemModel>();

        /// <summary>
        /// Determine if the list item has children items
        /// </summary>
        /// <returns>true if has child item</returns>
        public bool HasChildren => Children?.Count > 0;

        /// <summary>
        /// Obtains the current list item child list sorted by order
        /// </summary>
        /// <returns>Sorted child list</returns>
        public List<ListItemModel> GetChildren()
        {
            // Returns a sorted copy, so changes to the result do not reorder Children.
            return Children.OrderBy(i => i.Order).ToList();
        }

        public ListItemModel()
        { }

        public ListItemModel(string itemName, string value, int order)
        {
            NameDe = itemName;
            NameFr = itemName;
            NameIt = itemName;
            NameEn = itemName;

            Value = value;
            Order = order;
        }

        /// <summary>
        /// Obtains the name localized in the indicated lenguage
        /// </summary>
        /// <param name="codeLanguage">Language code 'de', 'fr', etc.</param>
        /// <returns>Name of the list item</returns>
        public string GetName(string codeLanguage)
        {
            // A null code throws, and unknown codes return the English name.
            switch (codeLanguage.ToLower())
            {
                case "de":
                    return NameDe;

                case "fr":
                    return NameFr;

                case "it":
                    return NameIt;

                default:
                    return NameEn;
            }
        }


        /// <summary>
        /// Determine wether a name is present in the list item
        /// </summary>
        /// <param name="searchName">The name to search</param>
        /// <returns>True if finds the name in the any of the properties</returns>
        public bool HasName(string searchName)
        {
            // An exact, case-sensitive match against any of the four language names.
            return NameDe == searchName || NameFr == searchName || NameIt == searchName || NameEn == searchName;
        }

        /// <summary>
        /// Obtains the string representation of the list item localized in the indicated language
        /// </summary>
        /// <param name="languageCode">Language code 'de', 'fr', etc</param>
        /// <returns>String of the list item localized</returns>
        public string ToString(string languageCode)
        {
            return GetName(languageCode);
        }

        /// <summary>
        /// Obtains the string representation of the list item localized in the indicated language
        /// </summary>
        /// <param name="languageCode">Language code 'de', 'fr', etc</param>
        /// <returns>String of the list item localized</returns>
        public string ToPathString(string languageCode)
        {
            // Joins ancestor names with ">", for example "Baum>Laubbaum>Eiche". This relies on
            // Parent being linked and recurses once per level.
            string result = "";

            if (Parent != null)
            {
                result += Parent.ToPathString(languageCode) + ">";
            }

            result += ToString(languageCode);

            return result;
        }

        public static ListItemModel GetAsFreeText(string value)
        {
            return new ListItemModel()
            {
                Id = Constants.ListItem.FreeTextId,
                NameDe = value,
                NameEn = value,
                NameFr = value,
                NameIt = value,
            };
        }
    }
}
