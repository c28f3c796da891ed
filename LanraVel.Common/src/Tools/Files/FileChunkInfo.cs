/*
 * Describes one chunk of a split file: its bytes, its Index among Total chunks, the whole file
 * length, and the ids of the object and context it belongs to.
 */
using System;

namespace LanraVel.Common.Tools.Files
{
    public class FileChunkInfo
    {
        public Guid ObjectId { get; set; }//Reference to the Object (FormData.Id, FormFile.Id, ...)
        public byte[] Content { get; set; }
        public string FileName { get; set; }
        public int Index { get; set; }
        public int Total { get; set; }
        public long FileLength { get; set; }
        public Guid ContextId { get; set; } = System.Guid.Empty;

        public override string ToString()
        {
            // Leaves out Content, so logging a chunk does not print its bytes.
            return $"ObjectId: {ObjectId} / Index: {Index}/{Total} / FileName: {FileName}";
        }
    }
}
