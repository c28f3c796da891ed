/*
 * Wraps one shape as an IMapShape for the map. The constructor fills the style with defaults, then
 * copies a point's coordinates into Longitude and Latitude, or puts a polyline or polygon into its
 * one-item list. ZIndex is fixed, and Name and Number are never set, so they stay null.
 */
using System;
using System.Collections.Generic;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Common.Model.Map.MapElements
{
    /// <summary>
    /// Wraps a single shape being drawn or edited so the map can show it like any object.
    /// </summary>
    public class MapWktObject : IMapShape
    {
        /// <summary>
        /// Drawn above the objects (which use 999 and 1000).
        /// </summary>
        private const int EditionZIndex = 2000;

        public MapWktObject(IShape shape, bool isEditing = true)
        {
            IsEditing = isEditing;
            // The new style starts empty, so both colours and the thickness come from
            // StyleConstants.Map.
            WktStyle.ApplyDefaultValues();
            // Any other IShape leaves the object at 0/0 with no lines or polygons.
            switch (shape)
            {
                case UnitPoint point:
                    Longitude = point.Longitude;
                    Latitude = point.Latitude;
                    break;
                case UnitPolyline polyline:
                    Polylines.Add(polyline);
                    break;
                case UnitPolygon polygon:
                    Polygons.Add(polygon);
                    break;
            }
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public List<UnitPolyline> Polylines { get; } = new List<UnitPolyline>();
        public List<UnitPolygon> Polygons { get; } = new List<UnitPolygon>();
        public WktStyle WktStyle { get; } = new WktStyle();
        public int ZIndex => EditionZIndex;
        public bool IsEditing { get; set; }
        public string Name { get; }
        public string Number { get; }
    }
}
