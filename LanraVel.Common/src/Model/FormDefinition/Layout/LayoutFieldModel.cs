/*
 * Places one form field in the grid of a tab: Row and Column give its cell, RowSpan and ColumnSpan
 * give how many cells it covers, and LayoutTabId names its tab.
 */
using System;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition.Layout
{
    public class LayoutFieldModel : BaseModel
    {
        public Guid LayoutTabId { get; set; }

        public FormFieldDefinitionModel FormFieldDefinition { get; set; }

        public Guid FormFieldDefinitionId { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public int RowSpan { get; set; }

        public int ColumnSpan { get; set; }
    }
}
