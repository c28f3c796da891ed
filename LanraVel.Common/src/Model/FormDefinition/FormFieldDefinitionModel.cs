using System;
using System.Collections.Generic;
using System.Linq;
using LanraVel.Common.Framework.Model;
using LanraVel.Common.Model.Enums;
using LanraVel.Common.Model.FormDefinition.ExtraParameters;
using LanraVel.Common.Model.FormDefinition.List;
using LanraVel.Common.Tools;

namespace LanraVel.Common.Model.FormDefinition
{
    /// <summary>
    /// Definition of one form field. It takes part in a parent/child field tree through ParentId,
    /// Parent and Children.
    /// </summary>
    public class FormFieldDefinitionModel : BaseModel, IHiearchicalObject
    {
        public FormFieldType FieldType { get; set; }

        public List<SubFormLinkModel> SubFormLinks { get; set; }

        public string NameDe { get; set; }

        public string NameFr { get; set; }

        public string NameEn { get; set; }

        public string NameIt { get; set; }

        /// <summary>
        /// Determines if the field is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Determine if the field is readonly
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool IsDynamic { get; set; }

        public string DefaultOrder { get; set; }

        public string Format { get; set; }

        public DateTimeOffset? EndValidity { get; set; }

        public string RpgColumnKey { get; set; }

        public string TextDefaultValue { get; set; }

        public bool BoolDefaultValue { get; set; }

        public short? TextMaxLength { get; set; }

        public bool TextIsMultilines { get; set; }

        public short? NumPrecision { get; set; }

        public decimal? NumMaxValue { get; set; }

        public decimal? NumMinValue { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates List of value
        /// </summary>
        public Guid? LstId { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates the prefix used in multi select list
        /// </summary>
        public string LstCounterPrefix { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates the default listItem id
        /// </summary>
        public Guid? LstDefaultItemId { get; set; }

        /// <summary>
        /// Gets or sets value that indicates whether the list is multiselectable
        /// </summary>
        public bool LstIsMultiSelect { get; set; }

        /// <summary>
        /// Gets or sets value that indicates whether or not a free text is enabled
        /// </summary>
        public bool LstIsFreeTextEnabled { get; set; }

        /// <summary>
        /// List of the field
        /// </summary>
        public ListModel List { get; set; }

        public bool HasUnknown { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates a dependency to another field
        /// This field is based in his first dependency field value
        /// </summary>
        public Guid? Dependency1FormFieldId { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates a dependency to another field
        /// This field is based in his Second dependency field value
        /// </summary>
        public Guid? Dependency2FormFieldId { get; set; }

        /// <summary>
        /// The value is used by the CHK changed process in client
        /// </summary>
        public bool ChkIsChecked { get; set; }

        /// <summary>
        /// Indicates if field is used to send all mails
        /// </summary>
        public bool IsMailRecipient { get; set; }

        /// <summary>
        /// Indicates if  field is used as IK Validator.
        /// </summary>
        public bool IsIkValidator { get; set; }

        /// <summary>
        /// Returns parameters class with extracted JSON data from sqlobject
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ExtraParametersModel ExtraParametersModel { get; set; } = new ExtraParametersModel();

        public UserRole? UserRole { get; set; }

        /// <summary>
        /// Parameters, as json
        /// </summary>
        public string ExtraParameter { get; set; }

        public string FormulaDefinition { get; set; }

        public string FormulaValues { get; set; }

        public string VisibilityFormulaDefinition { get; set; }

        public string VisibilityFormulaValues { get; set; }

        /// <summary>
        /// Checks if there is any formula definition
        /// </summary>
        public bool HasFormula()
        {
            return !string.IsNullOrEmpty(this.FormulaDefinition);
        }

        /// <summary>
        /// Checks if there is any visibility formula definition
        /// </summary>
        public bool HasVisibilityFormula()
        {
            return !string.IsNullOrEmpty(this.VisibilityFormulaDefinition);
        }

        /// <summary>
        /// Indicates if the list is hiearchy
        /// </summary>
        public bool IsHiearchyChained { get; set; }

        /// <summary>
        /// Hierarchy level
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Direct parent Id
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Direct parent
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public FormFieldDefinitionModel Parent { get; set; }

        /// <summary>
        /// Direct children
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public List<FormFieldDefinitionModel> Children { get; set; } = new List<FormFieldDefinitionModel>();

        public Guid FormDefinitionId { get; set; }

        /// <summary>
        /// Determine if the current field is valid
        /// </summary>
        /// <returns>true if field is valid</returns>
        public bool IsValid()
        {
            // A field stays valid up to the EndValidity instant and is invalid once it has passed.
            // A null EndValidity means it is valid forever.
            if (EndValidity != null && EndValidity < DateTimeOffset.Now)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Obtains the name localized in the indicated lenguage
        /// </summary>
        /// <param name="languageCode">Language code 'de', 'fr', ect.</param>
        /// <returns>Name of the field localized</returns>
        public string GetName(string languageCode)
        {
            // A null languageCode throws, and unknown codes return the English name.
            switch (languageCode.ToLower())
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

        public bool IsMedia()
        {
            return FieldType.IsMedia();
        }

        public bool IsListItemValueType => FieldType.IsListItemValueType();

        /// <summary>
        /// List item types other than List, TreeView and SegmentedControl always hold several
        /// values. Those three hold several only when LstIsMultiSelect is set.
        /// </summary>
        public bool IsMultipleValues => IsListItemValueType && ((FieldType != FormFieldType.List && FieldType != FormFieldType.TreeView && FieldType != FormFieldType.SegmentedControl) || LstIsMultiSelect);

        public bool IsDefaultPhoto => RpgColumnKey == "OBS_G_Photo";

        /// <summary>
        /// Determine whether the field is the root of a group of dynamic fields
        /// </summary>
        /// <returns>True if is dynamic root</returns>
        public bool IsDynamicRoot()
        {
            // Only the topmost dynamic field in a chain is the root. A dynamic field below a
            // dynamic ancestor is not.
            return IsDynamic && !AnyDynamicParent();
        }

        private bool AnyDynamicParent()
        {
            // Walks up Parent recursively. It relies on Parent being linked; with only ParentId
            // set, the ancestors are not seen.
            return Parent != null && (Parent.IsDynamic || Parent.AnyDynamicParent());
        }

        /// <summary>
        /// Determine wether the current field is Group if is dynamic
        /// </summary>
        /// <returns>True if is dynamic group field</returns>
        public bool IsDynamicGroupField()
        {
            return IsDynamic && (FieldType == FormFieldType.Group || FieldType == FormFieldType.ExpanderControl);
        }

        /// <summary>
        /// Deetermine whether the current field is part of a group of dinamic fields
        /// </summary>
        /// <returns>True if the field is part a group dynamic</returns>
        public bool IsDynamicStandardField()
        {
            // The ?: binds after the &&, so Parent is only read when the field is not a dynamic
            // group and ParentId is set. Parent must then be linked or this throws.
            return !IsDynamicGroupField() && ParentId != null ? Parent.IsDynamicGroupField() : false;
        }

        /// <summary>
        /// Allow to modify the process when the object is shown
        /// </summary>
        /// <returns>Override String by default</returns>
        public override string ToString()
        {
            return string.Format("{0} Id:{1}", NameDe, Id);
        }
    }
}
