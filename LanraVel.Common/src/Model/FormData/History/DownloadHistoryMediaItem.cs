/*
 * Identifies a media file in a field's history by history field, form data, field definition and
 * file name.
 */
using System;

namespace LanraVel.Common.Model.FormData.History
{
    public class DownloadHistoryMediaItem
    {
        public Guid HistoryFieldId { get; set; }

        public Guid FormDataId { get; set; }

        public Guid FormFieldDefinitionId { get; set; }

        public string Filename { get; set; }
    }
}
