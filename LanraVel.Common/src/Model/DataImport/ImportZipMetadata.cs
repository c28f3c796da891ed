/*
 * Pairs a file name with a form field id.
 */
using System;

namespace LanraVel.Common.Model.DataImport
{
    public class ImportZipMetadata
    {
        public string FileName { get; set; }
        public Guid FormFieldId { get; set; }
    }
}
