using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraVel.Common.Model.FormDefinition.Bericht
{
    public class ReportTestConfigItemModel
    {
        public Guid FdaId { get; set; }

        public string LanguageCd { get; set; }

    }

    /// <summary>
    /// Options for a test run of a report. Word and PDF output are on by default.
    /// </summary>
    public class ReportTestConfigModel
    {
        public bool DocxOutputBl { get; set; } = true;

        public bool PdfOutputBl { get; set; } = true;

        public bool XlsxOutputBl { get; set; }
        public bool ZipOutputBl { get; set; }

        public List<ReportTestConfigItemModel> Items { get; set; }

        /// <summary>
        /// Check if config is empty
        /// </summary>
        /// <returns>True if item list are empty and no output boolean was set</returns>
        public bool IsEmpty()
        {
            // Because of those defaults, a new instance is not empty until both flags are cleared.
            return (Items == null || !Items.Any()) && !DocxOutputBl && !PdfOutputBl && !XlsxOutputBl && !ZipOutputBl;
        }
    }

}
