namespace LanraVel.Common.Model.Enums.Map
{
    /// <summary>
    /// Represents the state of the menu of the SpatialEditor
    /// </summary>
    public enum WktEditorState
    {
        //MENU LEVEL 0
        MenuLvl0,

        //MENU LEVEL 1
        MenuLvl1Pin,
        //MENU LEVEL 2
        MenuLvl2PinSelected,
        //MENU LEVEL 3
        MenuLvl3PinEdition,
        //MENU LEVEL 3
        MenuLvl3PinCreation,


        //MENU LEVEL 1
        MenuLvl1Polyline,
        //MENU LEVEL 2
        MenuLvl2PolylineSelectPoint,
        //MENU LEVEL 3
        MenuLvl3PolylineEditPoint,
        //MENU LEVEL 3
        MenuLvl3PolylinePlacePoints,
        //MENU LEVEL 3
        MenuLvl3PolylineCreation,

        //MENU LEVEL 2
        MenuLvl2PolylineSelectSegment,


        //MENU LEVEL 1
        MenuLvl1Polygon,

        //MENU LEVEL 2
        MenuLvl2PolygonSelectSegment,
        //MENU LEVEL 2
        MenuLvl2PolygonSelectPoint,
        //MENU LEVEL 3
        MenuLvl3PolygonEditPoint,
        //MENU LEVEL 3
        MenuLvl3PolygonCreation
    }
}
