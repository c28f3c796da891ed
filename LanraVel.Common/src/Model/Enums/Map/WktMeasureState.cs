/*
 * Menu states of the measuring tool: level 0, then levels 1 and 2 for polylines and for polygons;
 * each alias shares its level's value.
 */
namespace LanraVel.Common.Model.Enums.Map
{
    /// <summary>
    /// Represents the state of the menu of the SpatialEditor
    /// </summary>
    public enum WktMeasureState
    {
        MenuLvl0,

        MenuLvl1Polyline,
        /// <summary>
        /// Initial equals MenuLvl1Polyline, value 1, not MenuLvl0.
        /// </summary>
        Initial = MenuLvl1Polyline,
        MeasurePolyline = MenuLvl1Polyline,
        MenuLvl2PolylineCreation,
        WktMeasure = MenuLvl2PolylineCreation,
        MeasurePolylineStarted = MenuLvl2PolylineCreation,

        MenuLvl1Polygon,
        WktPolygon = MenuLvl1Polygon,
        MeasurePolygon = MenuLvl1Polygon,
        MenuLvl2PolygonCreation,
        WktPolygoneDrawing = MenuLvl2PolygonCreation,
        MeasurePolygonStarted = MenuLvl2PolygonCreation
    }
}
