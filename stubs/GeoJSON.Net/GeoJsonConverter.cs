// Stand-in for the GeoJSON.Net package (not served by the package registry): the Json.NET converter that gives
// Point, MultiPoint, LineString, Feature and FeatureCollection their standard GeoJSON form (RFC 7946).
// Reading JSON of another GeoJSON type than the one asked for throws a JsonSerializationException.
using System;
using System.Linq;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net
{
    internal class GeoJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IGeometryObject).IsAssignableFrom(objectType) || objectType == typeof(Feature.Feature) || objectType == typeof(FeatureCollection);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ToToken(value, serializer).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            object value = FromToken(token);
            if (value != null && !objectType.IsInstanceOfType(value))
            {
                throw new JsonSerializationException("GeoJSON type " + (string)token["type"] + " is not a " + objectType.Name);
            }
            return value;
        }

        private static JToken ToToken(object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case Geometry.Point p:
                    return NewGeometry("Point", ToArray(p.Coordinates));
                case MultiPoint mp:
                    return NewGeometry("MultiPoint", new JArray(mp.Coordinates.Select(p => ToArray(p.Coordinates))));
                case LineString ls:
                    return NewGeometry("LineString", new JArray(ls.Coordinates.Select(ToArray)));
                case Feature.Feature f:
                    return new JObject
                    {
                        { "type", "Feature" },
                        { "geometry", ToToken(f.Geometry, serializer) },
                        { "properties", JObject.FromObject(f.Properties, serializer) }
                    };
                case FeatureCollection fc:
                    return new JObject
                    {
                        { "type", "FeatureCollection" },
                        { "features", new JArray(fc.Features.Select(f => ToToken(f, serializer))) }
                    };
            }
            throw new JsonSerializationException("Cannot write " + value.GetType().Name + " as GeoJSON");
        }

        private static JObject NewGeometry(string type, JArray coordinates)
        {
            return new JObject { { "type", type }, { "coordinates", coordinates } };
        }

        private static JArray ToArray(IPosition position)
        {
            JArray a = new JArray(position.Longitude, position.Latitude);
            if (position.Altitude.HasValue)
            {
                a.Add(position.Altitude.Value);
            }
            return a;
        }

        private static IPosition ToPosition(JToken coordinates)
        {
            double? altitude = coordinates.Count() > 2 ? coordinates[2].Value<double?>() : null;
            return new Position(coordinates[1].Value<double>(), coordinates[0].Value<double>(), altitude);
        }

        private static object FromToken(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            string type = (string)token["type"];
            JToken coordinates = token["coordinates"];
            switch (type)
            {
                case "Point":
                    return new Geometry.Point(ToPosition(coordinates));
                case "MultiPoint":
                    return new MultiPoint(coordinates.Select(c => new Geometry.Point(ToPosition(c))));
                case "LineString":
                    return new LineString(coordinates.Select(ToPosition));
                case "Feature":
                    Feature.Feature f = new Feature.Feature((IGeometryObject)FromToken(token["geometry"]));
                    if (token["properties"] is JObject properties)
                    {
                        foreach (JProperty property in properties.Properties())
                        {
                            f.Properties[property.Name] = property.Value is JValue v ? v.Value : property.Value;
                        }
                    }
                    return f;
                case "FeatureCollection":
                    FeatureCollection fc = new FeatureCollection();
                    foreach (JToken feature in (JArray)token["features"])
                    {
                        fc.Features.Add((Feature.Feature)FromToken(feature));
                    }
                    return fc;
            }
            // Polygon, MultiLineString, MultiPolygon and GeometryCollection end here with an
            // exception, whereas the GeoJSON.Net package reads all of them.
            throw new JsonSerializationException("Unsupported GeoJSON type " + type);
        }
    }
}
