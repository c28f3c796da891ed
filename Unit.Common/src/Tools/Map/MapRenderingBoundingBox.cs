/*
 * Computes a WGS84 rendering extent around a centre. The constructor either pads an inner box or
 * builds a default square, and stores the box size in metres. AdaptBboxToNewRatio then grows one
 * side to a target width/height ratio and sets Zoom. AdjustBboxToZoom rebuilds the corners around
 * Center from that Zoom and the image's pixel size, so it depends on Zoom having been set first;
 * until then Zoom is 0.
 */
using System;
using Unit.Common.Model.Map.Shapes;
using Unit.Common.Tools.Map.Coordinates;

namespace Unit.Common.Tools.Map
{
    public class MapRenderingBoundingBox
    {
        private const double BOX_MARGIN = 0.2;
        private const int DEFAULT_BBOX_DIAGONAL_METERS = 412;

        public UnitPoint Center { get; }
        public UnitPoint InnerUpperLeft { get; }
        public UnitPoint InnerBottomRight { get; }
        public UnitPoint UpperLeft { get; private set; }
        public UnitPoint BottomRight { get; private set; }
        public double BoxWidthMeters { get; private set; }
        public double BoxHeightMeters { get; private set; }
        public int Zoom { get; private set; }

        private double _fromLeftPinToRightPinMeters;
        private double _fromHighPinToDownPinMeters;
        private int _width;
        private int _height;

        public MapRenderingBoundingBox(UnitPoint center, UnitPoint innerUpperLeft, UnitPoint innerBottomRight)
        {
            Center = center;
            InnerUpperLeft = innerUpperLeft;
            InnerBottomRight = innerBottomRight;

            if (Center.Equals(innerUpperLeft))
            {
                // A centre equal to the inner upper-left is treated as a single point. The corners
                // are placed 206 m from it (412/2 in integer maths) on opposite bearings, -45 and
                // 135, which gives a 412 m diagonal.
                UpperLeft = MapCoordinatesHelper.CalculateDerivedPosition(center, DEFAULT_BBOX_DIAGONAL_METERS / 2, -45);
                BottomRight = MapCoordinatesHelper.CalculateDerivedPosition(center, DEFAULT_BBOX_DIAGONAL_METERS / 2, 135);
            }
            else
            {
                MapCoordinatesHelper.GetKmBoxFromWgs84(innerUpperLeft, innerBottomRight, out var tmpWidthKmVtw, out var tmpHeightKmVtw);
                // The padding is 20% of the longer inner side, applied outward from each inner
                // corner. For a 1 km × 0.5 km inner box, each corner moves 200 m.
                var boxSideSizeKmVtw = Math.Max(tmpWidthKmVtw, tmpHeightKmVtw);
                UpperLeft = MapCoordinatesHelper.CalculateDerivedPosition(innerUpperLeft, boxSideSizeKmVtw * 1000 * BOX_MARGIN, -45);
                BottomRight = MapCoordinatesHelper.CalculateDerivedPosition(innerBottomRight, boxSideSizeKmVtw * 1000 * BOX_MARGIN, 135);
            }

            MapCoordinatesHelper.GetKmBoxFromWgs84(UpperLeft, BottomRight, out var widthKmVtw, out var heightKmVtw);
            BoxWidthMeters = widthKmVtw * 1000;
            BoxHeightMeters = heightKmVtw * 1000;
        }

        public void AdaptBboxToNewRatio(double newWidthHeightRatio)
        {
            var boxWidthMeters = BoxWidthMeters;
            var boxHeightmeters = BoxHeightMeters;
            // The ratio compares the current width/height with the target, and only grows a side.
            // For example, 400×200 m with a target of 1.5 gives a ratio of 1.333. The height
            // becomes 266.7 m, so the top and bottom edges each move 33.3 m.
            var ratio = (BoxWidthMeters / BoxHeightMeters) / newWidthHeightRatio;
            if (ratio >= 1)
            {
                BoxHeightMeters *= ratio;
                var h = (BoxHeightMeters - boxHeightmeters);
                UpperLeft = MapCoordinatesHelper.CalculateDerivedPosition(UpperLeft, h / 2, 00);
                BottomRight = MapCoordinatesHelper.CalculateDerivedPosition(BottomRight, h / 2, 180);
            }
            else
            {
                BoxWidthMeters /= ratio;
                var w = (BoxWidthMeters - boxWidthMeters);
                UpperLeft = MapCoordinatesHelper.CalculateDerivedPosition(UpperLeft, w / 2, -90);
                BottomRight = MapCoordinatesHelper.CalculateDerivedPosition(BottomRight, w / 2, 90);
            }
            // The zoom comes from the longer side in km and is then lowered by one.
            Zoom = MapCoordinatesHelper.GetZoom(Center.Latitude, Math.Max(BoxHeightMeters, BoxWidthMeters) / 1000) - 1;
        }

        public void AdjustBboxToZoom(double imageWidth, double imageHeight)
        {
            // The box is rebuilt from Center, not from the current corners, so it recentres on the
            // centre point.
            var metersPerPixel = GetMetersPerPixel(Center.Latitude, Zoom);
            var boundingBoxWidthMeters = imageWidth * metersPerPixel;
            var boundingBoxHeightMeters = imageHeight * metersPerPixel;
            var diagonalLength = Math.Sqrt(Math.Pow(boundingBoxHeightMeters, 2) + Math.Pow(boundingBoxWidthMeters, 2));

            // Offsetting along the image diagonal gives a box matching the stored width and
            // height.
            var diagonalBearing = Math.Atan2(boundingBoxWidthMeters, boundingBoxHeightMeters) * 180 / Math.PI;
            UpperLeft = MapCoordinatesHelper.CalculateDerivedPosition(Center, diagonalLength / 2, -diagonalBearing);
            BottomRight = MapCoordinatesHelper.CalculateDerivedPosition(Center, diagonalLength / 2, 180 - diagonalBearing);
            BoxWidthMeters = boundingBoxWidthMeters;
            BoxHeightMeters = boundingBoxHeightMeters;
        }

        public static double GetMetersPerPixel(double latitude, double zoom)
        {
            // Ground size of one pixel for 256-px Web Mercator tiles: the equatorial circumference
            // 2π·6378137 ≈ 40,075,017 m is divided by 256·2^zoom and scaled by cos(latitude). At
            // zoom 15 this is 4.777 m/px at the equator and 2.389 m/px at 60°.
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * 6378137 / (256 * Math.Pow(2, zoom));
        }
    }
}
