/*
 * Tests two polyline helpers in WMGeo. simplifyShapeMark fills a list with indices of points that
 * can be dropped while the line stays within a tolerance, looking ahead at most a given count of
 * points. rasterize inserts points so that neighbours in UTM metres lie between half and the full
 * spacing. It interpolates heights and moves an index list to the points' new positions. Pt stands
 * in for a map element whose "Point" property rasterize reads and sets by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using WMGeo;
using Geo = global::WMGeo.WMGeo;

namespace PELLERIX.Tests.WMGeo
{
    public class ShapeTests
    {
        // An element like PointObject: rasterize reads and sets its "Point" by reflection.
        public class Pt
        {
            public Point3D Point { get; set; }
        }

        /// <summary>
        /// Projects p onto the segment and clamps t to 0..1, so points beyond an end are measured
        /// to that end; Z is ignored.
        /// </summary>
        static double SegmentDistance(Point3D p, Point3D a, Point3D b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double t = Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
            return Math.Sqrt(Math.Pow(p.X - a.X - t * dx, 2) + Math.Pow(p.Y - a.Y - t * dy, 2));
        }

        [Theory]
        [InlineData(0.5)]
        [InlineData(4.0)]
        public void SimplifyShapeMark_KeepsShapeWithinErr(double err)
        {
            // A noisy line with a sharp corner at index 40 (UTM metres).
            List<Point3D> pts = new List<Point3D>();
            // Fixed seed 7 keeps the up-to-3-metre noise repeatable between runs.
            Random rnd = new Random(7);
            for (int i = 0; i <= 80; i++)
            {
                // Points 0..40 run east to 400 m, then 41..80 run north from there, making the
                // corner at 40.
                double along = i <= 40 ? i * 10 : 400;
                double side = i <= 40 ? 0 : (i - 40) * 10;
                pts.Add(new Point3D(500000 + along + rnd.NextDouble() * 3, 5000000 + side + rnd.NextDouble() * 3, 0));
            }
            List<int> removed = new List<int>();
            // The last argument, 30, caps how far ahead one kept point may reach.
            Geo.simplifyShapeMark(pts, err, removed, 30);

            List<int> kept = Enumerable.Range(0, pts.Count).Where(i => !removed.Contains(i)).ToList();
            Assert.Equal(0, kept.First());
            Assert.Equal(80, kept.Last());
            Assert.Contains(40, kept);
            Assert.NotEmpty(removed);
            // Every dropped point must lie within err of the chord between the kept points around
            // it.
            for (int k = 1; k < kept.Count; k++)
            {
                for (int i = kept[k - 1] + 1; i < kept[k]; i++)
                {
                    Assert.True(SegmentDistance(pts[i], pts[kept[k - 1]], pts[kept[k]]) <= err);
                }
            }
        }

        [Fact]
        public void SimplifyShapeMark_LooksAheadAtMostNPoints()
        {
            List<Point3D> pts = Enumerable.Range(0, 100).Select(i => new Point3D(i, 0, 0)).ToList();
            List<int> removed = new List<int>();
            // The points are collinear, so all could go, but the 30-point cap forces kept points
            // at 0, 30, 60 and 90, plus the end at 99.
            Geo.simplifyShapeMark(pts, 1, removed, 30);
            List<int> kept = Enumerable.Range(0, pts.Count).Where(i => !removed.Contains(i)).ToList();
            Assert.Equal(new[] { 0, 30, 60, 90, 99 }, kept);
        }

        /// <summary>
        /// Reads values in triples: longitude, latitude, height.
        /// </summary>
        static List<object> Line(params double[] lonLatZ)
        {
            List<object> pts = new List<object>();
            for (int i = 0; i < lonLatZ.Length; i += 3)
            {
                pts.Add(new Pt { Point = new Point3D(lonLatZ[i], lonLatZ[i + 1], lonLatZ[i + 2]) });
            }
            return pts;
        }

        static double Metres(object a, object b, int zone)
        {
            Point3D p = ((Pt)a).Point, q = ((Pt)b).Point;
            // Longitude goes in X and latitude in Y, giving metres within the given UTM zone.
            return (CoordConvert.GeoToUTM(new Point2D(q.X, q.Y), zone) - CoordConvert.GeoToUTM(new Point2D(p.X, p.Y), zone)).getNorm();
        }

        [Fact]
        public void Rasterize_SpacingAndIndexRewrite()
        {
            // About 1113 m east, then 50 m north, then about 556 m north-east; Z from 100 to 200, then none.
            List<object> pts = Line(11.0, 48.0, 100, 11.015, 48.0, 200, 11.015, 48.00045, Geo.NO_ELEVATION_VALUE, 11.02, 48.004, 0);
            List<object> original = pts.ToList();
            // Each entry is an index into pts; -1 matches no point.
            List<int> important = new List<int> { 1, 3, 0, 2, -1 };
            Geo.rasterize(pts, "Point", 100, false, important);

            Assert.True(pts.Count > 17);
            for (int i = 1; i < pts.Count; i++)
            {
                // Zone 32 covers 11°E; the small margin above 100 absorbs projection rounding.
                Assert.InRange(Metres(pts[i - 1], pts[i], 32), 50, 100.001);
            }
            Assert.Same(original[0], pts[0]);
            Assert.Same(original[3], pts[pts.Count - 1]);
            // Every index follows its point to its new position, and -1 stays -1.
            Assert.Equal(new[] { pts.IndexOf(original[1]), pts.Count - 1, 0, pts.IndexOf(original[2]), -1 }, important);
            // 1113 m needs 12 steps to keep each one at most 100 m, so 11 points go in and
            // original[1] lands at 12.
            Assert.Equal(12, important[0]);   // 1113 m in 12 steps of 92.8 m
            // 50 m is within spacing, so original[2] follows directly at 13.
            Assert.Equal(13, important[3]);   // 50 m needs no new point
            Assert.All(pts, p => Assert.IsType<Pt>(p));

            // Heights are interpolated along the first segment; with no height at an end they stay none.
            Assert.Equal(100 + 100 * 6 / 12.0, ((Pt)pts[6]).Point.Z, 6);
            // pts[14] sits between original[2], which has no height, and original[3], so no height
            // is interpolated.
            Assert.Equal(Geo.NO_ELEVATION_VALUE, ((Pt)pts[14]).Point.Z);
            // New points lie on the line between their neighbours.
            Assert.Equal(48.0, ((Pt)pts[6]).Point.Y, 4);
            Assert.Equal(11.0075, ((Pt)pts[6]).Point.X, 4);
        }

        [Fact]
        public void Rasterize_ClosedFillsTheGapBackToTheStart()
        {
            // Closing the ring adds the segment from the last point back to the first.
            List<object> pts = Line(11.0, 48.0, 0, 11.003, 48.0, 0);
            List<int> important = new List<int> { 1 };
            Geo.rasterize(pts, "Point", 100, true, important);
            // About 223 m each way: 2 new points out and 2 back.
            Assert.Equal(6, pts.Count);
            Assert.Equal(3, important[0]);
            Assert.InRange(Metres(pts[5], pts[0], 32), 50, 100);
        }
    }
}
