using System;
using LanraVel.Common.Framework.Model;

namespace LanraVel.Common.Model.FormDefinition
{
    /// <summary>
    /// Links a subform to this form. Order sets its position among the links.
    /// </summary>
    public class SubFormLinkModel : BaseModel
    {
        /// <summary>
        /// Gets or sets the value that indicates the Subform definition Id
        /// </summary>
        public Guid SubFormId { get; set; }

        /// <summary>
        /// Gets or sets a boolean that indicates whether or not a SubForm can be placed on the map 
        /// </summary>
        public bool MapPlacement { get; set; }
        public int Order { get; set; }
    }
}
