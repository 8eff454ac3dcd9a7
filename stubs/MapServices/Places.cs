// Stand-in: not a map service. The places file the local replacement of the map services
// (MapServices.cs) answers from: lookup by query words, nearest place, great-circle distance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Stubs.MapServices
{
    /// <summary>
    /// One line of places.txt.
    /// </summary>
    public class Place
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Road { get; set; }
        public string HouseNumber { get; set; }
        public string PostCode { get; set; }
        public string Locality { get; set; }
        /// <summary>city, town or village.</summary>
        public string LocalityKind { get; set; }
        public string County { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public int Elevation { get; set; }

        /// <summary>
        /// "road number, postcode locality, country", leaving out missing parts.
        /// </summary>
        public string Address
        {
            get
            {
                string street = (Road + " " + HouseNumber).Trim();
                string town = (PostCode + " " + Locality).Trim();
                return string.Join(", ", new[] { street, town, Country }.Where(s => s != ""));
            }
        }
    }

    public class Places
    {
        private readonly List<Place> _places = new List<Place>();

        public IReadOnlyList<Place> All
        {
            get { return _places; }
        }

        public static Places Load(string fname)
        {
            Places result = new Places();
            foreach (string line in File.ReadAllLines(fname))
            {
                if (line.Trim() == "" || line.StartsWith("#"))
                    continue;
                string[] f = line.Split('|');
                result._places.Add(new Place
                {
                    Name = f[0], Latitude = double.Parse(f[1], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(f[2], CultureInfo.InvariantCulture), Road = f[3], HouseNumber = f[4],
                    PostCode = f[5], Locality = f[6], LocalityKind = f[7], County = f[8], State = f[9], Country = f[10],
                    Elevation = int.Parse(f[11], CultureInfo.InvariantCulture)
                });
            }
            return result;
        }

        /// <summary>
        /// Places holding every word of the query (case-insensitive) in their name or address
        /// parts. A query without words matches nothing.
        /// </summary>
        public List<Place> Find(string query)
        {
            string[] words = (query ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return new List<Place>();
            return _places.Where(p =>
            {
                string text = string.Join(" ", p.Name, p.Road, p.HouseNumber, p.PostCode, p.Locality, p.County, p.State, p.Country);
                return words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
            }).ToList();
        }

        public Place Nearest(double lat, double lon)
        {
            return _places.OrderBy(p => Distance(lat, lon, p.Latitude, p.Longitude)).First();
        }

        /// <summary>
        /// Great-circle distance in kilometres (haversine, mean earth radius 6371 km).
        /// </summary>
        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double rad = Math.PI / 180;
            double dLat = (lat2 - lat1) * rad;
            double dLon = (lon2 - lon1) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
