/*
 * Singleton-manageable component whose listening is started through StartListening.
 */
using LanraVel.Common.Framework.Manager;

namespace LanraVel.Client.Common.Framework
{
    public interface IListener : ISingletonManageable
    {
        void StartListening();
    }
}
