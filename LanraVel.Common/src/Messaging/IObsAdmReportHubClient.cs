/*
 * Client callbacks that announce a new report by id and pass on a report's status updates.
 */
using LanraVel.Common.Model.Messaging;
using System;
using System.Threading.Tasks;

namespace LanraVel.Common.Messaging
{
    public interface IObsAdmReportHubClient
    {
        Task ReportCreated(Guid reportId);
        Task ReportStatusUpdated(ObsAdmReportStatus reportStatus);
    }
}
