using LanraVel.Common.Model.User;

namespace LanraVel.Client.Common.Services.Interfaces
{
    /// <summary>
    /// Information about the device and the installed app.
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// Returns an identifier used to tell devices apart.
        /// </summary>
        string GetDeviceUniqueIdentifier();

        bool IsSimulator { get; }

        /// <summary>
        /// Gets the current Installed application version
        /// </summary>
        string GetApplicationVersion();

        DeviceInfo GetDeviceInfo();
    }
}
