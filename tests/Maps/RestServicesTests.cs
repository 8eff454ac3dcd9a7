/*
 * Runs the geocoding, reverse geocoding, routing, imagery and elevation calls of RestServices
 * against a local service that MapServicesFixture starts once. Most calls are checked in three
 * forms: blocking, Task-returning, and with a callback whose result a TaskCompletionSource turns
 * into an awaitable task. Key switches RestServices.Backend before returning the key, so each call
 * uses the backend named in the Key call inside its own argument list. An empty key makes the
 * service refuse the request, and the calls then return an empty list, null or false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELLERIX.Maps;
using Stubs.MapServices;
using WMGeo;
using Xunit;

namespace PELLERIX.Tests.Maps
{
    /// <summary>Starts the local map services stand-in (stubs/MapServices) once for the class.</summary>
    public class MapServicesFixture
    {
        /// <summary>
        /// xUnit builds this once for each test class that declares IClassFixture of it, and shares
        /// it across that class's tests.
        /// </summary>
        public MapServicesFixture()
        {
            MapServices.Start();
        }
    }

    /// <summary>
    /// RestServices against the stand-in, which answers from stubs/MapServices/places.txt. All
    /// tests sit in this one class because RestServices.Backend is process-wide.
    /// </summary>
    public class RestServicesTests : IClassFixture<MapServicesFixture>
    {
        static readonly Point2D Zurich = new Point2D(8.5403, 47.3779);
        static readonly Point2D Bern = new Point2D(7.4441, 46.9468);

        // Map, which holds the keys RestServices.CurrentBackendKey reads, is a WPF control and
        // does not load under Mono, so the tests hand the services a key themselves.
        static string Key(RestServiceBackend backend)
        {
            // This sets process-wide state as a side effect, and each call site passes Key(...) so
            // the backend is set just before its request.
            RestServices.Backend = backend;
            return "test-key";
        }

        [Theory]
        [InlineData(RestServiceBackend.rsbBing, "Marienplatz")]
        [InlineData(RestServiceBackend.rsbMapQuest, "Marienplatz 1, 80331 Munich, Germany")]
        [InlineData(RestServiceBackend.rsbGeofabrik, "Marienplatz, 1, Marienplatz, Munich, Upper Bavaria, Bavaria, 80331, Germany")]
        public async Task GeocodeFindsThePlaceWithEachBackendInEveryForm(RestServiceBackend backend, string name)
        {
            // The same place comes back under a different name for each backend, while the address
            // parts match; only rsbMapQuest leaves AdminDistrict2 null.
            var found = RestServices.Geocode(Key(backend), "de-DE", "Marienplatz Munich");
            Location loc = Assert.Single(found);
            Assert.Equal(name, loc.Name);
            Assert.Equal(11.5755, loc.Point.X, 6);
            Assert.Equal(48.1374, loc.Point.Y, 6);
            Assert.Equal("Marienplatz 1", loc.AddressLine);
            Assert.Equal("Munich", loc.Locality);
            Assert.Equal("80331", loc.PostalCode);
            Assert.Equal("Bavaria", loc.AdminDistrict);
            Assert.Equal(backend == RestServiceBackend.rsbMapQuest ? null : "Upper Bavaria", loc.AdminDistrict2);
            Assert.Equal("Germany", loc.CountryRegion);

            Assert.Equal(name, Assert.Single(await RestServices.GeocodeAsync2(Key(backend), "de-DE", "Marienplatz Munich")).Name);

            // The callback hands back the state object given to GeocodeAsync, unchanged, together
            // with the result list.
            var done = new TaskCompletionSource<Tuple<object, List<Location>>>();
            RestServices.GeocodeAsync(Key(backend), "de-DE", "Marienplatz Munich", "state",
                (state, result) => done.SetResult(Tuple.Create(state, result)));
            var queued = await done.Task;
            Assert.Equal("state", queued.Item1);
            Assert.Equal(name, Assert.Single(queued.Item2).Name);
        }

        [Theory]
        [InlineData(RestServiceBackend.rsbBing)]
        [InlineData(RestServiceBackend.rsbMapQuest)]
        [InlineData(RestServiceBackend.rsbGeofabrik)]
        public async Task ReverseGeocodeGivesTheNearestPlaceWithEachBackendInEveryForm(RestServiceBackend backend)
        {
            Point2D nearBern = new Point2D(7.45, 46.95);
            // The query point lies near Bern, and the result carries the nearest place's stored
            // coordinates rather than the query point.
            Location loc = RestServices.ReverseGeocode(Key(backend), "de-DE", nearBern);
            Assert.Equal("Bern", loc.Locality);
            Assert.Equal("Bundesplatz 3", loc.AddressLine);
            Assert.Equal(Bern.X, loc.Point.X, 6);
            Assert.Equal(Bern.Y, loc.Point.Y, 6);

            Assert.Equal("Bern", (await RestServices.ReverseGeocodeAsync2(Key(backend), "de-DE", nearBern)).Locality);

            var done = new TaskCompletionSource<Location>();
            RestServices.ReverseGeocodeAsync(Key(backend), "de-DE", nearBern, null, (state, result) => done.SetResult(result));
            Assert.Equal("Bern", (await done.Task).Locality);
        }

        [Theory]
        [InlineData("Brienz Station", "Hauptstrasse", "Brienz", null, null)]
        [InlineData("Garmisch Station", "Bahnhofstrasse 1", null, "Garmisch-Partenkirchen", null)]
        [InlineData("Golden Roof", "Herzog-Friedrich-Strasse 15", null, null, "Innsbruck")]
        public void GeofabrikTakesLocalityFromVillageTownOrCityAndRoadWithOrWithoutNumber(string query, string addressLine,
            string village, string town, string city)
        {
            // Locality is the first of village, town and city that is set. The other two stay
            // null, and so does Municipality.
            Location loc = Assert.Single(RestServices.Geocode(Key(RestServiceBackend.rsbGeofabrik), "", query));
            Assert.Equal(addressLine, loc.AddressLine);
            Assert.Equal(village ?? town ?? city, loc.Locality);
            Assert.Equal(village, loc.Village);
            Assert.Equal(town, loc.Town);
            Assert.Equal(city, loc.City);
            Assert.Null(loc.Municipality);
        }

        [Theory]
        [InlineData(RestServiceBackend.rsbBing)]
        [InlineData(RestServiceBackend.rsbMapQuest)]
        [InlineData(RestServiceBackend.rsbGeofabrik)]
        public void UnknownPlaceGivesAnEmptyListAndARefusedRequestNothing(RestServiceBackend backend)
        {
            Assert.Empty(RestServices.Geocode(Key(backend), "de-DE", "Atlantis"));
            // Without a key the service answers 401.
            Assert.Empty(RestServices.Geocode("", "de-DE", "Marienplatz"));
            // Reverse geocoding with no key gives null instead of a location.
            Assert.Null(RestServices.ReverseGeocode("", "de-DE", Bern));
        }

        [Fact]
        public async Task CalculateRouteIsTheStraightLineWithBingOnly()
        {
            // Only rsbBing returns a route, and it is a straight line between the two points. Its
            // path has exactly two points, and its box runs from Bern's latitude in the south to
            // Zurich's longitude in the east.
            Route route = RestServices.CalculateRoute(Key(RestServiceBackend.rsbBing), "de-DE", Zurich, Bern, false, true);
            // Great-circle distance Zurich - Bern.
            Assert.Equal(95.74, route.TravelDistance, 2);
            Assert.Equal("Kilometer", route.DistanceUnit);
            // Duration is the distance at 50 km/h, in seconds: 95.74 / 50 × 3600 = 6893.28,
            // rounded to 6893.
            Assert.Equal((int)Math.Round(route.TravelDistance / 50 * 3600), route.TravelDuration);
            Assert.Equal(2, route.RoutePath.Line.Count);
            Assert.Equal(Zurich.X, route.RoutePath.Line[0].X, 6);
            Assert.Equal(Zurich.Y, route.RoutePath.Line[0].Y, 6);
            Assert.Equal(Bern.X, route.RoutePath.Line[1].X, 6);
            Assert.Equal(Bern.Y, route.BoundingBox.SouthLatitude, 6);
            Assert.Equal(Zurich.X, route.BoundingBox.EastLongitude, 6);

            Route walking = await RestServices.CalculateRouteAsync2(Key(RestServiceBackend.rsbBing), "de-DE", Zurich, Bern, true, false);
            // With the first flag set, the trip takes ten times as long, to within 10 seconds.
            Assert.Equal(route.TravelDuration * 10, walking.TravelDuration, 10.0);

            var done = new TaskCompletionSource<Route>();
            RestServices.CalculateRouteAsync(Key(RestServiceBackend.rsbBing), "de-DE", Zurich, Bern, false, false, null,
                (state, result) => done.SetResult(result));
            Assert.Equal(route.TravelDistance, (await done.Task).TravelDistance);

            Assert.Null(RestServices.CalculateRoute("", "de-DE", Zurich, Bern, false, false));
            // With rsbMapQuest selected there is no route, so the result is null.
            Assert.Null(RestServices.CalculateRoute(Key(RestServiceBackend.rsbMapQuest), "de-DE", Zurich, Bern, false, false));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ImageryMetadataIsBuiltFromStyleAndCulture(bool providers)
        {
            // The last argument decides whether provider coverage is requested. Without it
            // ImageryProviders is null; with it, one provider with one coverage area comes back.
            ImageryMetadata meta = RestServices.GetImageryMetadata("bing-key", "de-DE", MapStyle.Road.ToString(), providers);
            Assert.Contains("/Road/{quadkey}", meta.ImageUrl);
            Assert.Contains("de-DE", meta.ImageUrl);
            Assert.Equal(new[] { "t0", "t1", "t2", "t3" }, meta.ImageUrlSubdomains);
            Assert.Equal(256, meta.ImageWidth);
            Assert.Equal(21, meta.ZoomMax);
            Assert.EndsWith(".png", meta.BrandLogoUri);
            if (providers)
            {
                CoverageArea area = Assert.Single(Assert.Single(meta.ImageryProviders).CoverageAreas);
                Assert.Equal(21, area.ZoomMax);
                Assert.Equal(46.0207, area.BoundingBox.SouthLatitude, 6);
                Assert.Equal(11.5755, area.BoundingBox.EastLongitude, 6);
            }
            else
                Assert.Null(meta.ImageryProviders);

            // Here the style is passed as the string Road, the same text MapStyle.Road.ToString()
            // gives, and the URL matches.
            Assert.Equal(meta.ImageUrl, (await RestServices.GetImageryMetadataAsync("bing-key", "de-DE", "Road", providers)).ImageUrl);
            Assert.Null(RestServices.GetImageryMetadata("", "de-DE", "Road", providers));
        }

        [Fact]
        public async Task GetElevationFillsEveryPointInPlace()
        {
            var points = new List<Point3D> { new Point3D(8.54, 47.38, 0), new Point3D(7.75, 46.02, 0), new Point3D(11.58, 48.14, 0) };
            // The list is passed by ref, each point's Z is set to its elevation, and the call
            // returns true on success.
            Assert.True(RestServices.GetElevation("bing-key", ref points));
            Assert.Equal(new double[] { 408, 1608, 519 }, points.ConvertAll(p => p.Z));

            var fresh = new List<Point3D> { new Point3D(9.52, 47.14, 0), new Point3D(11.10, 47.49, 0) };
            // The task's result is the very list object that was passed in, filled in place.
            Assert.Same(fresh, await RestServices.GetElevationAsync2("bing-key", fresh));
            Assert.Equal(new double[] { 570, 708 }, fresh.ConvertAll(p => p.Z));

            var done = new TaskCompletionSource<List<Point3D>>();
            var queued = new List<Point3D> { new Point3D(7.44, 46.95, -1) };
            RestServices.GetElevationAsync("bing-key", queued, null, (state, result) => done.SetResult(result));
            // The starting Z of −1 is overwritten with the elevation.
            Assert.Equal(540, Assert.Single(await done.Task).Z);

            var refused = new List<Point3D> { new Point3D(8.54, 47.38, -1) };
            // A refused request returns false and leaves Z at its starting −1.
            Assert.False(RestServices.GetElevation("", ref refused));
            Assert.Equal(-1, refused[0].Z);
        }
    }
}
