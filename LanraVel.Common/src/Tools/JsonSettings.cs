/*
 * Holds shared serializer settings for Newtonsoft.Json and System.Text.Json; the fields are public
 * and writable, so a change affects every caller.
 */
using Newtonsoft.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Tools
{
    public class JsonSettings
    {
        /// <summary>
        /// Writes no type names and omits null values; dates are parsed as DateTimeOffset, and
        /// DateTime values are converted to local time.
        /// </summary>
        public static JsonSerializerSettings DefaultSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Local,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Skips nulls and read-only properties when writing and produces compact output.
        /// </summary>
        public static JsonSerializerOptions HistoryJsonOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            IgnoreReadOnlyProperties = true,
            WriteIndented = false
        };
    }
}
