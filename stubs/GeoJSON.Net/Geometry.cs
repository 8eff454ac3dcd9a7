// Stand-in for the GeoJSON.Net package (not served by the package registry). Written from the calls in
// 002_PELLERIXMaps, with only the members those make. Json.NET reads and writes these types as standard
// GeoJSON through GeoJsonConverter: coordinates are [longitude, latitude] or [longitude, latitude, altitude].
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        Point,
        MultiPoint,
        LineString
    }
}

namespace GeoJSON.Net.Geometry
{
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    public interface IPosition
    {
        double Latitude { get; }
        double Longitude { get; }
        double? Altitude { get; }
    }

    /// <summary>
    /// Takes latitude first, but is written as [longitude, latitude, altitude].
    /// </summary>
    public class Position : IPosition
    {
        public Position(double latitude, double longitude, double? altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double? Altitude { get; }
    }

    [JsonConverter(typeof(GeoJsonConverter))]
    public class Point : IGeometryObject
    {
        public Point(IPosition coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Point;
        public IPosition Coordinates { get; }
    }

    [JsonConverter(typeof(GeoJsonConverter))]
    public class MultiPoint : IGeometryObject
    {
        public MultiPoint(IEnumerable<Point> points)
        {
            Coordinates = new ReadOnlyCollection<Point>(points.ToList());
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.MultiPoint;
        public ReadOnlyCollection<Point> Coordinates { get; }
    }

    [JsonConverter(typeof(GeoJsonConverter))]
    public class LineString : IGeometryObject
    {
        public LineString(IEnumerable<IPosition> coordinates)
        {
            Coordinates = new ReadOnlyCollection<IPosition>(coordinates.ToList());
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.LineString;
        public ReadOnlyCollection<IPosition> Coordinates { get; }
    }
}
