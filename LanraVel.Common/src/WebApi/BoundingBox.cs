/*
 * A rectangle given by its minimum and maximum X and Y values.
 */
namespace LanraVel.Common.WebApi
{
    public class BoundingBox
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
    }
}
