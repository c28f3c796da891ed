namespace Unit.Client.Common.Map.Control
{
    /// <summary>
    /// What a tap or a placed position does on the map. The files name the same mode in several
    /// ways (editor, placement, measure and creation vocabularies); each name below is the value
    /// of the mode it means. MultiPoly stays its own value, as the editor tells it from Poly.
    /// </summary>
    public enum MapInteractionMode
    {
        Normal = 0,
        SelectPinOnly = 1,

        SelectingPosition = 2,
        None = SelectingPosition,
        Selection = SelectingPosition,
        PlacingPoint = SelectingPosition,
        Pin = SelectingPosition,

        Drawing = 3,

        DrawingPolyline = 4,
        Polyline = DrawingPolyline,
        LineCreation = DrawingPolyline,
        DescribingLine = DrawingPolyline,
        measuringDistance = DrawingPolyline,

        DrawingPolygon = 5,
        Polygon = DrawingPolygon,
        Poly = DrawingPolygon,
        AreaCreation = DrawingPolygon,
        DescribingArea = DrawingPolygon,
        measuringSurface = DrawingPolygon,

        MultiPoly = 6
    }
}
