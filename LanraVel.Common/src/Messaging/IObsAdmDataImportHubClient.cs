/*
 * Client callbacks that deliver a new data import log entry and report a package's sync update by
 * id.
 */
using LanraVel.Common.Model.Messaging;
using System;
using System.Threading.Tasks;

namespace LanraVel.Common.Messaging
{
    public interface IObsAdmDataImportHubClient
    {
        Task DataImportLogCreated(ObsAdmLogModel log);
        Task DataImportSyncUpdated(Guid packageId);
    }
}
