namespace LanraVel.Common.Model.Enums.Map
{
    /// <summary>
    /// Represents the different actions to be performed on a <see cref="IBaseMap"/>
    /// <see cref="IWktMeasurableMap" />
    /// </summary>
    public enum WktMeasureAction
    {
        //State independant menu entries

        /// <summary>
        /// Id for "Reset" menu entry
        /// </summary>
        Reset,
        ResetMeasurement = Reset,
        ///<summary>
        ///  Id for "Quit" menu entry
        ///</summary>
        Quit,
        Cancel = Quit,

        /// <summary>
        /// Id for "Validate" element menu entry
        /// </summary>
        ValidateEl,
        Backup = ValidateEl,

        // Id for "Add" point menu entry
        Add,
        Ok = Add,

        // Id for "Undo" entry menu
        Undo,
        Back = Undo,
        /// <summary>
        /// Menu entry ids of the measuring tool; Polyline and Polygon choose what is measured,
        /// FirstPoint starts it.
        /// </summary>
        FirstPoint,
        Start = FirstPoint,
        Polyline,
        SwitchMeasureMode = Polyline,
        Polygon,
        SwitchSurfaceMode = Polygon

    }
}
