/*
 * Turns a map element into the shapes, points and segments other map code works with. GetShapeType
 * classifies the element by which of its Polylines and Polygons lists are non-empty, and GetShapes
 * uses that result to choose what to return. GetPoints flattens those shapes into their points,
 * and ConvertShapeToSegments breaks the element's paths into straight segments. All methods are
 * static and keep no state.
 */
using System.Collections.Generic;
using System.Linq;
using Unit.Common.Model.Map.MapElements;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Common.Tools.Map
{
    public static class MapShapeHelper
    {
        /// <summary>
        /// Pins come from the element's own coordinates. When ShapeType holds both Polyline and
        /// Polygon, both the polylines and the polygons are returned.
        /// </summary>
        public static List<IShape> GetShapes(IMapShape mapObject)
        {
            List<IShape> result = new List<IShape>();
            // When both lists are non-empty the type is Polyline | Polygon, which matches no
            // single case and falls to default, returning polylines before polygons.
            switch (GetShapeType(mapObject))
            {
                case MapShapeType.None:
                    break;
                case MapShapeType.Pin:
                    result.Add(new UnitPoint(mapObject.Longitude, mapObject.Latitude));
                    break;
                case MapShapeType.Polyline:
                    result.AddRange(mapObject.Polylines);
                    break;
                case MapShapeType.Polygon:
                    result.AddRange(mapObject.Polygons);
                    break;
                default:
                    result.AddRange(mapObject.Polylines);
                    result.AddRange(mapObject.Polygons);
                    break;
            }
            return result;
        }

        public static List<UnitPoint> GetPoints(IMapShape mapShape)
        {
            // Wraps the single element so both overloads share one flattening path.
            return GetPoints(new List<IMapShape> {mapShape});
        }
        public static List<UnitPoint> GetPoints(List<IMapShape> mapShapes)
        {
            // Each element expands to its shapes, then each shape to its own points, keeping input
            // order and, within an element, the order GetShapes returns.
            return mapShapes.SelectMany(GetShapes).SelectMany(s => s.GetPoints()).ToList();
        }

        public static MapShapeType GetShapeType(IMapShape mapObject)
        {
            // An element with no polylines and no polygons counts as a pin at its own coordinates,
            // so for any element the result is never None.
            if (mapObject.Polygons.Count == 0 && mapObject.Polylines.Count == 0)
            {
                return MapShapeType.Pin;
            }
            // Each non-empty list ORs in its flag, so one polyline and two polygons yield Polyline
            // | Polygon.
            MapShapeType result = MapShapeType.None;
            if (mapObject.Polylines.Count > 0)
            {
                result |= MapShapeType.Polyline;
            }

            if (mapObject.Polygons.Count > 0)
            {
                result |= MapShapeType.Polygon;
            }
            return result;
        }

        public static List<UnitSegment> ConvertShapeToSegments(IMapShape shape)
        {
            List<UnitSegment> result = new List<UnitSegment>();
            foreach (var polyline in shape.Polylines)
            {
                for (int i = 0; i < polyline.Geopath.Count; i++)
                {
                    // The last point of an open path has no successor, so a polyline of n points
                    // yields n-1 segments, and one of a single point yields none.
                    if (i + 1 >= polyline.Geopath.Count)
                    {
                        break;
                    }
                    UnitPoint start = new UnitPoint(polyline.Geopath[i].Longitude, polyline.Geopath[i].Latitude);
                    UnitPoint end = new UnitPoint(polyline.Geopath[i + 1].Longitude, polyline.Geopath[i + 1].Latitude);
                    result.Add(new UnitSegment(start, end));
                }
            }

            foreach (var polygon in shape.Polygons)
            {
                for (int i = 0; i < polygon.Geopath.Count; i++)
                {
                    UnitPoint start = new UnitPoint(polygon.Geopath[i].Longitude, polygon.Geopath[i].Latitude);
                    UnitPoint end;
                    // Polygons are closed, so the last point joins back to the first: a triangle
                    // A, B, C yields AB, BC and CA, and a single-point polygon yields one
                    // zero-length segment A to A.
                    if (i + 1 >= polygon.Geopath.Count)
                    {
                        end = new UnitPoint(polygon.Geopath[0].Longitude, polygon.Geopath[0].Latitude);
                    }
                    else
                    {
                        end = new UnitPoint(polygon.Geopath[i + 1].Longitude, polygon.Geopath[i + 1].Latitude);
                    }
                    result.Add(new UnitSegment(start, end));
                }
            }

            return result;
        }
    }
}
