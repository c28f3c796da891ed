/*
 * Plain data holders for a field's history: the parent field id, the definition id, an optional
 * value id and string, and history entries for list-item values, held in a list that starts empty.
 */
using System;
using System.Collections.Generic;

namespace LanraVel.Common.Model.FormData
{
    public class SelvedexObjectFieldHistoryModel
    {
        public Guid ParentFieldId { get; set; }
        public Guid FieldDefinitionId { get; set; }
        public Guid? ValueId { get; set; }

        public string ValueStr { get; set; }
        public List<ListItemValueHistoryModel> Values { get; set; } = new List<ListItemValueHistoryModel>();
    }

    public class ListItemValueHistoryModel
    {
        public Guid Id { get; set; }

        public string ValueStr { get; set; }
    }
}
