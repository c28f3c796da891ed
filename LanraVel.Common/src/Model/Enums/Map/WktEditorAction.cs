namespace LanraVel.Common.Model.Enums.Map
{
    /// <summary>
    /// Menu entry ids of the map geometry editor; the first group is shown regardless of the
    /// current editor state.
    /// </summary>
    public enum WktEditorAction
    {
        //State independant menu entries

        // Id for "Pin" menu entry
        Pin,
        EditorModeNone = Pin,

        // Id for "Polyline" menu entry
        Polyline,
        EditorModeMultiPoly = Polyline,

        // Id for "Polygon" menu entry
        Polygon,
        EditorModePoly = Polygon,

        // Id for "Validate" menu entry
        Validate,


        // Id for "Delete" menu entry
        Delete,
        DeleteShape = Delete,

        // Id for "Delete" element menu entry
        DeleteEl,
        DeletePosition = DeleteEl,

        // Id for "Validate" element menu entry
        ValidateEl,
        ValidatePosition = ValidateEl,

        // Id for "Edit" element menu entry
        EditEl,
        ModifyPosition = EditEl,


        // Id for "Add" point menu entry
        Add,
        Place = Add,

        // Id for "Undo" entry menu
        Undo,
        UndoLastPlaced = Undo,

        // Id for "Back" entry menu
        Back,
        Quit = Back,

        // Id for "FirstPoint" entry menu
        FirstPoint,
        CreateShape = FirstPoint,


        // Id for "SelectPoint" entry menu
        SelectPoint,
        PositionSelected = SelectPoint,

        // Id for "SelectSegment" entry menu
        SelectSegment,
        SegmentSelected = SelectSegment,

        // Id for "SplitSegment" entry menu
        SplitSegment,

        /// <summary>
        /// Id for "ExtendPolyline" entry menu
        /// </summary>
        ExtendPolyline,
        PolygonExtension = ExtendPolyline
    }
}
