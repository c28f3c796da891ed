/*
 * Single client callback that sends an offline map generator log model to the client.
 */
using LanraVel.Common.Model.Messaging;
using System.Threading.Tasks;

namespace LanraVel.Common.Messaging
{
    public interface IObsAdmOfflineMapGeneratorHubClient
    {
        Task OfflineMapGeneratorSendLog(ObsAdmOfflineMapGeneratorLogModel obsAdmOfflineMapGeneratorLog);
    }
}
