/*
 * Wraps System.Text.Json so that callers get a default instead of an exception. Deserialization
 * turns null, empty or malformed text into default(T), and serialization failures into null. Clone
 * copies an object by serializing it and reading it back.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanraVel.Common.Framework.Converters
{
    /// <summary>
    /// _options is used when serializing and deserializing, so names match case-insensitively
    /// and trailing commas are allowed.
    /// </summary>
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            AllowTrailingCommas = true,
            PropertyNameCaseInsensitive = true,
        };

        public static T DeserializeObjectOrDefault<T>(string value)
        {
            return DeserializeObjectOrDefault<T>(value, out _);
        }

        /// <summary>
        /// Null or empty input returns default(T) without calling the serializer. Any parse error
        /// comes back through exception, which stays null on success.
        /// </summary>
        public static T DeserializeObjectOrDefault<T>(string value, out Exception exception)
        {
            exception = null;
            if (string.IsNullOrEmpty(value))
            {
                return default;
            }
            try
            {
                return JsonSerializer.Deserialize<T>(value, _options);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                exception = ex;
                return default;
            }
        }

        public static T Clone<T>(T objectToClone)
        {
            // Writes with fresh options, which drop reference cycles and keep names unchanged,
            // then reads back with _options. Case-insensitive matching lets the unchanged
            // PascalCase names bind despite the camelCase policy. Only members that serialize
            // survive the copy.
            return DeserializeObjectOrDefault<T>(JsonSerializer.Serialize(objectToClone, new JsonSerializerOptions() { ReferenceHandler = ReferenceHandler.IgnoreCycles }));
        }

        public static string SerializeObjectSafe<T>(T objectToSerialize)
        {
            try
            {
                // Any exception from the serializer yields null instead of propagating.
                return JsonSerializer.Serialize(objectToSerialize, _options);
            }
            catch
            {
                return null;
            }
        }
    }
}
