/*
 * Pairs a NetTopologySuite coordinate, `ProjectedPoint`, with a `Distance` value.
 */
using NetTopologySuite.Geometries;

namespace LanraVel.Common.Model.Map
{
    public class ProjectionAndDistance
    {
        public Coordinate ProjectedPoint { get; set; }

        public double Distance { get; set; }
    }
}
