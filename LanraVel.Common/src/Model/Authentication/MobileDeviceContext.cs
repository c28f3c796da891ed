/*
 * Describes a mobile device and its user: ids, culture, operating system, app version and a
 * first-launch flag.
 */
using LanraVel.Common.Model.Attributes;
using LanraVel.Common.Model.Enums;
using System;

namespace LanraVel.Common.Model.Authentication
{
    public class MobileDeviceContext
    {
        public static string Key = "device_context";

        /// <summary>
        /// Both ids start as Guid.Empty rather than random values, so an unset id can be
        /// recognised.
        /// </summary>
        public Guid DeviceId { get; set; } = Guid.Empty;
        public Guid UserId { get; set; } = Guid.Empty;
        public string CultureName { get; set; }
        public OsType OperatingSystem { get; set; }
        public string AppVersion { get; set; }
        public bool IsFirstLaunchForCurrentVersion { get; set; }

        public override string ToString()
        {
            // Leaves out the operating system and the first-launch flag.
            return $"DeviceId: {DeviceId} - UserId: {UserId} - AppVersion: {AppVersion} - CultureName: {CultureName}";
        }
    }
}
