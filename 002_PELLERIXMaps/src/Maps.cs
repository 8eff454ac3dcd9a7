/*
 * Defines a packed 16-bit elevation sample and a tile holding a grid of such samples for one cell
 * of a quadtree that spans the full longitude and latitude range. The tile derives its bounding
 * box from its ID when constructed and keeps a last-use tick count that callers can update.
 */
using System;
using WMGeo;

namespace PELLERIX.Maps
{
    #region Maps LIBRARY

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    struct HeightValue
    {
        public ushort RAW;

        public static HeightValue Create(ushort v)
        {
            return new HeightValue { RAW = v };
        }

        /// <summary>
        /// The top 2 bits form Type, so it ranges 0 to 3; for example RAW 0xC1F4 shifted right by
        /// 14 gives 3.
        /// </summary>
        public byte Type { get { return (byte)(RAW >> 14); } }
        /// <summary>
        /// The low 14 bits minus 500 give Height, which spans -500 to 15883; for RAW 0xC1F4 the
        /// masked value is 0x1F4 = 500, so Height is 0.
        /// </summary>
        public short Height { get { return (short)((RAW & 0x3FFF) - 500); } }

    }

    class GeoDEMTile
    {
        public const int TileWidth = 635;
        public const int TileHeight = 318;


        public static Box2D GeoDemQuadtree = new Box2D(new Point2D(-180.0, -90.0), new Point2D(180.0, 90.0));

        HeightValue[,] _heightMap;
        ulong _tileID;
        bool _noTile;
        long _lastUse;

        WMGeo.Box2D _boundingBox;

        public GeoDEMTile(ulong tileID, HeightValue[,] heightMap, bool noTile)
        {
            _tileID = tileID; _heightMap = heightMap; _noTile = noTile;
            // Starts as the construction time in UTC ticks; later only the LastUse setter changes
            // it.
            _lastUse = DateTime.UtcNow.Ticks;

            _boundingBox = QuadTile64.getBBox(GeoDemQuadtree, new QuadTile64(tileID));
        }
        public ulong TileID
        {
            get { return _tileID; }
        }
        public HeightValue[,] HeightMap
        {
            get { return _heightMap; }
        }
        public bool NoTile
        {
            get { return _noTile; }
        }
        public long LastUse
        {
            get { return _lastUse; }
            set { _lastUse = value; }
        }
        public WMGeo.Box2D BoundingBox
        {
            get { return _boundingBox; }
        }

    }

}
#endregion Maps LIBRARY
