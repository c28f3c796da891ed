// Stands in for Xamarin.Forms.Maps (not served on NuGet): Position, a latitude/longitude pair
// compared by value.
namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            // Kept as given here, while Xamarin.Forms.Maps clamps latitude to ±90 and longitude to
            // ±180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj)
        {
            return obj is Position other && Latitude == other.Latitude && Longitude == other.Longitude;
        }

        public override int GetHashCode()
        {
            return (Latitude, Longitude).GetHashCode();
        }

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }
}
