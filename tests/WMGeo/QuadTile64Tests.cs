/*
 * Checks QuadTile64's quadtree addressing. Quadkey strings, 64-bit IDs, names and parents convert
 * into each other, and an ID converts to web-tile x/y/level. getSet picks the tile that holds a
 * point at a given level, and getBBox cuts a root box down to that tile's extent. Two roots are
 * used: a square one for Mercator-style coordinates and a 360 by 180 one, so tile sizes can be
 * checked at any level.
 */
using Xunit;
using WMGeo;

namespace PELLERIX.Tests.WMGeo
{
    public class QuadTile64Tests
    {
        // MapPanel's root box and the GeoDEM root box.
        static readonly Box2D QuadBox = new Box2D(new Point2D(-180, -180), new Point2D(180, 180));
        /// <summary>
        /// DemBox is twice as wide as high, so a level-n tile here is 360/2^n by 180/2^n.
        /// </summary>
        static readonly Box2D DemBox = new Box2D(new Point2D(-180, -90), new Point2D(180, 90));

        [Fact]
        public void Quadkey_IdAndXYZChainAsImageCacheUsesIt()
        {
            // Bing's documented example: quadkey 213 is tile x 3, y 5 at level 3.
            QuadTile64 q = new QuadTile64();
            q.setUInt(QuadTile64.convertBing2ID("213"));
            Assert.Equal("213", q.getName());
            Assert.Equal(3, q.getLevel());
            // getNum gives the last quadkey digit, the quadrant inside the parent; "213" gives 3,
            // and its grandparent "2" gives 2.
            Assert.Equal(3, q.getNum());
            Assert.Equal("21", q.getParent().getName());
            Assert.Equal(1, q.getParent().getParent().getLevel());
            Assert.Equal(2, q.getParent().getParent().getNum());

            int x, y, level;
            // Digits 2,1,3 give x bits from digit&1 (0,1,1 → 3) and y bits from digit>>1 (1,0,1 →
            // 5).
            QuadTile64.convertMM2XYZ(QuadTile64.getMMStringFromID(QuadTile64.convertBing2ID(q.getName())), out x, out y, out level);
            Assert.Equal(3, x);
            Assert.Equal(5, y);
            Assert.Equal(3, level);
        }

        [Fact]
        public void GetSet_OnMercatorGivesTheWebTileOfAPlace()
        {
            // Berlin (13.4°E, 52.52°N) lies in web tile 10/550/335.
            QuadTile64 q = QuadTile64.getSet(QuadBox, CoordConvert.GeoToMercator(new Point2D(13.4, 52.52)), 10);
            int x, y, level;
            QuadTile64.convertMM2XYZ(QuadTile64.getMMStringFromID(q.getUInt()), out x, out y, out level);
            Assert.Equal(550, x);
            Assert.Equal(335, y);
            Assert.Equal(10, level);
        }

        /// <summary>
        /// Digit 0 is top-left, 1 top-right, 2 bottom-left, 3 bottom-right, with y growing upward;
        /// "31" takes quadrant 3 (x 0..180, y -180..0), then its top-right quarter (x 90..180, y
        /// -90..0).
        /// </summary>
        [Theory]
        [InlineData("0", -180.0, 0.0, 0.0, 180.0)]
        [InlineData("1", 0.0, 0.0, 180.0, 180.0)]
        [InlineData("2", -180.0, -180.0, 0.0, 0.0)]
        [InlineData("3", 0.0, -180.0, 180.0, 0.0)]
        [InlineData("31", 90.0, -90.0, 180.0, 0.0)]
        public void GetBBox_DigitsCutRootWithYUp(string quadKey, double xMin, double yMin, double xMax, double yMax)
        {
            Box2D b = QuadTile64.getBBox(QuadBox, new QuadTile64(QuadTile64.convertBing2ID(quadKey)));
            Assert.Equal(xMin, b.XMin);
            Assert.Equal(yMin, b.YMin);
            Assert.Equal(xMax, b.XMax);
            Assert.Equal(yMax, b.YMax);
        }

        /// <summary>
        /// The corner cases sit on the root's outer edges, where a point must still fall in some
        /// tile.
        /// </summary>
        [Theory]
        [InlineData(13.4, 52.52, 17)]
        [InlineData(-122.3, -47.6, 9)]
        [InlineData(180.0, -90.0, 5)]   // bottom-right corner belongs to the last tile
        [InlineData(-180.0, 90.0, 23)]
        public void GetSet_TileBoxHoldsThePoint(double x, double y, int level)
        {
            Point2D p = new Point2D(x, y);
            QuadTile64 q = QuadTile64.getSet(DemBox, p, level);
            Assert.Equal(level, q.getLevel());
            Box2D b = QuadTile64.getBBox(DemBox, q);
            Assert.InRange(x, b.XMin, b.XMax);
            Assert.InRange(y, b.YMin, b.YMax);
            // Equal to 9 decimal places, so floating-point error from repeated halving is
            // tolerated.
            Assert.Equal(360 / System.Math.Pow(2, level), b.Width, 9);
            Assert.Equal(180 / System.Math.Pow(2, level), b.Height, 9);
            // The parent at level 1 is the tile getSet gives at level 1.
            QuadTile64 top = q;
            // Walking up parents must end on the level-1 tile that getSet picks directly, so each
            // deeper digit only refines the earlier ones.
            while (top.getLevel() > 1)
            {
                top = top.getParent();
            }
            Assert.Equal(QuadTile64.getSet(DemBox, p, 1).getUInt(), top.getUInt());
        }

        [Theory]
        [InlineData(-180.1, 0.0)]
        [InlineData(0.0, 180.1)]
        public void GetSet_OutsideRootIsNoTile(double x, double y)
        {
            // A point just past the root edge yields a tile whose ID is 0.
            Assert.Equal(0UL, QuadTile64.getSet(QuadBox, new Point2D(x, y), 5).getUInt());
        }
    }
}
