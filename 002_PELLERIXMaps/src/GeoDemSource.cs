using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using WMGeo;

namespace PELLERIX.Maps
{
    /// <summary>
    /// Heights from a local elevation model stored in the map's cache. The model is cut into the
    /// level-11 tiles of GeoDEMTile.GeoDemQuadtree, the whole globe (-180,-90)-(180,90). A tile is
    /// read once from the cache's temp files under the name given by GetTileName(tile ID),
    /// "GDEM_" and the decimal ID, and holds TileWidth x TileHeight HeightValues as little-endian
    /// 16-bit values, row by row from the north edge, each row from the west edge. Loaded tiles
    /// are kept, and the one unused for longest is dropped when more than MaxTiles are held.
    /// GetHeightValue gives the height of the grid cell holding the point. GetHeight interpolates
    /// bilinearly between the centres of the four cells around the point; at a tile's border the
    /// border cells are used. NaN means no height: no open cache, no tile stored, or a tile marked
    /// NoTile (a missing file, or one of the wrong size).
    /// </summary>
    public class GeoDemSource
    {
        public const int Level = 11;
        public const int MaxTiles = 16;

        private MapCaching _caching;
        private Dictionary<ulong, GeoDEMTile> _tiles = new Dictionary<ulong, GeoDEMTile>();

        public GeoDemSource(MapCaching caching)
        {
            _caching = caching;
        }

        public static string GetTileName(ulong tileID)
        {
            return "GDEM_" + tileID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The tile holding the point, loaded on first use; null when there is no height to read.
        /// </summary>
        private GeoDEMTile getTile(Point2D lonLat)
        {
            if (_caching == null || !_caching.IsOpen()) return null;
            ulong id = QuadTile64.getSet(GeoDEMTile.GeoDemQuadtree, lonLat, Level).getUInt();
            if (id == 0) return null;

            lock (_tiles)
            {
                GeoDEMTile tile;
                if (!_tiles.TryGetValue(id, out tile))
                {
                    tile = loadTile(id);
                    if (_tiles.Count >= MaxTiles)
                    {
                        GeoDEMTile oldest = null;
                        foreach (GeoDEMTile t in _tiles.Values)
                            if (oldest == null || t.LastUse < oldest.LastUse) oldest = t;
                        _tiles.Remove(oldest.TileID);
                    }
                    _tiles[id] = tile;
                }
                tile.LastUse = DateTime.UtcNow.Ticks;
                return tile.NoTile ? null : tile;
            }
        }

        private GeoDEMTile loadTile(ulong id)
        {
            byte[] data = _caching.getTempFile(GetTileName(id));
            if (data == null || data.Length != GeoDEMTile.TileWidth * GeoDEMTile.TileHeight * 2)
                return new GeoDEMTile(id, null, true);

            HeightValue[,] map = new HeightValue[GeoDEMTile.TileHeight, GeoDEMTile.TileWidth];
            int i = 0;
            for (int row = 0; row < GeoDEMTile.TileHeight; row++)
            {
                for (int col = 0; col < GeoDEMTile.TileWidth; col++, i += 2)
                    map[row, col] = HeightValue.Create((ushort)(data[i] | (data[i + 1] << 8)));
            }
            return new GeoDEMTile(id, map, false);
        }

        /// <summary>
        /// The point's position in the tile's grid in cells, column from the west edge and row
        /// from the north edge.
        /// </summary>
        private static void gridPosition(GeoDEMTile tile, Point2D lonLat, out double col, out double row)
        {
            Box2D box = tile.BoundingBox;
            col = (lonLat.X - box.XMin) / box.Width * GeoDEMTile.TileWidth;
            row = (box.YMin + box.Height - lonLat.Y) / box.Height * GeoDEMTile.TileHeight;
        }

        public float GetHeightValue(Point2D lonLat)
        {
            GeoDEMTile tile = getTile(lonLat);
            if (tile == null) return float.NaN;
            double col, row;
            gridPosition(tile, lonLat, out col, out row);
            int c = Math.Max(0, Math.Min((int)col, GeoDEMTile.TileWidth - 1));
            int r = Math.Max(0, Math.Min((int)row, GeoDEMTile.TileHeight - 1));
            return tile.HeightMap[r, c].Height;
        }

        public float GetHeight(Point2D lonLat)
        {
            GeoDEMTile tile = getTile(lonLat);
            if (tile == null) return float.NaN;
            double col, row;
            gridPosition(tile, lonLat, out col, out row);
            // Cell centres lie at half cells, so the four cells around the point start half a
            // cell to the west and north.
            col -= 0.5;
            row -= 0.5;
            int c0 = Math.Max(0, Math.Min((int)Math.Floor(col), GeoDEMTile.TileWidth - 2));
            int r0 = Math.Max(0, Math.Min((int)Math.Floor(row), GeoDEMTile.TileHeight - 2));
            double fc = Math.Max(0, Math.Min(col - c0, 1));
            double fr = Math.Max(0, Math.Min(row - r0, 1));
            HeightValue[,] map = tile.HeightMap;
            double top = map[r0, c0].Height * (1 - fc) + map[r0, c0 + 1].Height * fc;
            double bottom = map[r0 + 1, c0].Height * (1 - fc) + map[r0 + 1, c0 + 1].Height * fc;
            return (float)(top * (1 - fr) + bottom * fr);
        }

        public Task<float> GetHeightValueAsync(Point2D lonLat)
        {
            return Task.Run(() => GetHeightValue(lonLat));
        }

        public List<float> GetHeightValues(List<Point2D> lonLats)
        {
            List<float> result = new List<float>();
            foreach (Point2D p in lonLats)
                result.Add(GetHeightValue(p));
            return result;
        }

        public Task<List<float>> GetHeightValuesAsync(List<Point2D> lonLats)
        {
            return Task.Run(() => GetHeightValues(lonLats));
        }
    }
}
