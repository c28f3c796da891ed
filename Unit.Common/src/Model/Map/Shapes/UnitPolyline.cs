/*
 * A line shape whose vertices are kept in Geopath. GetPoints returns that same list, so edits made
 * through it change the line.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Common.Model.Map.Shapes
{
    public class UnitPolyline : IShape, IGeopathMapElement
    {
        public UnitPolyline()
        {
        }

        public UnitPolyline(List<UnitPoint> geopath)
        {
            // A null list becomes an empty one, so Geopath is not null after construction.
            Geopath = geopath ?? new List<UnitPoint>();
        }

        public List<UnitPoint> Geopath { get; set; } = new List<UnitPoint>();

        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public MapShapeType ShapeType => MapShapeType.Polyline;

        public List<UnitPoint> GetPoints() => Geopath;

        /// <summary>
        /// A line needs two points.
        /// </summary>
        public bool IsValid() => Geopath.Count >= 2;
    }
}
