// Stand-in for Xamarin.Essentials.FileSystem: the app's data folder is the stand-in device's folder,
// named by the SELVEDEX_DEVICE_DIR environment variable (default ~/.selvedex/device).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("SELVEDEX_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".selvedex", "device");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
