// Stands in for Xamarin.Forms.Maps (not served on NuGet): Distance, a length in metres.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }
}
