using System;

namespace Unit.Common.Model.Map.MapObjects
{
    /// <summary>
    /// Which texts label the objects on the map.
    /// </summary>
    [Flags]
    public enum MapLabelMode
    {
        None = 0,
        Name = 1,
        Number = 2,
        NameAndNr = Name | Number,
        All = NameAndNr
    }
}
