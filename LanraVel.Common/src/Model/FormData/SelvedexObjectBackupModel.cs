/*
 * A backup shape for a form object. It holds its ids, the ids of deleted fields, the standard
 * field backups and the dynamic field backups. RemoveEmptyValues prunes these backups before they
 * are kept, and RemoveFields drops fields by definition id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Model.FormData
{
    public class SelvedexObjectBackupModel
    {
        #region Constructors

        public SelvedexObjectBackupModel()
        {
        }

        #endregion

        #region Properties

        public Guid Id { get; set; }

        public Guid RootId { get; set; }
        public Guid? ParentId { get; set; }
        public Guid FormDefinitionId { get; set; }

        public List<Guid> DeletedFields { get; set; }
        public List<SelvedexObjectFieldBackupModel> Fields { get; set; }
        public List<DynamicFieldBackupModel> DynamicFields { get; set; }

        #endregion

        /// <summary>
        /// First removes top-level entries that hold no value, then prunes the remaining ones, then
        /// turns an empty list into null. With three fields of which two are empty, one field is
        /// left; with all three empty, Fields becomes null. Both lists must be non-null on entry.
        /// </summary>
        public void RemoveEmptyValues()
        {
            Fields.Where(f => !f.HasValue).ToList().ForEach(sf => Fields.Remove(sf));
            Fields.ForEach(f => f.RemoveEmptyValues());

            if (Fields.Count == 0)
            {
                Fields = null;
            }

            DynamicFields.Where(df => !df.HasValue).ToList().ForEach(df => DynamicFields.Remove(df));
            DynamicFields.ForEach(f => f.RemoveEmptyValues());

            if (DynamicFields.Count == 0)
            {
                DynamicFields = null;
            }
        }

        /// <summary>
        /// Matching entries are copied into a separate list before removal, because removing from
        /// Fields while enumerating it would throw.
        /// </summary>
        public void RemoveFields(List<Guid> noValueFrfIds)
        {
            Fields.Where(f => noValueFrfIds.Contains(f.FormFieldDefinitionId)).ToList().ForEach(sf => Fields.Remove(sf));
        }
    }
}
