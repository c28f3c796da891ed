using System;
using LanraVel.Common.Model.FormData;
using LanraVel.Common.Model.FormDefinition;

namespace LanraVel.Client.Common.Domain.Context
{
    /// <summary>
    /// Holds the child object and the preselected parent form while a parent is being chosen; each
    /// instance gets a new ContextId.
    /// </summary>
    public class ParentSelectionContext
    {
        public Guid ContextId { get; private set; }

        /// <summary>
        /// The item we want to add a parent to
        /// </summary>
        public SelvedexObjectModel SourceChildObject { get; set; }

        /// <summary>
        /// The preselected form of the parent's type
        /// </summary>
        public FormDefinitionModel TargetParentForm { get; set; }

        public ParentSelectionContext(SelvedexObjectModel sourceChild, FormDefinitionModel targetParentForm)
        {
            ContextId = Guid.NewGuid();
            SourceChildObject = sourceChild;
            TargetParentForm = targetParentForm;
        }
    }
}
