using System;
using System.Globalization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public class Coordinate
    {
        public Coordinate()
        {
            X = 0.0;
            Y = 0.0;
        }

        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Coordinate(String geostring)
        {
            Coordinate c = fromString(geostring);
            X = c.X;
            Y = c.Y;
        }

        /// <summary>
        /// Accepts X from -180 to 180 inclusive and Y from -90 up to but not including 90.
        /// </summary>
        public bool Valid { get { return X >= -180 && X <= 180 && Y >= -90 && Y < 90; } }


        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// XOR of the two hashes, so swapped values such as (1, 2) and (2, 1) get the same hash;
        /// Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Coordinate)) return false;
            return Equals((Coordinate)obj);
        }

        public bool Equals(Coordinate other)
        {
            return ((X == other.X) && (Y == other.Y));
        }

        /// <summary>
        /// Seven decimals, Y first: X 9.7 and Y 47.5 give "47.5000000 / 9.7000000" in the invariant
        /// culture.
        /// </summary>
        public string Str(bool uselocal = false)
        {
            if (uselocal == true)
                return Y.ToString("F7") + " / " + X.ToString("F7");
            else
                return Y.ToString("F7", CultureInfo.InvariantCulture) + " / " + X.ToString("F7", CultureInfo.InvariantCulture);
        }


        public static implicit operator Coordinate(string geostring)
        {
            return new Coordinate(geostring);
        }

        public static implicit operator string(Coordinate coord)
        {
            return coord.Y.ToString("F7") + " / " + coord.X.ToString("F7");
        }

        /// <summary>
        /// Text before the first "/" becomes Y and text after it becomes X, so "47.5 / 9.7" gives Y
        /// 47.5 and X 9.7 when the current culture uses a point as decimal separator. With no "/",
        /// or one at position 0, the result stays at 0, 0; a null string or an unparsable part
        /// throws.
        /// </summary>
        private Coordinate fromString(String geostring)
        {
            Coordinate result = new Coordinate();
            int pos = geostring.IndexOf("/");
            if (pos > 0)
            {
                String p1 = geostring.Substring(0, pos);
                String p2 = geostring.Substring(pos + 1);
                result.Y = Convert.ToDouble(p1);
                result.X = Convert.ToDouble(p2);
            }
            return result;
        }

        public override string ToString()
        {
            return Str();
        }

        /// <summary>
        /// Comma-separated, Y first, with invariant formatting regardless of the current culture.
        /// </summary>
        public string GoogleCoord
        {
            get
            {
                return Y.ToString("F7", CultureInfo.InvariantCulture) + ", " + X.ToString("F7", CultureInfo.InvariantCulture);
            }
        }

        public string DisplayCoord
        {
            get
            {
                return Str(true);
            }
            // Parses with the same rules as the string constructor and overwrites both values.
            set
            {
                Coordinate c = fromString(value);
                X = c.X;
                Y = c.Y;
            }
        }
    }
}
