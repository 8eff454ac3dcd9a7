/*
 * Writes synthetic elevation tiles into a temporary file cache and reads them back through
 * GeoDemSource. It checks per-cell heights, interpolation between cell centres, NaN where no tile
 * or cache exists, and a bounded set of tiles held in memory. WriteTile stores a 635 by 318 grid
 * of 16-bit values for one level-11 quad tile, and At places query points in that grid in cell
 * units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELLERIX.Maps;
using WMGeo;
using Xunit;

namespace PELLERIX.Tests.Maps
{
    public class GeoDemSourceTests : IDisposable
    {
        const int Width = 635, Height = 318;
        static readonly Box2D Globe = new Box2D(new Point2D(-180, -90), new Point2D(180, 90));
        // Near Munich; the second point lies in the tile east of it.
        static readonly Point2D InFirst = new Point2D(11.55, 48.15);
        /// <summary>
        /// 360/2048 degrees is one level-11 tile width across the −180 to 180 box, so this point
        /// falls one tile east.
        /// </summary>
        static readonly Point2D InSecond = new Point2D(11.55 + 360.0 / 2048, 48.15);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory and
        /// never sees another test's tiles.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "gdem" + Guid.NewGuid().ToString("N"));
        readonly FileMapCaching caching;

        public GeoDemSourceTests() { caching = new FileMapCaching(dir); }
        public void Dispose() { if (Directory.Exists(dir)) Directory.Delete(dir, true); }

        static Box2D TileBox(Point2D p) { return QuadTile64.getBBox(Globe, QuadTile64.getSet(Globe, p, 11)); }

        /// <summary>A point at a position in the tile's grid, in cells from the west and north edges.</summary>
        static Point2D At(Point2D inTile, double col, double row)
        {
            Box2D b = TileBox(inTile);
            // Rows count down from the north edge, so y is taken from YMax downwards. Column 0.5,
            // row 0.5 is the centre of the north-west cell.
            return new Point2D(b.XMin + col * b.Width / Width, b.YMin + b.Height - row * b.Height / Height);
        }

        /// <summary>Writes the tile holding p with heights from f(row, col), the type bits set to 1.</summary>
        void WriteTile(Point2D p, Func<int, int, int> f)
        {
            var data = new byte[Width * Height * 2];
            for (int r = 0, i = 0; r < Height; r++)
                for (int c = 0; c < Width; c++, i += 2)
                {
                    // The stored value is the height plus 500 with bit 14 set, and the assertions
                    // expect f's value back, so the reader must strip both. Heights here run from
                    // −100 to 1234, stored as 400 to 1734, which stays below that bit.
                    int raw = 0x4000 | (f(r, c) + 500);
                    // The low byte is written first, then the high byte.
                    data[i] = (byte)raw;
                    data[i + 1] = (byte)(raw >> 8);
                }
            caching.setTempFile(GeoDemSource.GetTileName(QuadTile64.getSet(Globe, p, 11).getUInt()), data);
        }

        [Fact]
        public void StoredHeightsAreReadPerCellAndInterpolatedBetweenCells()
        {
            WriteTile(InFirst, (r, c) => 2 * r + c - 100);
            var source = new GeoDemSource(caching);

            Assert.Equal(-100f, source.GetHeightValue(At(InFirst, 0.5, 0.5)));
            // GetHeightValue takes the cell the point lies in: column 10, row 20 gives 2*20+10−100
            // = −50.
            Assert.Equal(2 * 20 + 10 - 100f, source.GetHeightValue(At(InFirst, 10.75, 20.25)));
            Assert.Equal(2 * 317 + 634 - 100f, source.GetHeightValue(At(InFirst, 634.5, 317.5)));
            // Cell centres lie at half cells, and the heights grow linearly, so interpolation is exact.
            Assert.Equal(2 * 19.75 + 10.25 - 100, source.GetHeight(At(InFirst, 10.75, 20.25)), 3);
            // Measured from cell centres, column 8 and row 5.5 become 7.5 and 5, giving
            // 2*5+7.5−100 = −82.5.
            Assert.Equal(2 * 5 + 7.5 - 100, source.GetHeight(At(InFirst, 8, 5.5)), 3);

            var points = new List<Point2D> { At(InFirst, 3.5, 1.5), At(InFirst, 1.5, 3.5), new Point2D(0, 0) };
            var heights = source.GetHeightValues(points);
            Assert.Equal(new[] { 2 + 3 - 100f, 6 + 1 - 100f }, heights.GetRange(0, 2));
            // No tile was written for (0, 0), so its height is NaN while the other points still
            // resolve.
            Assert.True(float.IsNaN(heights[2]));
            Assert.Equal(heights, source.GetHeightValuesAsync(points).Result);
            Assert.Equal(-100f, source.GetHeightValueAsync(At(InFirst, 0.5, 0.5)).Result);
        }

        [Fact]
        public void NoCacheOrNoTileGivesNaNAndASecondTileIsLoadedOnItsOwn()
        {
            WriteTile(InFirst, (r, c) => 10);
            var source = new GeoDemSource(caching);
            Assert.True(float.IsNaN(source.GetHeightValue(InSecond)));
            Assert.True(float.IsNaN(source.GetHeight(InSecond)));
            Assert.True(float.IsNaN(new GeoDemSource(new FileMapCaching("")).GetHeightValue(InFirst)));

            WriteTile(InSecond, (r, c) => 1234);
            // This is a new source rather than the one that already looked up InSecond before its
            // tile existed.
            var fresh = new GeoDemSource(caching);
            Assert.Equal(10f, fresh.GetHeightValue(InFirst));
            Assert.Equal(1234f, fresh.GetHeightValue(InSecond));
            Assert.Equal(1234f, fresh.GetHeight(InSecond));
        }

        [Fact]
        public void TilesStayLoadedUntilTheOneUnusedForLongestIsDropped()
        {
            // Each step of 180/2048 degrees moves one more tile south of InFirst.
            Func<int, Point2D> other = i => new Point2D(InFirst.X, InFirst.Y - (i + 1) * 180.0 / 2048);
            WriteTile(other(0), (r, c) => 5);
            WriteTile(InFirst, (r, c) => 1);
            var source = new GeoDemSource(caching);
            Assert.Equal(5f, source.GetHeightValue(other(0)));
            // Keeps the last-use times of the two tiles apart.
            System.Threading.Thread.Sleep(2);
            Assert.Equal(1f, source.GetHeightValue(InFirst));
            WriteTile(InFirst, (r, c) => 2);
            WriteTile(other(0), (r, c) => 6);
            // The files have changed, yet the old heights come back, so loaded tiles are held in
            // memory and not reread.
            Assert.Equal(1f, source.GetHeightValue(InFirst));
            System.Threading.Thread.Sleep(2);
            Assert.Equal(5f, source.GetHeightValue(other(0)));
            System.Threading.Thread.Sleep(2);

            // MaxTiles − 1 more tiles, none with a file, bring the count to MaxTiles + 1. InFirst,
            // the tile unused for longest, is dropped and reread with its new height 2, while
            // other(0) keeps its old 5.
            for (int i = 1; i <= GeoDemSource.MaxTiles - 1; i++)
                source.GetHeightValue(other(i));
            Assert.Equal(5f, source.GetHeightValue(other(0)));
            Assert.Equal(2f, source.GetHeightValue(InFirst));
        }
    }
}
