// Stand-in for the GeoJSON.Net package (not served by the package registry). Written from the calls in
// 002_PELLERIXMaps, with only the members those make; serialised as standard GeoJSON by GeoJsonConverter.
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace GeoJSON.Net.Feature
{
    [JsonConverter(typeof(GeoJsonConverter))]
    public class Feature
    {
        public Feature(IGeometryObject geometry)
        {
            Geometry = geometry;
        }

        public IGeometryObject Geometry { get; }
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    [JsonConverter(typeof(GeoJsonConverter))]
    public class FeatureCollection
    {
        public List<Feature> Features { get; } = new List<Feature>();
    }
}
