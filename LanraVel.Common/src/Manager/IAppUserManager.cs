/*
 * Exposes the current user and the current device models.
 */
using LanraVel.Common.Model.User;

namespace LanraVel.Common.Manager
{
    public interface IAppUserManager
    {
        UserModel MyUser { get; }
        DeviceModel MyDevice { get; }
    }
}
