using System.Collections.Generic;
using Newtonsoft.Json;
using Unit.Common.Model.Map.MapElements;

namespace Unit.Common.Model.Map.Shapes
{
    /// <summary>
    /// The ring is kept open: the first vertex is not repeated at the end.
    /// </summary>
    public class UnitPolygon : IShape, IGeopathMapElement
    {
        public UnitPolygon()
        {
        }

        public UnitPolygon(List<UnitPoint> geopath)
        {
            Geopath = geopath ?? new List<UnitPoint>();
        }

        public List<UnitPoint> Geopath { get; set; } = new List<UnitPoint>();

        [JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        public MapShapeType ShapeType => MapShapeType.Polygon;

        public List<UnitPoint> GetPoints() => Geopath;

        /// <summary>
        /// An area needs three vertices.
        /// </summary>
        public bool IsValid() => Geopath.Count >= 3;
    }
}
