/*
 * Collects updated form and list metadata plus the ids of removed forms and lists, and IsUpToDate
 * reports true only when all four collections are empty.
 */
using LanraVel.Common.Model.FormDefinition.Metadata;
using System;
using System.Collections.Generic;

namespace LanraVel.Client.Common.Models.FormDefinition
{
    public class FormUpdateMetadata
    {
        public List<FormMetadata> UpdatedForms { get; set; } = new List<FormMetadata>();
        public List<ListMetadata> UpdatedLists { get; set; } = new List<ListMetadata>();
        public List<Guid> RemovedForms { get; set; } = new List<Guid>();
        public List<Guid> RemovedLists { get; set; } = new List<Guid>();

        public bool IsUpToDate()
        {
            return UpdatedForms.Count == 0 && UpdatedLists.Count == 0 && RemovedForms.Count == 0 && RemovedLists.Count == 0;
        }
    }
}
