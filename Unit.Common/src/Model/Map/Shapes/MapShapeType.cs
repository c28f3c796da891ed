using System;

namespace Unit.Common.Model.Map.Shapes
{
    /// <summary>
    /// Flags, since an object can hold polylines and polygons at once. Pin, Point and Marker
    /// name the same value.
    /// </summary>
    [Flags]
    public enum MapShapeType
    {
        None = 0,
        Pin = 1,
        Point = Pin,
        Marker = Pin,
        Polyline = 2,
        Polygon = 4,
        MultiPolygon = 8
    }
}
