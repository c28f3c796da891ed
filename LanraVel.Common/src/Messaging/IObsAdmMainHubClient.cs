/*
 * Single client callback that delivers a notification model.
 */
using LanraVel.Common.Model.Messaging;
using System.Threading.Tasks;

namespace LanraVel.Common.Messaging
{
    public interface IObsAdmMainHubClient
    {
        Task Notification(ObsAdmNotification obsAdmNotification);
    }
}
