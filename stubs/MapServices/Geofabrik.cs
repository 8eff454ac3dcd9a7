// Stand-in: not Geofabrik. Answers Geofabrik (Nominatim-style) search and reverse requests from
// places.txt, in the XML shape RestServices reads.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.MapServices
{
    internal static class Geofabrik
    {
        /// <summary>
        /// path is the part after the base address: "{key}/search" or "{key}/reverse".
        /// </summary>
        public static XElement Answer(string path, Dictionary<string, string> query, Places places, out int status)
        {
            string[] parts = path.Split('/');
            // Any non-empty first path segment counts as the key, and no key is checked.
            if (parts.Length < 2 || parts[0] == "")
            {
                status = 401;
                return null;
            }
            status = 200;
            if (parts[1] == "search")
            {
                query.TryGetValue("q", out string q);
                // The result count is not capped here, unlike Nominatim search, which by default
                // returns at most ten results.
                return new XElement("searchresults", new XAttribute("querystring", q ?? ""),
                    places.Find(q).Select(p => new XElement("place",
                        new XAttribute("lat", p.Latitude), new XAttribute("lon", p.Longitude),
                        new XAttribute("display_name", DisplayName(p)), AddressParts(p))));
            }
            if (parts[1] == "reverse")
            {
                Place p = places.Nearest(double.Parse(query["lat"], System.Globalization.CultureInfo.InvariantCulture),
                    double.Parse(query["lon"], System.Globalization.CultureInfo.InvariantCulture));
                return new XElement("reversegeocode",
                    new XElement("result", new XAttribute("lat", p.Latitude), new XAttribute("lon", p.Longitude), DisplayName(p)),
                    new XElement("addressparts", AddressParts(p)));
            }
            status = 404;
            return null;
        }

        private static string DisplayName(Place p)
        {
            return string.Join(", ", new[] { p.Name, p.HouseNumber, p.Road, p.Locality, p.County, p.State, p.PostCode, p.Country }
                .Where(s => s != ""));
        }

        /// <summary>
        /// The locality goes under the element of its kind (city, town or village).
        /// </summary>
        private static XElement[] AddressParts(Place p)
        {
            return new[] {
                MapServices.Optional("road", p.Road),
                MapServices.Optional("house_number", p.HouseNumber),
                MapServices.Optional(p.LocalityKind, p.Locality),
                MapServices.Optional("county", p.County),
                MapServices.Optional("state", p.State),
                MapServices.Optional("postcode", p.PostCode),
                MapServices.Optional("country", p.Country) };
        }
    }
}
