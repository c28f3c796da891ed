/*
 * Pairs two points as the ends of one segment, keeping both references as passed.
 */
namespace Unit.Common.Model.Map.Shapes
{
    public class UnitSegment
    {
        public UnitSegment(UnitPoint point1, UnitPoint point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        public UnitPoint Point1 { get; set; }
        public UnitPoint Point2 { get; set; }
    }
}
