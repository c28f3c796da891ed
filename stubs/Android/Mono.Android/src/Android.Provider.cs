// Stands in for Mono.Android's Android.Provider.Settings.Secure: ANDROID_ID is made once for the
// stand-in device and kept in its folder, as a device keeps it until it is reset.
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }

                var path = Path.Combine(Android.OS.Environment.DeviceDirectory, AndroidId);
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
                }

                return File.ReadAllText(path).Trim();
            }
        }
    }
}
