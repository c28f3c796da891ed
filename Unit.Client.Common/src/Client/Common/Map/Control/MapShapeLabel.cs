using System;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Client.Common.Map.Control
{
    /// <summary>
    /// The label of one map shape: it shares the shape's Id, so tapping it selects the shape.
    /// </summary>
    public class MapShapeLabel : IMapLabel
    {
        public MapShapeLabel(Guid id, string text, double latitude, double longitude)
        {
            Id = id;
            Text = text;
            Latitude = latitude;
            Longitude = longitude;
        }

        public Guid Id { get; }
        public string Text { get; }
        public double Latitude { get; }
        public double Longitude { get; }
    }
}
