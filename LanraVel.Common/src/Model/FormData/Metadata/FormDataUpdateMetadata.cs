/*
 * Carries the form data id for an update; the constructor leaves AddedFiles unset, so it stays
 * null until assigned.
 */
using System;
using System.Collections.Generic;

namespace LanraVel.Common.Model.FormData.Metadata
{
    public class FormDataUpdateMetadata
    {
        public FormDataUpdateMetadata(Guid formDataId)
        {
            FormDataId = formDataId;
        }

        public Guid FormDataId { get; set; }
        public List<Guid> AddedFiles { get; set; }
    }
}
