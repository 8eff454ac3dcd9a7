using System;
using System.Globalization;
using System.Text;

namespace WMGeo
{
    /// <summary>
    /// A tile of a quadtree over a root box, packed in a ulong: a leading 1 bit followed by two
    /// bits per level, one Bing quadkey digit each (0 top-left, 1 top-right, 2 bottom-left,
    /// 3 bottom-right). The root is 1 (level 0), quadkey "213" is binary 1 10 01 11, and 0 is no
    /// tile. 64 bits hold up to level 31.
    /// </summary>
    public struct QuadTile64
    {
        private ulong _id;

        public QuadTile64(ulong id)
        {
            _id = id;
        }

        public ulong getUInt()
        {
            return _id;
        }

        public void setUInt(ulong id)
        {
            _id = id;
        }

        public QuadTile64 getParent()
        {
            return new QuadTile64(_id >> 2);
        }

        public int getLevel()
        {
            int level = 0;
            for (ulong id = _id; id > 1; id >>= 2)
            {
                level++;
            }
            return level;
        }

        /// <summary>
        /// The index of this tile in its parent, the last quadkey digit.
        /// </summary>
        public byte getNum()
        {
            return (byte)(_id & 3);
        }

        /// <summary>
        /// The Bing quadkey, one digit per level from the top.
        /// </summary>
        public string getName()
        {
            StringBuilder sb = new StringBuilder();
            for (ulong id = _id; id > 1; id >>= 2)
            {
                sb.Insert(0, (char)('0' + (int)(id & 3)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Column x (from the left) and row y (from the top) of the tile at its level.
        /// </summary>
        private void getXY(out int x, out int y)
        {
            x = 0;
            y = 0;
            int bit = 0;
            for (ulong id = _id; id > 1; id >>= 2)
            {
                x |= (int)(id & 1) << bit;
                y |= (int)((id >> 1) & 1) << bit;
                bit++;
            }
        }

        private static QuadTile64 fromXY(int x, int y, int level)
        {
            ulong id = 1;
            for (int bit = level - 1; bit >= 0; bit--)
            {
                id = (id << 2) | (uint)(((x >> bit) & 1) | (((y >> bit) & 1) << 1));
            }
            return new QuadTile64(id);
        }

        /// <summary>
        /// The bounds of the tile cut from root. The y axis points up, so row 0 is at root.YMax.
        /// </summary>
        public static Box2D getBBox(Box2D root, QuadTile64 tile)
        {
            int x, y;
            tile.getXY(out x, out y);
            double n = Math.Pow(2, tile.getLevel());
            double w = root.Width / n;
            double h = root.Height / n;
            return new Box2D(new Point2D(root.XMin + x * w, root.YMax - (y + 1) * h), new Point2D(root.XMin + (x + 1) * w, root.YMax - y * h));
        }

        /// <summary>
        /// The tile at level that holds p, or the empty tile (0) when p lies outside root.
        /// </summary>
        public static QuadTile64 getSet(Box2D root, Point2D p, int level)
        {
            if (p.X < root.XMin || p.X > root.XMax || p.Y < root.YMin || p.Y > root.YMax)
            {
                return new QuadTile64();
            }
            int n = 1 << level;
            // A point on the right or bottom edge of root belongs to the last column or row.
            int x = Math.Min((int)((p.X - root.XMin) / root.Width * n), n - 1);
            int y = Math.Min((int)((root.YMax - p.Y) / root.Height * n), n - 1);
            return fromXY(x, y, level);
        }

        public static ulong convertBing2ID(string quadKey)
        {
            ulong id = 1;
            foreach (char c in quadKey)
            {
                id = (id << 2) | (uint)(c - '0');
            }
            return id;
        }

        /// <summary>
        /// The tile as "z/x/y" text, the path order of tile servers: level, column from the left,
        /// row from the top.
        /// </summary>
        public static string getMMStringFromID(ulong id)
        {
            QuadTile64 q = new QuadTile64(id);
            int x, y;
            q.getXY(out x, out y);
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", q.getLevel(), x, y);
        }

        public static void convertMM2XYZ(string mm, out int x, out int y, out int level)
        {
            string[] parts = mm.Split('/');
            level = int.Parse(parts[0], CultureInfo.InvariantCulture);
            x = int.Parse(parts[1], CultureInfo.InvariantCulture);
            y = int.Parse(parts[2], CultureInfo.InvariantCulture);
        }
    }
}
