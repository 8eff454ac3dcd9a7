using WMGeo;

namespace PELLERIX.Maps
{
    /// <summary>
    /// One geocoding result as RestServices fills it from any backend. Point holds X=longitude and
    /// Y=latitude. Fields the backend does not deliver stay unset.
    /// </summary>
    public class Location
    {
        public string Name { get; set; }
        public Point2D Point { get; set; }
        public BoundingBox BoundingBox { get; set; }
        public string EntityType { get; set; }
        public string AddressLine { get; set; }
        public string AdminDistrict { get; set; }
        public string AdminDistrict2 { get; set; }
        public string CountryRegion { get; set; }
        public string FormattedAddress { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string Confidence { get; set; }
        public string Suburb { get; set; }
        public string Village { get; set; }
        public string Town { get; set; }
        public string City { get; set; }
        public string Municipality { get; set; }
    }
}
