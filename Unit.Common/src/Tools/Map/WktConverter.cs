/*
 * Converts between WKT text and the app's shape types using the Geo library's WktReader and
 * WktWriter. The readers parse the text and copy longitude and latitude into UnitPoint,
 * UnitPolyline and UnitPolygon. GetShapes(string) runs all three readers on the same text and
 * joins what each finds. The writers go the other way: they group shapes by ShapeType and choose
 * the narrowest WKT geometry that holds them. Reader failures are rethrown as a plain Exception
 * that carries the input text, with the original as inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geo;
using Geo.Abstractions.Interfaces;
using Geo.Geometries;
using Geo.IO.Wkt;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Common.Tools.Map
{
    public static class WktConverter
    {
        public static UnitPoint GetPoint(string wkt)
        {
            try
            {
                // Returns null both for empty input and for WKT that parses to anything other than
                // a single Point, such as a MULTIPOINT or a LINESTRING.
                if (string.IsNullOrEmpty(wkt))
                {
                    return null;
                }
                var wktReader = new WktReader();
                UnitPoint point = null;
                if (wktReader.Read(wkt) is Point geoPoint)
                {
                    geoPoint = (Point) wktReader.Read(wkt);
                    point = new UnitPoint(geoPoint.Coordinate.Longitude, geoPoint.Coordinate.Latitude);
                }
                return point;
            }
            catch (Exception ex)
            {
                // The parser error is wrapped together with the WKT that failed, so callers can
                // see which input caused it.
                throw new Exception("Error when extracting point from WKT: " + wkt, ex);
            }
        }

        /// <summary>
        /// Unlike the list readers, this method has no try block, so its ArgumentException for
        /// several lines reaches the caller unwrapped.
        /// </summary>
        public static UnitPolyline GetPolyline(string wkt)
        {
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }
            var polylines = GetPolylines(wkt);
            // A MULTILINESTRING with two lines, or a GEOMETRYCOLLECTION with two line strings,
            // ends up here and is refused rather than reduced to one.
            if (polylines.Count > 1)
            {
                throw new ArgumentException("An error occurate during GetPolyline, there is more than one polyline in the WKT : " + wkt);
            }

            if (polylines.Count == 0)
            {
                return null;
            }
            return polylines[0];
        }

        public static UnitPolygon GetPolygon(string wkt)
        {
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }
            var polygons = GetPolygons(wkt);
            // Two polygons from a MULTIPOLYGON or from a collection are refused rather than
            // reduced to one.
            if (polygons.Count > 1)
            {
                throw new ArgumentException("An error occurate during GetPolygon, there is more than one polygon in the WKT : " + wkt);
            }

            if (polygons.Count == 0)
            {
                return null;
            }
            return polygons[0];
        }

		public static List<UnitPolygon> GetPolygons(string wkt)
		{
			try
			{
				// Returns null for empty input, and an empty list for WKT of any type other than
				// Polygon, MultiPolygon or GeometryCollection.
				if (string.IsNullOrEmpty(wkt))
				{
					return null;
				}
				var wktReader = new WktReader();
				List<UnitPolygon> result = new List<UnitPolygon>();

				if (wktReader.Read(wkt) is Polygon polygon)
				{
					polygon = (Polygon)wktReader.Read(wkt);
				List<UnitPoint> points = new List<UnitPoint>();

					if (polygon.Shell.Coordinates != null && polygon.Shell.Coordinates.Count > 0)
					{
						// WKT closes each ring by repeating its first coordinate, so the final one
						// is left out: POLYGON((0 0, 1 0, 1 1, 0 0)) gives three points. Only the
						// outer shell is read, and interior rings are not copied.
						for (int i = 0; i < polygon.Shell.Coordinates.Count - 1; i++)
						{
							points.Add(new UnitPoint(polygon.Shell.Coordinates[i].Longitude, polygon.Shell.Coordinates[i].Latitude));
						}
					}
					result.Add(new UnitPolygon(points));
				}
			else if (wktReader.Read(wkt) is MultiPolygon multiPolygon)
			{
				multiPolygon = (MultiPolygon)wktReader.Read(wkt);

				// Each polygon of a multipolygon is trimmed of its closing coordinate in the same
				// way.
				foreach (var geom in multiPolygon.Geometries)
				{
					if (geom is Polygon multiPolygonItem)
					{
					var polygonItem = (Polygon)geom;
					List<UnitPoint> points = new List<UnitPoint>();
					foreach (var point in polygonItem.Shell.Coordinates.Take(polygonItem.Shell.Coordinates.Count - 1))
					{
						points.Add(new UnitPoint(point.Longitude, point.Latitude));
					}
					result.Add(new UnitPolygon(points));
					}
				}
			}
			else if (wktReader.Read(wkt) is GeometryCollection geometryCollection)
			{
				geometryCollection = (GeometryCollection)wktReader.Read(wkt);

				// Members of the collection that are not polygons are skipped here; GetPolylines
				// picks up the line strings from the same text.
				foreach (var geom in geometryCollection.Geometries)
				{
					if (geom is Polygon geometryCollectionItem)
						{
					var polygonItem = (Polygon)geom;
					List<UnitPoint> points = new List<UnitPoint>();
					foreach (var point in polygonItem.Shell.Coordinates.Take(polygonItem.Shell.Coordinates.Count - 1))
					{
						points.Add(new UnitPoint(point.Longitude, point.Latitude));
					}
					result.Add(new UnitPolygon(points));
					}
				}
			}
				
				return result;
			}
			catch (Exception ex)
			{
				throw new Exception("Error when extracting polygons from WKT: " + wkt, ex);
			}
		}
		
		public static List<UnitPolyline> GetPolylines(string wkt)
		{
			try
			{
				// Returns null for empty input, and an empty list for any type other than
				// LineString, MultiLineString or GeometryCollection.
				if (string.IsNullOrEmpty(wkt))
				{
					return null;
				}
				var wktReader = new WktReader();
				List<UnitPolyline> result = new List<UnitPolyline>();
				if (wktReader.Read(wkt) is LineString lineString)
				{
					lineString = (LineString)wktReader.Read(wkt);
					List<UnitPoint> points = new List<UnitPoint>();
					// Every coordinate is copied, because a line string has no closing point to
					// drop.
					foreach (var point in lineString.Coordinates)
					{
						points.Add(new UnitPoint(point.Longitude, point.Latitude));
					}

					result.Add(new UnitPolyline(points));
				}
			else if (wktReader.Read(wkt) is MultiLineString multiLineString)
			{
				multiLineString = (MultiLineString)wktReader.Read(wkt);

				foreach (var geom in multiLineString.Geometries)
				{
					if (geom is LineString multiLineStringItem)
						{
					var lineStringItem = (LineString)geom;
					List<UnitPoint> points = new List<UnitPoint>();

					foreach (var point in lineStringItem.Coordinates)
					{
						points.Add(new UnitPoint(point.Longitude, point.Latitude));
					}
					result.Add(new UnitPolyline(points));
					}
				}
			}
			else if (wktReader.Read(wkt) is GeometryCollection geometryCollection)
			{
				geometryCollection = (GeometryCollection)wktReader.Read(wkt);

				// Only line strings are kept; points and polygons in the collection are not taken
				// here.
				foreach (var geom in geometryCollection.Geometries)
				{
					if (geom is LineString geometryCollectionItem)
					{
					var lineStringItem = (LineString)geom;
					List<UnitPoint> points = new List<UnitPoint>();

					foreach (var point in lineStringItem.Coordinates)
					{
						points.Add(new UnitPoint(point.Longitude, point.Latitude));
					}
					result.Add(new UnitPolyline(points));
					}
				}
			}

			return result;
			}
			catch (Exception ex)
			{
				throw new Exception("Error when extracting polylines from the WKT: " + wkt, ex);
			}
		}

        public static List<IShape> GetShapes(string wkt)
        {
	        List<IShape> result = new List<IShape>();
	        // Each reader parses the text on its own. A GEOMETRYCOLLECTION therefore contributes
	        // its line strings and polygons but no point, because GetPoint accepts only a bare
	        // Point. For empty input all three return null, and the result is an empty list.
	        var point = GetPoint(wkt);
	        if (point != null)
	        {
		        result.Add(point);
	        }
	        var polylines = GetPolylines(wkt);
	        if (polylines != null)
	        {
		        result.AddRange(polylines);
	        }

	        var polygons = GetPolygons(wkt);
	        if(polygons != null)
			{
				result.AddRange(polygons);
			}
	        return result;
        }

		public static string GetWkt(List<IShape> mapElements)
		{
			// Shapes are split by exact ShapeType equality, so a shape whose type is not exactly
			// Polygon, Polyline or Pin is not written.
			var polygons = mapElements.Where(el => el.ShapeType == MapShapeType.Polygon).Cast<UnitPolygon>().ToList();
            var polylines = mapElements.Where(el => el.ShapeType == MapShapeType.Polyline).Cast<UnitPolyline>().ToList();
            var points = mapElements.Where(el => el.ShapeType == MapShapeType.Pin).Cast<UnitPoint>().ToList();
			return GetWkt(polygons, polylines, points);
		}
        
        public static string GetWkt(List<UnitPolygon> polygons, List<UnitPolyline> polylines, List<UnitPoint> points)
        {
            var wktWriter = new WktWriter();
            // Geometries are gathered in the order points, lines, polygons, and the Geo
            // constructors receive latitude first.
            List<IGeometry> geomteries = new List<IGeometry>();
            foreach (var point in points)
            {
                geomteries.Add(new Point(point.Latitude, point.Longitude));
            }

            foreach (var polyline in polylines)
            {
                List<Coordinate> geopath = new List<Coordinate>();
                foreach (var point in polyline.Geopath)
                {
                    geopath.Add(new Coordinate(point.Latitude, point.Longitude));
                }
                geomteries.Add(new LineString(geopath));
            }
            foreach (var polygon in polygons)
            {
                List<Coordinate> geopath = new List<Coordinate>();
                foreach (var point in polygon.Geopath)
                {
                    geopath.Add(new Coordinate(point.Latitude, point.Longitude));
                }
                // The ring is closed by repeating its first coordinate, the inverse of the trim in
                // GetPolygons.
                geopath.Add(geopath[0]);
                geomteries.Add(new Polygon(geopath));
            }

            // With nothing to write, the result is null rather than an empty geometry.
            if (geomteries.Count == 0)
            {
                return null;
            }
            // Several shapes all of one kind become the matching multi-geometry, so two polygons
            // and nothing else give a MULTIPOLYGON. The casts hold because every gathered geometry
            // is then of that kind.
            if (geomteries.Count > 1 && polylines.Count == 0 && points.Count == 0)
            {
                List<Polygon> plygns = new List<Polygon>();
                foreach (var g in geomteries)
                {
                    plygns.Add((Polygon) g);
                }
                return wktWriter.Write(new MultiPolygon(plygns));
            }
            if (geomteries.Count > 1 && polygons.Count == 0 && points.Count == 0)
            {
                List<LineString> lns = new List<LineString>();
                foreach (var g in geomteries)
                {
                    lns.Add((LineString)g);
                }
                return wktWriter.Write(new MultiLineString(lns));
            }
            if (geomteries.Count > 1 && polygons.Count == 0 && polylines.Count == 0)
            {
                List<Point> pnts = new List<Point>();
                foreach (var g in geomteries)
                {
                    pnts.Add((Point)g);
                }

                return wktWriter.Write(new MultiPoint(pnts));
            }
            // Mixed kinds, such as one polygon and one point, fall back to a GEOMETRYCOLLECTION.
            if (geomteries.Count > 1)
            {
                return wktWriter.Write(new GeometryCollection(geomteries));
            }
            // Exactly one shape is written as its own geometry, so a lone polyline becomes a
            // LINESTRING.
            return wktWriter.Write(geomteries[0]);
        }
    }
}
