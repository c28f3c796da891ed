/*
 * Carries the form data id and file id for a file update; the constructor sets both.
 */
using System;

namespace LanraVel.Common.Model.FormData.Metadata
{
    public class FileUpdateMetadata
    {
        public FileUpdateMetadata(Guid formDataId, Guid fileId)
        {
            FormDataId = formDataId;
            FileId = fileId;
        }

        public Guid FormDataId { get; set; }
        public Guid FileId { get; set; }
    }
}
