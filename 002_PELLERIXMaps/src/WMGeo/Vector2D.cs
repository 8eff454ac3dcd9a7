using System;

namespace WMGeo
{
    public struct Vector2D
    {
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        /// <summary>
        /// The length; in metres when the vector is a difference of UTM points.
        /// </summary>
        public double getNorm()
        {
            return Math.Sqrt(X * X + Y * Y);
        }

        public Vector2D getNormalized()
        {
            double len = getNorm();
            return new Vector2D(X / len, Y / len);
        }

        public static Vector2D operator *(Vector2D v, double f)
        {
            return new Vector2D(v.X * f, v.Y * f);
        }
    }
}
