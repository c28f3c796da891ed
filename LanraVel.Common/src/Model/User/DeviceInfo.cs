using LanraVel.Common.Model.Enums;
using System;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Model.User
{
    /// <summary>
    /// Device description sent to the server with a registration.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceUid { get; set; }

        public OsType OperatingSystem { get; set; }

        /// <summary>
        /// Free-text display description from the device.
        /// </summary>
        public string Display { get; set; }

        public string Hardware { get; set; }

        /// <summary>
        /// 2 letters language code.
        /// From Device in Android, "fr-ch".Substring(0, 2) </summary>
        [Obsolete("Since v2.12, use instead DeviceModel.TwoLettersLanguageCd")]
        public string LanguageCode { get; set; }

        /// <summary>
        /// Ignored by both System.Text.Json and Newtonsoft, so it is never serialized.
        /// TimeZoneDisplayName carries the zone as text.
        /// </summary>
        [JsonIgnore, Newtonsoft.Json.JsonIgnore, Obsolete("Since v2.9.6, to delete")]
        public TimeZoneInfo TimeZone { get; set; }

        /// <summary>
        /// STJ doesn't know TimeZone since .NET Standard 2.0
        /// </summary>
        public string TimeZoneDisplayName { get; set; }

        /// <summary>
        /// Build of the user app running on the device.
        /// </summary>
        public string UserAppBuild { get; set; }

        /// <summary>Other informations (json formatted)</summary>
        /// <remarks>Control of user app, memory usages...</remarks>
        public string OtherInfos { get; set; }

		/// <summary>
		/// Screen size, just info for debug/statistics
		/// </summary>
		public double Height { get; set; }
		/// <summary>
		/// Screen size, just info for debug/statistics
		/// </summary>
		public double Width { get; set; }
		/// <summary>
		/// Screen size, just info for debug/statistics
		/// </summary>
		public double Density { get; set; }
	}
}
