/*
 * Holds one value of a form field: a chosen list item, user group, child object or external item,
 * or free text, a number or a media filename, plus a comment and an order. Each kind of value is
 * built by its own static factory. The values sent to JSON are stored through the inherited Set
 * helper. The linked objects (Field, ListItem, ValueChild) are left out of JSON and dropped by
 * Dispose. Merge takes in a server copy, keeping the local values when they were changed later,
 * and reports when the chosen list item changed so the caller can refresh the list.
 */
using Newtonsoft.Json;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using System;
using System.Linq;

namespace LanraVel.Common.Model.FormData
{
    public class ListItemValueModel : NotifyPropertyChangedBaseModel, IDisposable
    {
        /// <summary>
        /// Both JSON libraries skip this flag, so it is never written out with the value or read
        /// back in.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override bool EnablePropertyChanged { get; set; }

        private Guid? _valueListItemId = null;
        private Guid? _valueUserGroupId = null;
        private string _valueStr = null;
        private decimal? _valueNum = null;
        private Guid? _valueChildId = null;
        private Guid? _valueExternalItemId = null;
        private string _valueExternalCode = null;
        private string _valueExternalKey = null;
        private string _comment = null;

        public static ListItemValueModel NewListItemValue(ListItemModel listItem, string comment = null)
        {
            // The list item's Id goes to exactly one slot: for an external item, Id X gives
            // ValueExternalItemId = X and ValueListItemId = null; otherwise the reverse.
            var r = new ListItemValueModel()
            {
                ListItem = listItem,
                ValueListItemId = listItem.IsExternalItem ? null : (Guid?)listItem.Id,
                ValueExternalItemId = listItem.IsExternalItem ? (Guid?)listItem.Id : null,
                Comment = comment
            };
            return r;
        }

        /// <summary>
        /// The list item's Id is stored as a group id, and neither list item id slot is set.
        /// </summary>
        public static ListItemValueModel NewUserGroupItemValue(ListItemModel listItem)
        {
            var r = new ListItemValueModel()
            {
                ListItem = listItem,
                ValueUserGroupId = (Guid?)listItem.Id
            };
            return r;
        }

        public static ListItemValueModel NewFreeTextItemValue(string text, string comment = null)
        {
            var r = new ListItemValueModel()
            {
                ValueStr = text,
                Comment = comment
            };
            return r;
        }

        /// <summary>
        /// No ListItem is linked here; only the external id and its display text are kept.
        /// </summary>
        public static ListItemValueModel NewExternalItemValue(Guid externalId, string text, string comment = null)
        {
            var r = new ListItemValueModel()
            {
                ValueExternalItemId = (Guid?)externalId,
                ValueStr = text,
                Comment = comment
            };
            return r;
        }

        /// <summary>
        /// childObjectSummary must not be null, since its Id is read at once.
        /// </summary>
        public static ListItemValueModel NewChildValue(ISelvedexObjectSummary childObjectSummary, string comment = null)
        {
            var r = new ListItemValueModel()
            {
                ValueChild = childObjectSummary,
                ValueChildId = (Guid?)childObjectSummary.Id,
                Comment = comment
            };
            return r;
        }

        /// <summary>
        /// A media value is stored like free text, with the filename in ValueStr; IsMediaUploaded
        /// and IsMediaHighQuality start false.
        /// </summary>
        public static ListItemValueModel NewMediaItemValue(string filename, string comment = null)
        {
            var r = new ListItemValueModel()
            {
                ValueStr = filename,
                Comment = comment
            };
            return r;
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public SelvedexObjectFieldModel Field { get; set; }

        /// <summary>
        /// This is null until Field is set, and Merge then cannot relink ListItem.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public FormFieldDefinitionModel FormFieldDefinition => Field?.FormFieldDefinition;

        public Guid? ValueListItemId
        {
            get { return _valueListItemId; }
            set { Set(ref _valueListItemId, value, nameof(ValueListItemId)); }
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public ListItemModel ListItem { get; set; }

        public Guid? ValueUserGroupId
        {
            get { return _valueUserGroupId; }
            set { Set(ref _valueUserGroupId, value, nameof(ValueUserGroupId)); }
        }

        public string ValueStr
        {
            get { return _valueStr; }
            set { Set(ref _valueStr, value, nameof(ValueStr)); }
        }

        public decimal? ValueNum
        {
            get { return _valueNum; }
            set { Set(ref _valueNum, value, nameof(ValueNum)); }
        }

        public Guid? ValueChildId
        {
            get { return _valueChildId; }
            set { Set(ref _valueChildId, value, nameof(ValueChildId)); }
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public ISelvedexObjectSummary ValueChild { get; set; }

        public Guid? ValueExternalItemId
        {
            get { return _valueExternalItemId; }
            set { Set(ref _valueExternalItemId, value, nameof(ValueExternalItemId)); }
        }

        public string ValueExternalCode
        {
            get { return _valueExternalCode; }
            set { Set(ref _valueExternalCode, value, nameof(ValueExternalCode)); }
        }

        public string ValueExternalKey
        {
            get { return _valueExternalKey; }
            set { Set(ref _valueExternalKey, value, nameof(ValueExternalKey)); }
        }

        public string Comment
        {
            get { return _comment; }
            set { Set(ref _comment, value, nameof(Comment)); }
        }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public bool HasComment { get { return !string.IsNullOrEmpty(Comment); } }

        /// <summary>
        /// These plain properties bypass Set, unlike the value fields above.
        /// </summary>
        public int Order { get; set; }
        public bool IsMediaUploaded { get; set; }
        public bool IsMediaHighQuality { get; set; }
        public DateTimeOffset? ServerChangeDateOffset { get; set; }

        public override string ToString()
        {
            return $"{Id} - Value:{ValueStr} / {ValueListItemId} / {ValueExternalItemId} / {ValueChildId}";
        }

        /// <summary>
        /// Only the references to linked objects are cleared; the stored ids and values stay.
        /// </summary>
        public void Dispose()
        {
            Field = null;
            ListItem = null;
            ValueChild = null;
        }

        public void Merge(ListItemValueModel newVersion, out bool notifyCollectionChanged)
        {
            notifyCollectionChanged = false;

            // An incoming copy with no server stamp changes nothing, and notifyCollectionChanged
            // stays false.
            if (!newVersion.ServerChangeDateOffset.HasValue)
                return;

            // The same server stamp means this version was already merged.
            if (newVersion.ServerChangeDateOffset == ServerChangeDateOffset)
                return;

            // The stamp is recorded before the local-wins check, so the same server version is
            // skipped next time even if its values are not applied.
            ServerChangeDateOffset = newVersion.ServerChangeDateOffset;

            // Local edits that are newer win: a local ChangeDateOffset of 10:05 against an
            // incoming 10:00 returns here. Equal times go on to copy the values.
            if (ChangeDateOffset > newVersion.ChangeDateOffset)
                return;

            using (var locker = new PropertyChangedLocker(this, true))
            {
                ValueStr = newVersion.ValueStr;
                ValueNum = newVersion.ValueNum;
                Comment = newVersion.Comment;
                ValueChildId = newVersion.ValueChildId;
                ValueExternalItemId = newVersion.ValueExternalItemId;
                ValueExternalCode = newVersion.ValueExternalCode;
                ValueExternalKey = newVersion.ValueExternalKey;

                // ListItem is relinked only when the id actually changed. SingleOrDefault gives
                // null when no item matches or there is no definition or list, and it throws if
                // two items share the id.
                if (ValueListItemId != newVersion.ValueListItemId)
                {
                    ValueListItemId = newVersion.ValueListItemId;
                    //Link with List Item
                    ListItem = ValueListItemId.HasValue
                        ? FormFieldDefinition?.List?.Items.SingleOrDefault(i => i.Id == ValueListItemId.Value)
                        : null;
                    // The selection changed, so the caller is told to refresh the list that shows
                    // it.
                    notifyCollectionChanged = true;
                }

                // The group id is copied, but ListItem is not relinked for groups.
                ValueUserGroupId = newVersion.ValueUserGroupId;
                Order = newVersion.Order;

                //Make this part of the list up to date
                ChangeDateOffset = newVersion.ChangeDateOffset;
                // The values now match the server copy, so the pending local change flag is
                // cleared.
                HasChanged = false;
            }
        }
    }
}
