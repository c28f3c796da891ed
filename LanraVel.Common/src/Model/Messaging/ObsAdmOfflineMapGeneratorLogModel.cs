using System;

namespace LanraVel.Common.Model.Messaging
{
    /// <summary>
    /// Log entry of an offline map generation job for one package. Level uses the same scale as
    /// ObsAdmLogModel.
    /// </summary>
    public class ObsAdmOfflineMapGeneratorLogModel
    {
        public Guid OfflineMapPackageId { get; set; }

        /// <summary>
        /// Hangfire jobId
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// 1=verbose, 2=debug, 4=information, 8=warning, 16=error, 32=critical
        /// </summary>
        public int Level { get; set; }

        public string[] Messages { get; set; }

        public DateTimeOffset CreateDate { get; set; }
    }
}
