// Stand-in: not MapQuest. Answers MapQuest geocoding requests (address, reverse) from
// places.txt, in the XML shape RestServices reads.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.MapServices
{
    internal static class MapQuest
    {
        /// <summary>
        /// path is the part after /geocoding/v1/: "address" or "reverse".
        /// </summary>
        public static XElement Answer(string path, Dictionary<string, string> query, Places places, out int status)
        {
            // Any non-empty key is accepted, unlike MapQuest, which checks it against an account.
            if (!query.TryGetValue("key", out string key) || key == "")
            {
                status = 401;
                return null;
            }
            query.TryGetValue("location", out string location);
            List<Place> found;
            if (path == "address")
                found = places.Find(location);
            else if (path == "reverse")
            {
                double[] ll = MapServices.ParseLatLon(location);
                found = new List<Place> { places.Nearest(ll[0], ll[1]) };
            }
            else
            {
                status = 404;
                return null;
            }
            status = 200;
            return new XElement("response",
                new XElement("info", new XElement("statusCode", 0), new XElement("messages")),
                new XElement("results",
                    new XElement("result",
                        new XElement("providedLocation", new XElement("location", location)),
                        new XElement("locations", found.Select(Location)))));
        }

        /// <summary>
        /// The location has no geocodeQuality or geocodeQualityCode elements, which MapQuest
        /// results include.
        /// </summary>
        private static XElement Location(Place p)
        {
            return new XElement("location",
                new XElement("street", (p.Road + " " + p.HouseNumber).Trim()),
                new XElement("adminArea5", new XAttribute("type", "City"), p.Locality),
                new XElement("adminArea4", new XAttribute("type", "County"), p.County),
                new XElement("adminArea3", new XAttribute("type", "State"), p.State),
                new XElement("adminArea1", new XAttribute("type", "Country"), p.Country),
                new XElement("postalCode", p.PostCode),
                new XElement("latLng", new XElement("lat", p.Latitude), new XElement("lng", p.Longitude)));
        }
    }
}
