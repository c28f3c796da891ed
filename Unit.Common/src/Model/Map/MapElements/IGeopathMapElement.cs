/*
 * A map element built from an ordered point path that can check its own validity.
 */
using System.Collections.Generic;
using Unit.Common.Model.Map.Shapes;

namespace Unit.Common.Model.Map.MapElements
{
    public interface IGeopathMapElement
    {
        List<UnitPoint> Geopath { get; }

        bool IsValid();
    }
}
