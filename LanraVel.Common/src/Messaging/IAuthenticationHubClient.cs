/*
 * Client-side callback signalling that a registration changed.
 */
using System.Threading.Tasks;

namespace LanraVel.Common.Messaging
{
    public interface IAuthenticationHubClient
    {
        Task RegistrationChanged();
    }
}
