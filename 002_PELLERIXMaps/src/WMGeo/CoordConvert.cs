using System;

namespace WMGeo
{
    /// <summary>
    /// Conversions between geographic coordinates (X longitude, Y latitude, degrees), the map's
    /// Web Mercator and WGS84 UTM.
    /// </summary>
    public static class CoordConvert
    {
        private const double DEG = Math.PI / 180.0;

        // WGS84 ellipsoid and UTM constants.
        private const double A = 6378137.0;
        private const double F = 1.0 / 298.257223563;
        private const double K0 = 0.9996;
        private const double E0 = 500000.0;

        // Krueger series coefficients in the third flattening n (third order, about a
        // millimetre within a zone).
        private static readonly double N = F / (2 - F);
        private static readonly double AR = A / (1 + N) * (1 + N * N / 4 + N * N * N * N / 64);
        private static readonly double[] Alpha = { N / 2 - 2 * N * N / 3 + 5 * N * N * N / 16, 13 * N * N / 48 - 3 * N * N * N / 5, 61 * N * N * N / 240 };
        private static readonly double[] Beta = { N / 2 - 2 * N * N / 3 + 37 * N * N * N / 96, N * N / 48 + N * N * N / 15, 17 * N * N * N / 480 };
        private static readonly double[] Delta = { 2 * N - 2 * N * N / 3 - 2 * N * N * N, 7 * N * N / 3 - 8 * N * N * N / 5, 56 * N * N * N / 15 };

        /// <summary>
        /// Web Mercator in the units of the map's quad box: x is the longitude and y the Mercator
        /// y scaled to degrees, so that y is ±180 at about ±85.05° latitude.
        /// </summary>
        public static Point2D GeoToMercator(Point2D lonLat)
        {
            return new Point2D(lonLat.X, Math.Log(Math.Tan(Math.PI / 4 + lonLat.Y * DEG / 2)) / DEG);
        }

        public static Point2D MercatorToGeo(Point2D merc)
        {
            return new Point2D(merc.X, (2 * Math.Atan(Math.Exp(merc.Y * DEG)) - Math.PI / 2) / DEG);
        }

        /// <summary>
        /// The 6° UTM zone 1..60 of the longitude.
        /// </summary>
        public static int GetZoneFromGeo(Point2D lonLat)
        {
            int zone = (int)Math.Floor((lonLat.X + 180) / 6) + 1;
            return Math.Max(1, Math.Min(60, zone));
        }

        /// <summary>
        /// UTM easting (X) and northing (Y) in metres in the given zone. There is no false
        /// northing in the south: the northing is negative there, so a line that crosses the
        /// equator stays continuous in one zone.
        /// </summary>
        public static Point2D GeoToUTM(Point2D lonLat, int zone)
        {
            double phi = lonLat.Y * DEG;
            double lambda = (lonLat.X - (zone * 6 - 183)) * DEG;
            double c = 2 * Math.Sqrt(N) / (1 + N);
            double t = Math.Sinh(atanh(Math.Sin(phi)) - c * atanh(c * Math.Sin(phi)));
            double xi = Math.Atan2(t, Math.Cos(lambda));
            double eta = atanh(Math.Sin(lambda) / Math.Sqrt(1 + t * t));
            double e = eta;
            double n = xi;
            for (int j = 1; j <= 3; j++)
            {
                e += Alpha[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
                n += Alpha[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
            }
            return new Point2D(E0 + K0 * AR * e, K0 * AR * n);
        }

        public static Point2D UTMToGeo(Point2D utm, int zone)
        {
            double xi = utm.Y / (K0 * AR);
            double eta = (utm.X - E0) / (K0 * AR);
            double xiP = xi;
            double etaP = eta;
            for (int j = 1; j <= 3; j++)
            {
                xiP -= Beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
                etaP -= Beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            }
            double chi = Math.Asin(Math.Sin(xiP) / Math.Cosh(etaP));
            double phi = chi;
            for (int j = 1; j <= 3; j++)
            {
                phi += Delta[j - 1] * Math.Sin(2 * j * chi);
            }
            double lambda = Math.Atan2(Math.Sinh(etaP), Math.Cos(xiP));
            return new Point2D(zone * 6 - 183 + lambda / DEG, phi / DEG);
        }

        private static double atanh(double x)
        {
            return 0.5 * Math.Log((1 + x) / (1 - x));
        }
    }
}
