/*
 * Request for a mobile token that identifies the user and device and carries the culture, app
 * version and a first-launch flag.
 */
using LanraVel.Common.Model.Enums;
using System;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Model.Common
{
    public class MobileTokenRequest
    {
        public Guid UserId { get; set; }
        public string UniqueDeviceIdentifier { get; set; }
        public string CultureName { get; set; }
        [Obsolete("Since v2.12, use instead CultureName")]
        public string Language { get; set; }
        public string AppVersion { get; set; }
        public bool IsFirstLaunchForCurrentVersion { get; set; }

        /// <summary>
        /// System.Text.Json matches these parameters by name to the JSON properties.
        /// IsFirstLaunchForCurrentVersion and Language are then set through their setters.
        /// </summary>
        [JsonConstructor]
        public MobileTokenRequest(Guid userId, string uniqueDeviceIdentifier, string cultureName, string appVersion)
        {
            UserId = userId;
            UniqueDeviceIdentifier = uniqueDeviceIdentifier;
            CultureName = cultureName;
            AppVersion = appVersion;
        }

        public MobileTokenRequest(Guid id, string deviceUid, string culture, string appVersion, bool firstApp) 
            : this(id, deviceUid, culture, appVersion)
        {
            IsFirstLaunchForCurrentVersion = firstApp;
        }
    }
}
