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

        // Id for "Polyline" menu entry
        Polyline,

        // Id for "Polygon" menu entry
        Polygon,

        // Id for "Validate" menu entry
        Validate,


        // Id for "Delete" menu entry
        Delete,

        // Id for "Delete" element menu entry
        DeleteEl,

        // Id for "Validate" element menu entry
        ValidateEl,

        // Id for "Edit" element menu entry
        EditEl,


        // Id for "Add" point menu entry
        Add,

        // Id for "Undo" entry menu
        Undo,

        // Id for "Back" entry menu
        Back,

        // Id for "FirstPoint" entry menu
        FirstPoint,


        // Id for "SelectPoint" entry menu
        SelectPoint,

        // Id for "SelectSegment" entry menu
        SelectSegment,

        // Id for "SplitSegment" entry menu
        SplitSegment,

        /// <summary>
        /// Id for "ExtendPolyline" entry menu
        /// </summary>
        ExtendPolyline
    }
}
