using System;
using System.Collections.Generic;
using LanraVel.Common.Model.Common;
using Unit.Common.Model.Map;

namespace LanraVel.Common
{
    /// <summary>
    /// Fixed values shared by the app. The server addresses are placeholders; when the
    /// SELVEDEX_SERVER_URL environment variable is set, every environment and the elevation
    /// look-up use that server instead.
    /// </summary>
    public static class Constants
    {
        public const string AppName = "Selvedex";

        /// <summary>
        /// Version of the locally stored data; the database and the stored objects are migrated up
        /// to it (the last steps are for 290 and 2191).
        /// </summary>
        public const int DataVersion = 2191;

        private const string ServerUrlVariable = "SELVEDEX_SERVER_URL";

        /// <summary>
        /// The server named by SELVEDEX_SERVER_URL (no trailing slash), or the placeholder.
        /// </summary>
        private static string ServerUrl(string placeholder)
        {
            var url = System.Environment.GetEnvironmentVariable(ServerUrlVariable);
            return string.IsNullOrWhiteSpace(url) ? placeholder : url.Trim().TrimEnd('/');
        }

        public static Dictionary<string, EnvironmentModel> Environments => new Dictionary<string, EnvironmentModel>
        {
            { "Prod", new EnvironmentModel("Prod", ServerUrl("https://prod.selvedex.invalid")) },
            { "Training", new EnvironmentModel("Training", ServerUrl("https://training.selvedex.invalid")) },
            { "Testing", new EnvironmentModel("Testing", ServerUrl("https://testing.selvedex.invalid")) },
            { "Staging", new EnvironmentModel("Staging", ServerUrl("https://staging.selvedex.invalid")) },
        };

        /// <summary>
        /// The environment used until another one is selected.
        /// </summary>
        public static EnvironmentModel Environment => Environments["Prod"];

        public static class ListItem
        {
            /// <summary>
            /// The list entry that stands for a text typed by the user.
            /// </summary>
            public static readonly Guid FreeTextId = new Guid("00000000-0000-0000-0000-000000000001");

            /// <summary>
            /// The "none" entry of a picker; choosing it stores no value.
            /// </summary>
            public static readonly Guid NoValueId = new Guid("00000000-0000-0000-0000-000000000002");
        }

        /// <summary>
        /// Reserved values stored when the user marks a value as unknown.
        /// </summary>
        public static class UnknownValues
        {
            public static readonly DateTimeOffset UnknownDateTimeOffset = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero);

            public const decimal UnknownDecimal = -999999999m;
        }

        public static class Mandants
        {
            public static readonly Guid Demo = new Guid("00000000-0000-0000-0000-00000000de00");
        }

        public static class Google
        {
            /// <summary>
            /// Elevation look-up; {LATITUDE_WGS_84} and {LONGITUDE_WGS_84} are replaced by the
            /// position.
            /// </summary>
            public static string ElevationApiUrl => ServerUrl("https://elevation.selvedex.invalid")
                                                    + "/maps/api/elevation/json?locations={LATITUDE_WGS_84},{LONGITUDE_WGS_84}";
        }

        public static class Map
        {
            /// <summary>
            /// WGS84 extent of Switzerland, shown when no other extent is known.
            /// </summary>
            public static MapExtent Switzerland => new MapExtent(5.95, 45.81, 10.5, 47.81);

            public static readonly TimeSpan GeolocationRequestTimeout = TimeSpan.FromSeconds(10);
        }
    }
}
