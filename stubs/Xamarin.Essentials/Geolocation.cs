// Stand-in for Xamarin.Essentials.Geolocation: the device's position is the SELVEDEX_LOCATION
// environment variable ("latitude,longitude" in degrees, read on each request); without it there is no fix.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy and timeout are ignored here, unlike Xamarin.Essentials, which
        /// asks the platform for that accuracy and stops waiting once the timeout passes.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            var parts = Environment.GetEnvironmentVariable("SELVEDEX_LOCATION")?.Split(',');
            if (parts == null || parts.Length != 2)
                return Task.FromResult<Location>(null);

            return Task.FromResult(new Location(
                double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture)));
        }
    }
}
