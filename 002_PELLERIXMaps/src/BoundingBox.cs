namespace PELLERIX.Maps
{
    /// <summary>
    /// Geographic box of a location, route or coverage area, in degrees.
    /// </summary>
    public class BoundingBox
    {
        public double SouthLatitude { get; set; }
        public double WestLongitude { get; set; }
        public double NorthLatitude { get; set; }
        public double EastLongitude { get; set; }
    }
}
