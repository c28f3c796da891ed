/*
 * A compact serialization shape for a dynamic field and its nested dynamic and standard field
 * backups. It has no links to definitions, only ids. HasValue checks the subtree recursively.
 * RemoveEmptyValues turns empty lists into null, depth first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Model.FormData
{
    public class DynamicFieldBackupModel
    {
        public DynamicFieldBackupModel()
        {
        }

        #region Properties

        public Guid Id { get; set; }

        /// <summary>
        /// The short names come from System.Text.Json's JsonPropertyName. Newtonsoft.Json does not
        /// read this attribute.
        /// </summary>
        [JsonPropertyName("FrfId")]
        public Guid FieldDefinitionId { get; set; }

        [JsonPropertyName("FitId")]
        public Guid? ListItemId { get; set; }

        [JsonPropertyName("Dep1")]
        public Guid? Dependency1FieldId { get; set; }

        [JsonPropertyName("Dep2")]
        public Guid? Dependency2FieldId { get; set; }

        [JsonPropertyName("Df")]
        public List<DynamicFieldBackupModel> DynamicFields { get; set; }

        [JsonPropertyName("Sf")]
        public List<SelvedexObjectFieldBackupModel> StandardFields { get; set; }

        [JsonPropertyName("ValBl")]
        public bool? ValueBl { get; set; }

        #endregion

        /// <summary>
        /// True when any standard field or any nested dynamic field at any depth holds a value.
        /// Both lists must be non-null, or the Any calls throw.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return StandardFields.Any(sf => sf.HasValue) || DynamicFields.Any(df => df.HasValue);
            }
        }

        /// <summary>
        /// Children are pruned before their own list is checked. A list with no entries becomes
        /// null. Non-empty lists keep every entry, and each entry is pruned in place.
        /// </summary>
        public void RemoveEmptyValues()
        {
            if (DynamicFields != null)
            {
                DynamicFields.ForEach(df => df.RemoveEmptyValues());

                if (DynamicFields.Count == 0)
                {
                    DynamicFields = null;
                }
            }

            if (StandardFields != null)
            {
                StandardFields.ForEach(df => df.RemoveEmptyValues());

                if (StandardFields.Count == 0)
                {
                    StandardFields = null;
                }
            }
        }
    }
}
