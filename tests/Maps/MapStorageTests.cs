/*
 * Exercises the on-disk parts of the map code. These are a layer configuration saved to and loaded
 * from XML, and a file tile cache that stores tiles, known-missing markers and temporary files.
 * The same cache is also checked with no directory, along with the string converter for points.
 * Each test instance gets its own temporary directory, created in the constructor and deleted in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PELLERIX.Maps;
using WMGeo;
using Xunit;

namespace PELLERIX.Tests.Maps
{
    public class MapStorageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "maps" + Guid.NewGuid().ToString("N"));

        public MapStorageTests() { Directory.CreateDirectory(dir); }
        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void MapLayerConfigSavesAndLoadsAndFillsEveryPlaceholder()
        {
            var config = new MapLayerConfig();
            var layer = new MapLayer
            {
                Key = "road", Name = "Road", MinZoom = 1, MaxZoom = 19, SubDomains = new[] { "a", "b" },
                Uri = "http://{subdomain}.tiles.test/{quadkey}/{culture}/{z}/{x}/{y}.png?t={token}"
            };
            var provider = new LayerImageryProvider { Name = "Survey" };
            provider.Coverage.Add(new LayerImageryProviderCoverage
            {
                CoverageArea = new Box2D(new Point2D(5.9, 45.8), new Point2D(10.5, 47.8)), ZoomFrom = 3, ZoomTo = 17
            });
            layer.Providers.Add(provider);
            // A layer with an empty Uri sits before the one looked up, so getMapLayer has to
            // search by key rather than take the first layer.
            config.Layers.Add(new MapLayer { Key = "aerial", Uri = "" });
            config.Layers.Add(layer);
            string fname = Path.Combine(dir, "layers.xml");
            config.save(fname);

            MapLayer loaded = MapLayerConfig.load(fname).getMapLayer("road");
            Assert.Equal("Road", loaded.ToString());
            Assert.Equal(19, loaded.MaxZoom);
            // The arguments are subdomain index, quadkey, culture, token, x, y and z. Index 1
            // picks b from SubDomains, and 67, 45 and 7 fill {x}/{y}/{z}.
            Assert.Equal("http://b.tiles.test/1202/de-DE/7/67/45.png?t=tok",
                loaded.getUri(1, "1202", "de-DE", "tok", 67, 45, 7));
            LayerImageryProviderCoverage coverage = Assert.Single(Assert.Single(loaded.Providers).Coverage);
            Assert.Equal(45.8, coverage.CoverageArea.YMin);
            Assert.Equal(10.5, coverage.CoverageArea.XMax);
            Assert.Equal(17, coverage.ZoomTo);
            // Key lookup is case-sensitive, so ROAD finds nothing.
            Assert.Null(MapLayerConfig.load(fname).getMapLayer("ROAD"));

            // A missing file gives an empty configuration, a broken one throws.
            Assert.Empty(MapLayerConfig.load(Path.Combine(dir, "missing.xml")).Layers);
            File.WriteAllText(fname, "<MapLayerConfig><Layers>");
            Assert.Throws<InvalidOperationException>(() => MapLayerConfig.load(fname));
        }

        [Fact]
        public void FileMapCachingKeepsTilesKnownMissingTilesAndTempFiles()
        {
            MapCaching caching = new FileMapCaching(dir);
            byte[] tile = Encoding.ASCII.GetBytes("PNG tile bytes");
            caching.setTile("road", "0231", "de-DE", tile, false);
            // A null tile with the flag true records the tile as known to be missing.
            caching.setTile("road", "0232", "de-DE", null, true);

            // noTile is true only for a recorded missing tile; a tile that is found or simply
            // absent leaves it false.
            Assert.Equal(tile, caching.getTile("road", "0231", "de-DE", out bool noTile));
            Assert.False(noTile);
            Assert.Null(caching.getTile("road", "0232", "de-DE", out noTile));
            Assert.True(noTile);
            // Another culture is another tile; a plain miss is no known-missing tile.
            Assert.Null(caching.getTile("road", "0231", "en-US", out noTile));
            Assert.False(noTile);

            // A tile that arrives later replaces the marker.
            caching.setTile("road", "0232", "de-DE", tile, false);
            Assert.Equal(tile, caching.getTile("road", "0232", "de-DE", out noTile));
            Assert.False(noTile);

            caching.setTempFile("dem_1", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, caching.getTempFile("dem_1"));
            Assert.Null(caching.getTempFile("dem_2"));
            // IsOpen is true with a directory, and false when the directory name is empty.
            Assert.True(caching.IsOpen());
        }

        [Fact]
        public void FileMapCachingWithoutDirectoryWritesNothing()
        {
            var caching = new FileMapCaching("");
            caching.setTile("road", "0231", "de-DE", new byte[] { 1 }, false);
            Assert.False(caching.IsOpen());
            Assert.Null(caching.getTile("road", "0231", "de-DE", out bool noTile));
            // Both separator forms are checked, to make sure no tile file was written relative to
            // the working directory.
            Assert.False(File.Exists("road\\0231_de-DE") || File.Exists(Path.Combine("road", "0231_de-DE")));
        }

        [Fact]
        public void Point2DConverterReadsLatitudeFirstAndWritesItBack()
        {
            var converter = new Point2DConverter();
            // Text is read as latitude then longitude, so X gets the second number. Writing gives
            // six decimals in the same order, and a single number or a non-string target throws
            // NotSupportedException.
            var p = (Point2D)converter.ConvertFrom("41.1,2.5");
            Assert.Equal(2.5, p.X);
            Assert.Equal(41.1, p.Y);
            Assert.Equal("41.100000,2.500000", converter.ConvertToString(p));
            Assert.True(converter.CanConvertFrom(typeof(string)));
            Assert.False(converter.CanConvertTo(typeof(int)));
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom("41.1"));
            Assert.Throws<NotSupportedException>(() => converter.ConvertTo(p, typeof(int)));
        }
    }
}
