namespace LanraVel.Common.Model.Enums.Map
{
    /// <summary>
    /// Represents the state of the menu of the SpatialEditor
    /// The editor's states (Point..., Polygon..., MultiPolygon...) and the menu's (Add...,
    /// Edit..., FreeAdd..., Split...) name the same menu levels, so the menu shows the buttons
    /// of the editor's state.
    /// </summary>
    public enum WktEditorState
    {
        //MENU LEVEL 0
        MenuLvl0,
        Idle = MenuLvl0,

        //MENU LEVEL 1
        MenuLvl1Pin,
        AddPoint = MenuLvl1Pin,
        Point = MenuLvl1Pin,
        //MENU LEVEL 2
        MenuLvl2PinSelected,
        EditPoint = MenuLvl2PinSelected,
        PointSelected = MenuLvl2PinSelected,
        //MENU LEVEL 3
        MenuLvl3PinEdition,
        FreeAddPointChangeState = MenuLvl3PinEdition,
        PointMoving = MenuLvl3PinEdition,
        //MENU LEVEL 3
        MenuLvl3PinCreation,
        FreeAddPoint = MenuLvl3PinCreation,
        PointPlacing = MenuLvl3PinCreation,


        //MENU LEVEL 1
        MenuLvl1Polyline,
        AddPolyline = MenuLvl1Polyline,
        MultiPolygon = MenuLvl1Polyline,
        //MENU LEVEL 2
        MenuLvl2PolylineSelectPoint,
        EditPolyline = MenuLvl2PolylineSelectPoint,
        MultiPolygonPositionSelected = MenuLvl2PolylineSelectPoint,
        //MENU LEVEL 3
        MenuLvl3PolylineEditPoint,
        FreeAddPolyline = MenuLvl3PolylineEditPoint,
        MultiPolygonPositionMoving = MenuLvl3PolylineEditPoint,
        //MENU LEVEL 3
        MenuLvl3PolylinePlacePoints,
        FreeExtendPolyline = MenuLvl3PolylinePlacePoints,
        PolygonExtending = MenuLvl3PolylinePlacePoints,
        //MENU LEVEL 3
        MenuLvl3PolylineCreation,
        FreeAddPolylineStarted = MenuLvl3PolylineCreation,
        MultiPolygonPlacing = MenuLvl3PolylineCreation,

        //MENU LEVEL 2
        MenuLvl2PolylineSelectSegment,
        SplitSegment = MenuLvl2PolylineSelectSegment,
        MultiPolygonSegmentSelected = MenuLvl2PolylineSelectSegment,


        //MENU LEVEL 1
        MenuLvl1Polygon,
        AddPolygon = MenuLvl1Polygon,
        Polygon = MenuLvl1Polygon,

        //MENU LEVEL 2
        MenuLvl2PolygonSelectSegment,
        SplitSegmentPolygon = MenuLvl2PolygonSelectSegment,
        PolygonSegmentSelected = MenuLvl2PolygonSelectSegment,
        //MENU LEVEL 2
        MenuLvl2PolygonSelectPoint,
        EditPolygon = MenuLvl2PolygonSelectPoint,
        PolygonPositionSelected = MenuLvl2PolygonSelectPoint,
        //MENU LEVEL 3
        MenuLvl3PolygonEditPoint,
        FreeAddPolygon = MenuLvl3PolygonEditPoint,
        PolygonPositionMoving = MenuLvl3PolygonEditPoint,
        //MENU LEVEL 3
        MenuLvl3PolygonCreation,
        FreeAddPolygonStarted = MenuLvl3PolygonCreation,
        PolygonPlacing = MenuLvl3PolygonCreation
    }
}
