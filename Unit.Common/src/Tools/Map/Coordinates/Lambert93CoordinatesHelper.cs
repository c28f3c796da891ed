/*
 * Converts between WGS84 longitude/latitude in degrees and Lambert 93 easting/northing in meters,
 * using the Lambert conformal conic formulas on the RGF93 ellipsoid. The forward method derives
 * the cone constants from the ellipsoid and three parallels on each call. The inverse method uses
 * precomputed constants and recovers latitude with a fixed-count iteration. Both take longitude
 * first and return a UnitPoint with the easting or longitude first.
 */
namespace Unit.Common.Tools.Map.Coordinates
{
    public static class Lambert93CoordinatesHelper
    {
        public static Unit.Common.Model.Map.Shapes.UnitPoint Wgs84ToLambert93(double longitude, double latitude)
        {       
            // RGF93, Lambert 93 Projection constants
            const int a = 6378137; //Ellipsoid semi-major axis (meters)
            const double e = 0.08181919106; //First ellipsoid eccentricity
            const int Xs = 700000; //False easting (meters)
            const int Ys = 6600000; //False northing (meters)
            const double lambda0 = 3 * System.Math.PI / 180; //Longitude origin
            // phi2 and phi3 are the standard parallels (44° and 49°), where scale is true. phi1
            // (46.5°) is the latitude of origin.
            var phi1 = Deg2Rad(46.5);
            var phi2 = Deg2Rad(44);
            var phi3 = Deg2Rad(49);
            var phi = Deg2Rad(latitude);
            var lambda = Deg2Rad(longitude);

            double m1 = (a / System.Math.Sqrt(1 - e * e * System.Math.Sin(phi2) * System.Math.Sin(phi2)));
            double m2 = (a / System.Math.Sqrt(1 - e * e * System.Math.Sin(phi3) * System.Math.Sin(phi3)));
            double t1 = (System.Math.Log(System.Math.Tan(System.Math.PI / 4 + phi2 / 2) * System.Math.Pow((1 - e * System.Math.Sin(phi2)) / (1 + e * System.Math.Sin(phi2)), e / 2)));
            double t2 = (System.Math.Log(System.Math.Tan(System.Math.PI / 4 + phi3 / 2) * System.Math.Pow((1 - e * System.Math.Sin(phi3)) / (1 + e * System.Math.Sin(phi3)), e / 2)));
            double t0 = (System.Math.Log(System.Math.Tan(System.Math.PI / 4 + phi1 / 2) * System.Math.Pow((1 - e * System.Math.Sin(phi1)) / (1 + e * System.Math.Sin(phi1)), e / 2)));
            double t = (System.Math.Log(System.Math.Tan(System.Math.PI / 4 + phi / 2) * System.Math.Pow((1 - e * System.Math.Sin(phi)) / (1 + e * System.Math.Sin(phi)), e / 2)));
            // n is the cone constant that makes both standard parallels keep true scale, and F
            // scales the cone radius exp(−n·t) to meters.
            double n = (System.Math.Log(m2 * System.Math.Cos(phi3) / (m1 * System.Math.Cos(phi2))) / (t1 - t2));
            double F = (m1 * System.Math.Cos(phi2) / n) * System.Math.Exp(n * t1);
            // Rho0 is the northing of the cone apex, so the origin (3°E, 46.5°N) gives t = t0 and
            // λ = λ0, and maps to (700000, 6600000).
            double Rho0 = Ys + F * System.Math.Exp(-n * t0);
            double Xt = Xs + F * System.Math.Exp(-1 * n * t) * System.Math.Sin(n * (lambda - lambda0));
            double Yt = Rho0 - F * System.Math.Exp(-1 * n * t) * System.Math.Cos(n * (lambda - lambda0));
            return new Unit.Common.Model.Map.Shapes.UnitPoint(Xt, Yt);
        }

        public static Unit.Common.Model.Map.Shapes.UnitPoint Lambert93ToWgs84(double x, double y)
        {
            const double n = 0.725607765053267;
            const int Xs = 700000;
            const double c = 11754255.4260960;
            const double e = 0.003352810681182319;
            double lambda0 = 3 * System.Math.PI / 180;
            x -= Xs;
            // Subtracting the apex northing puts the origin at the cone apex, so r is the cone
            // radius and gamma is the angle around the apex. For points below the apex, y is
            // negative.
            y -= 12655612.0499;
            var r = System.Math.Sqrt(x * x + y * y);
            double gamma = System.Math.Atan(-x / y);
            var lon = (gamma / n + lambda0) / System.Math.PI * 180;
            var l = System.Math.Log(c / r) / n;

            double n1 = System.Math.Sqrt(2 * e - e * e);
            var es_sin = System.Math.Sqrt(2 * e - e * e) * System.Math.Sin(1);


            // phiold holds the sine of the latitude, not the angle. The loop applies sin φ =
            // tanh(l + e·atanh(e·sin φ)) as a fixed-point iteration for six passes, with no
            // convergence check, before Asin turns it into degrees.
            double phiold = System.Math.Tanh(l + n1 * AtanH(es_sin));

            for (int i = 0; i <= 5; i++)
            {
                double phinew = System.Math.Tanh(l + n1 * AtanH(n1 * phiold));
                phiold = phinew;
            }

            var lat = System.Math.Asin(phiold) / System.Math.PI * 180;
            return new Unit.Common.Model.Map.Shapes.UnitPoint(lon, lat);
        }

        private static double AtanH(double value)
        {
            return (System.Math.Log((1 / value + 1) / (1 / value - 1)) / 2);
        }

        private static double Deg2Rad(double deg)
        {
            return (deg * System.Math.PI / 180);
        }



    }
}
