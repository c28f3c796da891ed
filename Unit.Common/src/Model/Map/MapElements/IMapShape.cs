using System.Collections.Generic;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Common.Model.Map.MapElements
{
    /// <summary>
    /// An object drawn on the map: a pin at Latitude/Longitude when it has no polylines or
    /// polygons.
    /// </summary>
    public interface IMapShape : IBaseModel
    {
        double Latitude { get; set; }
        double Longitude { get; set; }
        List<UnitPolyline> Polylines { get; }
        List<UnitPolygon> Polygons { get; }
        WktStyle WktStyle { get; }
        int ZIndex { get; }
        bool IsEditing { get; set; }
        string Name { get; }
        string Number { get; }
    }
}
