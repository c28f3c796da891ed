/*
 * A list of dynamic fields that searches its whole nested tree and merges a newer list into itself
 * by Id. Every search recurses through each element's DynamicFields, which must therefore be
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Model.FormData
{
    public class DynamicFieldList : List<DynamicFieldModel>
    {
        /// <summary>
        /// Matches at this level come first, followed by matches from each child subtree in list
        /// order. For example, one top-level match and one grandchild match give two entries, with
        /// the top-level one first.
        /// </summary>
        public List<DynamicFieldModel> GetDynamicFields(Guid dynamicFieldDefId)
        {
            var fields = this.Where(d => d.FieldDefinitionId == dynamicFieldDefId).ToList();

            foreach (var field in this)
            {
                fields.AddRange(field.DynamicFields.GetDynamicFields(dynamicFieldDefId));
            }

            return fields;
        }

        /// <summary>
        /// Collects media standard fields that hold at least one value, from every level of the
        /// tree.
        /// </summary>
        public List<SelvedexObjectFieldModel> GetFieldsHavingFiles()
        {
            var fields = new List<SelvedexObjectFieldModel>();
            foreach (var field in this)
            {
                fields.AddRange(field.StandardFields.Where(f => f.FormFieldDefinition.IsMedia() && f.Values.Count > 0));
                fields.AddRange(field.DynamicFields.GetFieldsHavingFiles());
            }

            return fields;
        }

        /// <summary>
        /// Same walk as GetFieldsHavingFiles, but it keeps media fields whose History exists and
        /// holds values.
        /// </summary>
        public List<SelvedexObjectFieldModel> GetFieldsHavingHistoFiles()
        {
            var fields = new List<SelvedexObjectFieldModel>();
            foreach (var field in this)
            {
                fields.AddRange(field.StandardFields.Where(f => f.FormFieldDefinition.IsMedia() && f.History != null && f.History.Values.Count > 0));
                fields.AddRange(field.DynamicFields.GetFieldsHavingHistoFiles());
            }

            return fields;
        }

        /// <summary>
        /// Entries are matched by Id. An incoming entry with no match is added as the same
        /// instance, not a copy. SingleOrDefault throws if this list holds two entries with the
        /// same Id.
        /// </summary>
        public void Merge(DynamicFieldList newDynamicFields)
        {
            foreach (var newDynamic in newDynamicFields)
            {
                var existingDynamic = this.SingleOrDefault(d => d.Id == newDynamic.Id);
                if (existingDynamic == null)
                {
                    this.Add(newDynamic);
                    continue;
                }

                existingDynamic.Merge(newDynamic);
            }
        }

    }
}
