using System;

namespace Unit.Common.Model.Map
{
    /// <summary>
    /// A longitude/latitude box (X = longitude, Y = latitude), also called an envelope.
    /// </summary>
    public class MapExtent
    {
        public MapExtent()
        {
        }

        /// <summary>
        /// Callers pass the corners in different orders (west, south, east, north or left, top,
        /// right, bottom), so min and max are sorted out here.
        /// </summary>
        public MapExtent(double x1, double y1, double x2, double y2)
        {
            MinX = Math.Min(x1, x2);
            MaxX = Math.Max(x1, x2);
            MinY = Math.Min(y1, y2);
            MaxY = Math.Max(y1, y2);
        }

        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }

        public double CenterX => (MinX + MaxX) / 2;
        public double CenterY => (MinY + MaxY) / 2;

        public double Xdelta => MaxX - MinX;
        public double YDelta => MaxY - MinY;

        /// <summary>
        /// Grows each side by the given percentage of the span, so overlays do not hide the
        /// content near the edges. With only topOffset given, every side grows by it.
        /// </summary>
        public void ApplyPercentOffset(double topOffset, double? leftOffset = null, double? bottomOffset = null, double? rightOffset = null)
        {
            var xDelta = Xdelta;
            var yDelta = YDelta;
            MaxY += yDelta * topOffset / 100;
            MinX -= xDelta * (leftOffset ?? topOffset) / 100;
            MinY -= yDelta * (bottomOffset ?? topOffset) / 100;
            MaxX += xDelta * (rightOffset ?? topOffset) / 100;
        }
    }
}
