// Stand-in: not Bing Maps. Answers Bing Maps REST requests (Locations, Routes, Imagery/Metadata,
// Elevation/List) from places.txt, in the XML shape RestServices reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.MapServices
{
    internal static class Bing
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/search/local/ws/rest/v1";

        /// <summary>
        /// path is the part after /REST/, for example "v1/Locations" or "V1/Routes/Driving".
        /// </summary>
        public static XElement Answer(string path, Dictionary<string, string> query, string body, Places places, out int status)
        {
            string[] parts = path.Split('/');
            string resource = parts.Length > 1 ? parts[1].ToLowerInvariant() : "";
            // Any non-empty key passes here, unlike Bing Maps, which rejects keys it does not
            // know.
            if (!query.TryGetValue("key", out string key) || key == "")
            {
                status = 401;
                return Response(401, "Unauthorized", new XElement[0]);
            }
            status = 200;
            if (resource == "locations" && parts.Length > 2)
            {
                // Reverse geocoding: the nearest place to the point in the path.
                double[] ll = MapServices.ParseLatLon(parts[2]);
                return Response(200, "OK", new[] { Location(places.Nearest(ll[0], ll[1])) });
            }
            if (resource == "locations")
            {
                query.TryGetValue("q", out string q);
                int maxRes = query.TryGetValue("maxRes", out string m) ? int.Parse(m, CultureInfo.InvariantCulture) : 5;
                return Response(200, "OK", places.Find(q).Take(maxRes).Select(Location).ToArray());
            }
            if (resource == "routes")
                return Response(200, "OK", new[] { Route(query, parts.Length > 2 ? parts[2] : "Driving") });
            if (resource == "imagery" && parts.Length > 3 && parts[2].ToLowerInvariant() == "metadata")
                return Response(200, "OK", new[] { ImageryMetadata(parts[3], query, places) });
            if (resource == "elevation" && parts.Length > 2 && parts[2].ToLowerInvariant() == "list")
                return Response(200, "OK", new[] { Elevations(body, places) });
            status = 404;
            return Response(404, "Not Found", new XElement[0]);
        }

        private static XElement Response(int status, string description, XElement[] resources)
        {
            return new XElement(ns + "Response",
                new XElement(ns + "BrandLogoUri", "http://dev.virtualearth.net/Branding/logo_powered_by.png"),
                new XElement(ns + "StatusCode", status),
                new XElement(ns + "StatusDescription", description),
                new XElement(ns + "ResourceSets",
                    new XElement(ns + "ResourceSet",
                        new XElement(ns + "EstimatedTotal", resources.Length),
                        new XElement(ns + "Resources", resources))));
        }

        private static XElement Box(double south, double west, double north, double east)
        {
            return new XElement(ns + "BoundingBox",
                new XElement(ns + "SouthLatitude", south),
                new XElement(ns + "WestLongitude", west),
                new XElement(ns + "NorthLatitude", north),
                new XElement(ns + "EastLongitude", east));
        }

        private static XElement Point(double lat, double lon)
        {
            return new XElement(ns + "Point", new XElement(ns + "Latitude", lat), new XElement(ns + "Longitude", lon));
        }

        /// <summary>
        /// Every location gets a box 0.005 degrees to each side of its point and a Confidence of
        /// High, whereas Bing Maps gives the entity's own extent and a High, Medium or Low
        /// confidence.
        /// </summary>
        private static XElement Location(Place p)
        {
            return new XElement(ns + "Location",
                new XElement(ns + "Name", p.Name),
                Point(p.Latitude, p.Longitude),
                Box(p.Latitude - 0.005, p.Longitude - 0.005, p.Latitude + 0.005, p.Longitude + 0.005),
                new XElement(ns + "EntityType", p.Road != "" ? "Address" : "PopulatedPlace"),
                new XElement(ns + "Address",
                    MapServices.Optional(ns + "AddressLine", (p.Road + " " + p.HouseNumber).Trim()),
                    MapServices.Optional(ns + "AdminDistrict", p.State),
                    MapServices.Optional(ns + "AdminDistrict2", p.County),
                    MapServices.Optional(ns + "CountryRegion", p.Country),
                    MapServices.Optional(ns + "FormattedAddress", p.Address),
                    MapServices.Optional(ns + "Locality", p.Locality),
                    MapServices.Optional(ns + "PostalCode", p.PostCode)),
                new XElement(ns + "Confidence", "High"));
        }

        /// <summary>
        /// No routing engine: the route is the straight line from wp.0 to wp.1, its distance the
        /// great-circle distance in km, its duration that distance at 5 km/h walking or 50 km/h
        /// driving.
        /// </summary>
        private static XElement Route(Dictionary<string, string> query, string pathMode)
        {
            double[] a = MapServices.ParseLatLon(query["wp.0"]);
            double[] b = MapServices.ParseLatLon(query["wp.1"]);
            string mode = query.TryGetValue("travelMode", out string t) ? t : pathMode;
            double km = Places.Distance(a[0], a[1], b[0], b[1]);
            int seconds = (int)Math.Round(km / (mode.ToLowerInvariant() == "walking" ? 5.0 : 50.0) * 3600);
            // TravelDurationTraffic repeats the plain duration, unlike Bing Maps, which takes
            // traffic into it; the route path holds only the two waypoints.
            return new XElement(ns + "Route",
                new XElement(ns + "Id", Guid.NewGuid().ToString()),
                Box(Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[0], b[0]), Math.Max(a[1], b[1])),
                new XElement(ns + "DistanceUnit", "Kilometer"),
                new XElement(ns + "DurationUnit", "Second"),
                new XElement(ns + "TravelDistance", km),
                new XElement(ns + "TravelDuration", seconds),
                new XElement(ns + "TravelDurationTraffic", seconds),
                new XElement(ns + "RoutePath",
                    new XElement(ns + "Line", Point(a[0], a[1]), Point(b[0], b[1]))));
        }

        /// <summary>
        /// Metadata of the requested style: a tile address template with the style and culture
        /// in it, and with include=ImageryProviders one provider covering the places file.
        /// </summary>
        private static XElement ImageryMetadata(string style, Dictionary<string, string> query, Places places)
        {
            query.TryGetValue("c", out string culture);
            bool aerial = style.StartsWith("Aerial", StringComparison.OrdinalIgnoreCase) || style.StartsWith("Birdseye", StringComparison.OrdinalIgnoreCase);
            int zoomMax = aerial ? 20 : 21;
            XElement result = new XElement(ns + "ImageryMetadata",
                new XElement(ns + "ImageUrl", "http://{subdomain}.tiles.virtualearth.net/tiles/" + style + "/{quadkey}?mkt=" + culture),
                new XElement(ns + "ImageUrlSubdomains", new[] { "t0", "t1", "t2", "t3" }.Select(s => new XElement(ns + "string", s))),
                new XElement(ns + "ImageWidth", 256),
                new XElement(ns + "ImageHeight", 256),
                new XElement(ns + "ZoomMin", 1),
                new XElement(ns + "ZoomMax", zoomMax));
            // The single provider has a fixed attribution text and covers the extent of the places
            // file, whereas Bing Maps lists its own imagery providers with their own coverage
            // areas.
            if (query.TryGetValue("include", out string include) && include == "ImageryProviders")
                result.Add(new XElement(ns + "ImageryProvider",
                    new XElement(ns + "Attribution", "Places file of the local map services stand-in"),
                    new XElement(ns + "CoverageArea",
                        new XElement(ns + "ZoomMin", 1),
                        new XElement(ns + "ZoomMax", zoomMax),
                        Box(places.All.Min(p => p.Latitude), places.All.Min(p => p.Longitude),
                            places.All.Max(p => p.Latitude), places.All.Max(p => p.Longitude)))));
            return result;
        }

        /// <summary>
        /// body is "points=lat,lon,lat,lon,..."; each point gets the height of its nearest place.
        /// </summary>
        private static XElement Elevations(string body, Places places)
        {
            string[] f = body.Substring(body.IndexOf('=') + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<XElement> heights = new List<XElement>();
            for (int i = 0; i + 1 < f.Length; i += 2)
            {
                double[] ll = MapServices.ParseLatLon(f[i] + "," + f[i + 1]);
                heights.Add(new XElement(ns + "int", places.Nearest(ll[0], ll[1]).Elevation));
            }
            return new XElement(ns + "ElevationData", new XElement(ns + "Elevations", heights));
        }
    }
}
