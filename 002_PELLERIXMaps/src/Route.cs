namespace PELLERIX.Maps
{
    /// <summary>
    /// A calculated route with its units as the service names them.
    /// </summary>
    public class Route
    {
        public string Id { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public string DistanceUnit { get; set; }
        public string DurationUnit { get; set; }
        public double TravelDistance { get; set; }
        public int TravelDuration { get; set; }
        public int TravelDurationTraffic { get; set; }
        public RoutePath RoutePath { get; set; }
    }
}
