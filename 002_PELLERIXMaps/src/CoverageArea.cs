namespace PELLERIX.Maps
{
    /// <summary>
    /// An area and zoom range served by an imagery provider.
    /// </summary>
    public class CoverageArea
    {
        public int ZoomMin { get; set; }
        public int ZoomMax { get; set; }
        public BoundingBox BoundingBox { get; set; }
    }
}
