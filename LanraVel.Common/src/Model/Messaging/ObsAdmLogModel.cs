using System;

namespace LanraVel.Common.Model.Messaging
{
    /// <summary>
    /// Log entry of a background job, optionally tied to one package.
    /// </summary>
    public class ObsAdmLogModel
    {
        public Guid? PackageId { get; set; }

        /// <summary>
        /// Hangfire jobId
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// 1=verbose, 2=debug, 4=information, 8=warning, 16=error, 32=critical
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// One entry can carry several message lines.
        /// </summary>
        public string[] Messages { get; set; }
    }
}
