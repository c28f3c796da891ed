/*
 * Models one node in a tree of dynamic form data. It refers to a field definition by id and
 * carries an optional list item, two dependency ids and a boolean value. It owns standard fields
 * and nested dynamic fields. The links to the form object and the field definition are not
 * serialized, so they must be reattached before ListItem or ToString can show definition data.
 * HasChanged collects change flags from the whole subtree. The lookups walk the tree recursively,
 * and Merge folds a newer tree in, matching standard fields by definition id and nested nodes by
 * Id.
 */
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.FormDefinition;
using LanraVel.Common.Model.FormDefinition.List;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Model.FormData
{
    public class DynamicFieldModel : NotifyPropertyChangedBaseModel
    {
        /// <summary>
        /// Both serializers use this empty constructor and then fill the properties.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        [System.Text.Json.Serialization.JsonConstructor]
        public DynamicFieldModel()
        {
        }

        /// <summary>
        /// Chains to the id-based constructor first, which reads fieldDefinition.Id, so
        /// fieldDefinition must be non-null.
        /// </summary>
        public DynamicFieldModel(SelvedexObjectModel selvedexObject, FormFieldDefinitionModel fieldDefinition, Guid? dependency1FieldId, Guid? dependency2FieldId)
            : this(fieldDefinition.Id, dependency1FieldId, dependency2FieldId)
        {
            this.SelvedexObject = selvedexObject;
            this.FieldDefinition = fieldDefinition;
        }

        public DynamicFieldModel(Guid fieldDefinitionId, Guid? dependency1FieldId, Guid? dependency2FieldId)
        {
            this.FieldDefinitionId = fieldDefinitionId;
            this.Dependency1FieldId = dependency1FieldId;
            this.Dependency2FieldId = dependency2FieldId;
        }

        #region Properties

        [JsonPropertyName("FrfId")]
        public Guid FieldDefinitionId { get; set; }

        [JsonPropertyName("FitId")]
        public Guid? ListItemId { get; set; }
        [JsonPropertyName("Dep1")]
        public Guid? Dependency1FieldId { get; set; }
        [JsonPropertyName("Dep2")]
        public Guid? Dependency2FieldId { get; set; }

        private bool? _valueBl;
        [JsonPropertyName("ValBl")]
        public bool? ValueBl
        {
            get => _valueBl;
            set => Set(ref _valueBl, value);
        }


        public int Order { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public SelvedexObjectModel SelvedexObject { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public FormFieldDefinitionModel FieldDefinition { get; set; }

        private ListItemModel _listItem;
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public ListItemModel ListItem
        {
            // Returns null when ListItemId is null. Otherwise the item is looked up once in
            // FieldDefinition.List.Items and cached. FieldDefinition must be attached, and Single
            // throws when no item or more than one item has that id.
            get => ListItemId == null ? null : _listItem ?? (_listItem = FieldDefinition.List.Items.Single(i => i.Id == ListItemId));
        }

        /// <summary>
        /// Both child lists start empty rather than null, so the recursive walks and Merge work on
        /// a freshly built node.
        /// </summary>
        [JsonPropertyName("Df")]
        public DynamicFieldList DynamicFields { get; set; } = new DynamicFieldList();

        [JsonPropertyName("Sf")]
        public List<SelvedexObjectFieldModel> StandardFields { get; set; } = new List<SelvedexObjectFieldModel>();

        #endregion

        #region From Base

        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public override bool EnablePropertyChanged { get; set; }

        /// <summary>
        /// Reading gives true if this node's own flag or any standard field or nested node at any
        /// depth reports a change. Writing sets only this node's own flag and leaves the children
        /// as they are.
        /// </summary>
        public override bool HasChanged
        {
            get => base.HasChanged || StandardFields.Any(d => d.HasChanged) || DynamicFields.Any(d => d.HasChanged);
            set => base.HasChanged = value;
        }

        #endregion

        /// <summary>
        /// True when the id belongs to this node, to one of its direct standard fields, or to any
        /// node or standard field further down.
        /// </summary>
        public bool IsInitialized(Guid fieldDefinitionId)
        {
            return FieldDefinitionId == fieldDefinitionId || StandardFields.Any(f => f.FormFieldDefinitionId == fieldDefinitionId) || DynamicFields.Any(df=>df.IsInitialized(fieldDefinitionId));
        }

        /// <summary>
        /// Locates the node whose Id equals parentFdfId and returns that node's standard field for
        /// the given definition. Once a node matches, its children are not searched.
        /// SingleOrDefault throws if two sibling subtrees both return a field.
        /// </summary>
        public SelvedexObjectFieldModel GetDynamicStandardField(Guid fieldDefinitionId, Guid parentFdfId)
        {
            if (Id == parentFdfId)
            {
                return StandardFields.SingleOrDefault(f => f.FormFieldDefinitionId == fieldDefinitionId);
            }

            return DynamicFields.Select(d => d.GetDynamicStandardField(fieldDefinitionId, parentFdfId)).SingleOrDefault(f => f != null);
        }

        /// <summary>
        /// Searches by the standard field's own Id, not its definition id. Own fields are searched
        /// first, then each child subtree in order, and the walk stops at the first hit.
        /// </summary>
        public SelvedexObjectFieldModel GetDynamicStandardField(Guid fdfId)
        {
            var field = StandardFields.SingleOrDefault(f => f.Id == fdfId);

            foreach (var dynamic in DynamicFields)
            {
                if (field != null)
                {
                    break;
                }

                field = dynamic.GetDynamicStandardField(fdfId);
            }

            return field;
        }

        /// <summary>
        /// This node is never compared with id itself. Direct children are checked first, then each
        /// subtree recursively. The call throws if more than one subtree finds a match.
        /// </summary>
        public DynamicFieldModel GetDynamicField(Guid id)
        {
            var ResultDynamicField = DynamicFields.SingleOrDefault(df => df.Id == id);
            if (ResultDynamicField != null)
            {
                return ResultDynamicField;
            }

            return DynamicFields.Select(df => df.GetDynamicField(id)).SingleOrDefault(df => df != null);
        }

        #region Migration/Update

        /// <summary>
        /// Standard fields are matched by FormFieldDefinitionId. An incoming standard field with no
        /// match is added as the same instance. Nested nodes are then merged by Id through
        /// DynamicFieldList.Merge.
        /// </summary>
        public void Merge(DynamicFieldModel newDynamic)
        {
            using (new PropertyChangedLocker(this, true))
            {
                foreach (var sourceField in newDynamic.StandardFields)
                {
                    var whereToSave = this.StandardFields.SingleOrDefault(f => f.FormFieldDefinitionId == sourceField.FormFieldDefinitionId);
                    if (whereToSave == null)
                    {
                        this.StandardFields.Add(sourceField);
                        continue;
                    }
                    whereToSave.Merge(sourceField);
                }

                this.DynamicFields.Merge(newDynamic.DynamicFields);
            }
        }

        #endregion

        public override string ToString()
        {
            // "NotLoaded" is shown while FieldDefinition has not been attached.
            return $"Id:{Id} - FieldDef:{(FieldDefinition != null ? FieldDefinition.DefaultOrder + " - " + FieldDefinition.NameDe : "NotLoaded")} / FieldDefId:{FieldDefinitionId} - {ValueBl}";
        }
    }
}
