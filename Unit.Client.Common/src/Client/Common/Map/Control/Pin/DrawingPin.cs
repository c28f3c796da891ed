using Unit.Common.Model.Map.Shapes;
using Xamarin.Forms.Maps;

namespace Unit.Client.Common.Map.Control.Pin
{
    /// <summary>
    /// A vertex handle of the shape being drawn or edited. Pins are told apart by reference, so
    /// two pins at the same position stay two pins.
    /// </summary>
    public class DrawingPin
    {
        public DrawingPin(Position position)
        {
            Position = position;
        }

        public Position Position { get; set; }

        public UnitPoint ToUnitPoint() => Position.ToMapCoordinates();
    }
}
