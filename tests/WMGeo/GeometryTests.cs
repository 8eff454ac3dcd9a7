/*
 * Checks that an empty box takes its bounds from the first box it is expanded by, and that point
 * equality compares X, Y and Z by value.
 */
using Xunit;
using WMGeo;

namespace PELLERIX.Tests.WMGeo
{
    public class GeometryTests
    {
        [Fact]
        public void Box2D_EmptyBoxGrowsFromFirstExpand()
        {
            // RouteNetwork.calculateBoundingBox starts from an empty box and expands by segment boxes.
            Box2D b = new Box2D();
            // The empty box does not keep the origin: after this expand its minimum is (5, 6), not
            // (0, 0).
            b.expand(new Box2D(new Point2D(5, 6), new Point2D(7, 9)));
            Assert.Equal(5, b.XMin);
            Assert.Equal(6, b.YMin);
            Assert.Equal(2, b.Width);
            Assert.Equal(3, b.Height);
            b.expand(new Point2D(-1, 10));
            Assert.Equal(-1, b.XMin);
            Assert.Equal(6, b.YMin);
            Assert.Equal(8, b.Width);
            Assert.Equal(4, b.Height);
        }

        [Fact]
        public void Point3D_EqualityByValueIncludingZ()
        {
            Point3D a = new Point3D(1, 2, 3);
            Assert.True(a == new Point3D(1, 2, 3));
            Assert.False(a != new Point3D(1, 2, 3));
            Point3D b = a;
            b.Z = 4;
            Assert.True(a != b);
        }
    }
}
