using System;
using System.Collections.Generic;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition.Layout
{
    /// <summary>
    /// Layout of a form, made of its tabs with their field placements.
    /// </summary>
    public class LayoutFormModel : BaseModel
    {
        public Guid FormDefinitionId { get; set; }

        /// <summary>
        /// Gets or sets the rows by default in inches unit (asigned in record creation or user preference for medium Form)
        /// </summary>
        public decimal Inches { get; set; }

        public List<LayoutTabModel> TabsLayout { get; set; } = new List<LayoutTabModel>();
    }
}
