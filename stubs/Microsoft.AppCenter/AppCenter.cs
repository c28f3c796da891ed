// Stand-in for Microsoft.AppCenter.AppCenter and LogLevel: starting the services and the user id are
// logged to the console; the install id is made once and kept in the device's preferences.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Error
    }

    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"AppCenter: started {string.Join(", ", services.Select(s => s.Name))} (nothing is sent)");
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.Start();
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            var installId = Preferences.Get("AppCenter.InstallId", null);
            if (installId == null)
            {
                installId = Guid.NewGuid().ToString();
                Preferences.Set("AppCenter.InstallId", installId);
            }
            return Task.FromResult<Guid?>(Guid.Parse(installId));
        }

        public static void SetUserId(string userId) => Console.WriteLine($"AppCenter: user id {userId}");
    }
}
