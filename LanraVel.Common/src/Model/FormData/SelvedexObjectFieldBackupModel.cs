/*
 * A backup shape for one standard field. It has one slot for each kind of value and a list of
 * list-item values. It can report whether it holds anything and can turn an empty value list into
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Model.FormData
{
    public class SelvedexObjectFieldBackupModel
    {
        public SelvedexObjectFieldBackupModel()
        {
        }

        #region Properties

        public Guid Id { get; set; }

        public Guid FormFieldDefinitionId { get; set; }

        public string ValueStr { get; set; }
        public decimal? ValueNum { get; set; }
        public DateTimeOffset? ValueDtOffset { get; set; }
        public bool? ValueBl { get; set; }
        public string ValueWkt { get; set; }
        public string Comment { get; set; }

        public List<ListItemValueBackupModel> Values { get; set; }

        #endregion

        public bool HasValue
        {
            get
            {
                // An empty ValueStr counts as no value. Any non-null number, date, boolean or WKT
                // counts as a value, even an empty WKT string. A null Values list makes Count()
                // throw.
                return !string.IsNullOrEmpty(ValueStr) || ValueNum != null || ValueDtOffset != null || ValueBl != null || ValueWkt != null || Values.Count() > 0;
            }
        }

        /// <summary>
        /// A null list is left as it is. An empty list becomes null, and a filled list is kept
        /// unchanged.
        /// </summary>
        public void RemoveEmptyValues()
        {
            if (Values == null)
            {
                return;
            }

            if (Values.Count == 0)
            {
                Values = null;
            }
        }
    }
}
