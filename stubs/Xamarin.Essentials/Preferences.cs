// Stand-in for Xamarin.Essentials.Preferences and SecureStorage: string values kept in a JSON file
// in the device folder (preferences.json, securestorage.json).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => KeyValueFile.Get("preferences.json", key) ?? defaultValue;

        public static void Set(string key, string value) => KeyValueFile.Set("preferences.json", key, value);
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON text here, unlike Xamarin.Essentials SecureStorage, which
        /// encrypts them with the platform's key store.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(KeyValueFile.Get("securestorage.json", key));

        public static Task SetAsync(string key, string value)
        {
            KeyValueFile.Set("securestorage.json", key, value);
            return Task.CompletedTask;
        }
    }

    internal static class KeyValueFile
    {
        static readonly object _lock = new object();

        public static string Get(string fileName, string key)
        {
            lock (_lock)
                return Read(fileName).TryGetValue(key, out var value) ? value : null;
        }

        public static void Set(string fileName, string key, string value)
        {
            lock (_lock)
            {
                var values = Read(fileName);
                if (value == null) values.Remove(key);
                else values[key] = value;
                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, fileName), JsonSerializer.Serialize(values));
            }
        }

        static Dictionary<string, string> Read(string fileName)
        {
            var path = Path.Combine(FileSystem.AppDataDirectory, fileName);
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }
    }
}
