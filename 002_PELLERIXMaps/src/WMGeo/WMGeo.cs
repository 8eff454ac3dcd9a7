using System;
using System.Collections.Generic;
using System.Reflection;

namespace WMGeo
{
    public static class WMGeo
    {
        /// <summary>
        /// Z value meaning "no height"; below the deepest point on earth, so no real height takes it.
        /// </summary>
        public const double NO_ELEVATION_VALUE = -32768.0;

        /// <summary>
        /// Marks points of a UTM polyline that can be dropped while the shape stays within err
        /// metres (Lang's method). From each kept point it looks ahead n points and takes the
        /// farthest one whose chord keeps every point in between within err; those points are
        /// added to removed. So a kept point follows the one before it by at most n indices.
        /// The first and last points are always kept. Only X and Y are used.
        /// </summary>
        public static void simplifyShapeMark(List<Point3D> pts, double err, List<int> removed, int n)
        {
            int key = 0;
            while (key < pts.Count - 1)
            {
                int end = Math.Min(key + n, pts.Count - 1);
                while (end > key + 1 && !withinChord(pts, key, end, err))
                {
                    end--;
                }
                for (int i = key + 1; i < end; i++)
                {
                    removed.Add(i);
                }
                key = end;
            }
        }

        private static bool withinChord(List<Point3D> pts, int start, int end, double err)
        {
            Point2D a = new Point2D(pts[start].X, pts[start].Y);
            Point2D b = new Point2D(pts[end].X, pts[end].Y);
            for (int i = start + 1; i < end; i++)
            {
                if (distanceToSegment(new Point2D(pts[i].X, pts[i].Y), a, b) > err)
                {
                    return false;
                }
            }
            return true;
        }

        private static double distanceToSegment(Point2D p, Point2D a, Point2D b)
        {
            Vector2D ab = b - a;
            Vector2D ap = p - a;
            double len2 = ab.X * ab.X + ab.Y * ab.Y;
            double t = len2 > 0 ? Math.Max(0, Math.Min(1, (ap.X * ab.X + ap.Y * ab.Y) / len2)) : 0;
            return (p - (a + ab * t)).getNorm();
        }

        /// <summary>
        /// Resamples a line in place so that consecutive points are at most pointDistance metres
        /// apart. The elements keep their order; each element's member memberName is a Point3D of
        /// longitude, latitude and elevation. Between two points that are too far apart, new
        /// elements of the first one's type are inserted at equal steps along the straight line in
        /// the UTM zone of the first point, their memberName set by reflection and their height
        /// interpolated (NO_ELEVATION_VALUE when either end has none). closed also fills the gap
        /// from the last point back to the first, appending its points at the end. importantIndex
        /// holds indices into the old list and is rewritten to the same points' indices in the
        /// new list; entries outside the old list are left as they are.
        /// </summary>
        public static void rasterize(List<object> points, string memberName, int pointDistance, bool closed, List<int> importantIndex)
        {
            if (points.Count < 2)
            {
                return;
            }
            int zone = CoordConvert.GetZoneFromGeo(getGeo(points[0], memberName));
            List<object> result = new List<object>();
            int[] newIndex = new int[points.Count];
            int last = closed ? points.Count : points.Count - 1;
            for (int i = 0; i < points.Count; i++)
            {
                newIndex[i] = result.Count;
                result.Add(points[i]);
                if (i < last)
                {
                    insertBetween(points[i], points[(i + 1) % points.Count], memberName, pointDistance, zone, result);
                }
            }
            for (int i = 0; i < importantIndex.Count; i++)
            {
                if (importantIndex[i] >= 0 && importantIndex[i] < points.Count)
                {
                    importantIndex[i] = newIndex[importantIndex[i]];
                }
            }
            points.Clear();
            points.AddRange(result);
        }

        private static Point3D getPoint(object o, string memberName)
        {
            return (Point3D)o.GetType().GetProperty(memberName).GetValue(o, null);
        }

        private static Point2D getGeo(object o, string memberName)
        {
            Point3D p = getPoint(o, memberName);
            return new Point2D(p.X, p.Y);
        }

        private static void insertBetween(object from, object to, string memberName, int pointDistance, int zone, List<object> result)
        {
            Point3D p1 = getPoint(from, memberName);
            Point3D p2 = getPoint(to, memberName);
            Point2D u1 = CoordConvert.GeoToUTM(new Point2D(p1.X, p1.Y), zone);
            Point2D u2 = CoordConvert.GeoToUTM(new Point2D(p2.X, p2.Y), zone);
            Vector2D d = u2 - u1;
            int steps = (int)Math.Ceiling(d.getNorm() / pointDistance);
            PropertyInfo prop = from.GetType().GetProperty(memberName);
            for (int s = 1; s < steps; s++)
            {
                double f = (double)s / steps;
                Point2D geo = CoordConvert.UTMToGeo(u1 + d * f, zone);
                double z = (p1.Z == NO_ELEVATION_VALUE || p2.Z == NO_ELEVATION_VALUE) ? NO_ELEVATION_VALUE : p1.Z + (p2.Z - p1.Z) * f;
                object o = Activator.CreateInstance(from.GetType());
                prop.SetValue(o, new Point3D(geo.X, geo.Y, z), null);
                result.Add(o);
            }
        }
    }
}
