using System;

namespace WMGeo
{
    /// <summary>
    /// An axis-aligned box. The corners are public read/write so that XmlSerializer can save and
    /// load it (LayerImageryProviderCoverage.CoverageArea).
    /// </summary>
    public struct Box2D
    {
        /// <summary>
        /// An empty box: min is +infinity and max is -infinity, so the first expand sets both.
        /// </summary>
        public Box2D()
        {
            XMin = double.PositiveInfinity;
            YMin = double.PositiveInfinity;
            XMax = double.NegativeInfinity;
            YMax = double.NegativeInfinity;
        }

        public Box2D(Point2D min, Point2D max)
        {
            XMin = min.X;
            YMin = min.Y;
            XMax = max.X;
            YMax = max.Y;
        }

        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }

        public double Width
        {
            get { return XMax - XMin; }
        }

        public double Height
        {
            get { return YMax - YMin; }
        }

        public void expand(Point2D p)
        {
            XMin = Math.Min(XMin, p.X);
            YMin = Math.Min(YMin, p.Y);
            XMax = Math.Max(XMax, p.X);
            YMax = Math.Max(YMax, p.Y);
        }

        public void expand(Box2D b)
        {
            expand(new Point2D(b.XMin, b.YMin));
            expand(new Point2D(b.XMax, b.YMax));
        }
    }
}
