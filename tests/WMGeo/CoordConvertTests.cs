using Xunit;
using WMGeo;

namespace PELLERIX.Tests.WMGeo
{
    public class CoordConvertTests
    {
        [Theory]
        [InlineData(45.0, 50.49898671)]
        [InlineData(85.0511287798, 180.0)]
        public void Mercator_KnownValuesAndRoundTrip(double lat, double mercY)
        {
            Point2D m = CoordConvert.GeoToMercator(new Point2D(12.5, lat));
            Assert.Equal(12.5, m.X, 9);
            Assert.Equal(mercY, m.Y, 6);
            Point2D g = CoordConvert.MercatorToGeo(m);
            Assert.Equal(12.5, g.X, 9);
            Assert.Equal(lat, g.Y, 9);
        }

        [Fact]
        public void UTM_KnownPoints()
        {
            // CN Tower, 43°38'33.24"N 79°23'13.7"W: zone 17, 630084 m east, 4833438 m north.
            Point2D lonLat = new Point2D(-(79 + 23 / 60.0 + 13.7 / 3600), 43 + 38 / 60.0 + 33.24 / 3600);
            Assert.Equal(17, CoordConvert.GetZoneFromGeo(lonLat));
            Point2D utm = CoordConvert.GeoToUTM(lonLat, 17);
            // The seconds are given to 0.01" (0.3 m), so the metres agree to within a metre.
            Assert.InRange(utm.X, 630083.5, 630084.5);
            Assert.InRange(utm.Y, 4833437.5, 4833439);

            // Equator on the central meridian of zone 33 (15°E).
            Point2D origin = CoordConvert.GeoToUTM(new Point2D(15, 0), 33);
            Assert.Equal(500000, origin.X, 6);
            Assert.Equal(0, origin.Y, 6);
        }

        [Theory]
        [InlineData(11.9, 48.1, 33)]   // in zone 32, converted in neighbouring zone 33 as a line does
        [InlineData(-58.4, -34.6, 21)] // south: negative northing
        [InlineData(-150.0, 70.0, 5)]
        public void UTM_RoundTrip(double lon, double lat, int zone)
        {
            Point2D utm = CoordConvert.GeoToUTM(new Point2D(lon, lat), zone);
            Assert.Equal(lat < 0, utm.Y < 0);
            Point2D g = CoordConvert.UTMToGeo(utm, zone);
            Assert.Equal(lon, g.X, 7);
            Assert.Equal(lat, g.Y, 7);
        }

        [Theory]
        [InlineData(-180.0, 1)]
        [InlineData(-0.01, 30)]
        [InlineData(6.0, 32)]
        [InlineData(180.0, 60)]
        public void GetZoneFromGeo_SixDegreeZones(double lon, int zone)
        {
            Assert.Equal(zone, CoordConvert.GetZoneFromGeo(new Point2D(lon, 47)));
        }
    }
}
