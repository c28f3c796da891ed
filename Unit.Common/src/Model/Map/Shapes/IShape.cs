/*
 * Common contract of points, polylines and polygons: their kind and vertices.
 */
using System.Collections.Generic;

namespace Unit.Common.Model.Map.Shapes
{
    public interface IShape
    {
        MapShapeType ShapeType { get; }

        List<UnitPoint> GetPoints();
    }
}
