/*
 * Carries one uploaded media file: its bytes and name, the file and form data ids it belongs to,
 * its media type, a quality flag and the sending app's version.
 */
using LanraVel.Common.Model.Enums;
using System;

namespace LanraVel.Common.Tools.Files
{
    public class FileUpload
    {
        public Guid FileId { get; set; } = System.Guid.Empty;
        public Guid FormDataId { get; set; } = System.Guid.Empty;
        public byte[] Content { get; set; }
        public string FileName { get; set; }
        public bool IsHighQuality { get; set; } = false;
        public MediaFileType MediaType { get; set; }
        public string AppVersion { get; set; }
    }
}
