// Stand-in for Xamarin.Essentials.DeviceInfo and DeviceDisplay: this machine's name and system, and the
// stand-in device's screen (a phone screen of 1080 x 1920 pixels at density 2.625, as it has no display).
using System;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;

        public static string Model => RuntimeInformation.OSDescription;

        public static string Manufacturer => "Selvedex stand-in";

        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 2.625);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }
}
