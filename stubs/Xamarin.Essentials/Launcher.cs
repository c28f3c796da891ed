// Stand-in for Xamarin.Essentials.Launcher: the stand-in device has no other apps, so opening a URI is logged.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: open {uri}");
            return Task.CompletedTask;
        }
    }
}
