/*
 * Describes tile map layers and keeps them as XML. A MapLayer holds URL templates, zoom limits,
 * subdomains and imagery providers, and getUri turns its template into a tile address.
 * MapLayerConfig keeps the list of layers, finds one by key, and saves or loads the whole list
 * with XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using WMGeo;

namespace PELLERIX.Maps
{
    public class MapLayer
    {
        public Int64 Timestamp { get; set; }

        public string BrandLogoUri { get; set; }

        public string Name { get; set; }
        public String Key { get; set; }
        public string Uri { get; set; }
        public string OverlayUri { get; set; }
        public int MaxZoom { get; set; }
        public int MinZoom { get; set; }

        public String[] SubDomains { get; set; }

        /// <summary>
        /// The list is get-only and created with the layer, so XmlSerializer and callers add
        /// providers to it rather than replacing it.
        /// </summary>
        public List<LayerImageryProvider> Providers
        {
            get { return _providers; }
        }
        private List<LayerImageryProvider> _providers = new List<LayerImageryProvider>();

        /// <summary>
        /// Substitutes each placeholder in Uri with the given values. subdomain is an index into
        /// SubDomains, so it must be in range. Example: the template "{z}/{x}/{y}" with z=3, x=5
        /// and y=2 gives "3/5/2".
        /// </summary>
        public string getUri(int subdomain, string quadkey, string culture, string token,  int x, int y, int z)
        {
            string result = Uri;
            result = result.Replace("{subdomain}", this.SubDomains[subdomain])
                .Replace("{quadkey}", quadkey)
                .Replace("{culture}", culture)
                .Replace("{token}", token)
                .Replace("{x}", x.ToString())
                .Replace("{y}", y.ToString())
                .Replace("{z}", z.ToString());
            return result;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public class MapLayerConfig
    {
        private List<MapLayer> _layers;
        public List<MapLayer> Layers
        {
            get { return _layers; }
        }

        public MapLayerConfig()
        {
            _layers = new List<MapLayer>();
        }

        /// <summary>
        /// Linear scan that returns the first layer whose Key equals key, or null when none
        /// matches.
        /// </summary>
        public MapLayer getMapLayer(string key)
        {
            foreach (var l in this.Layers)
                if (l.Key == key) return l;
            return null;
        }

        /// <summary>
        /// Overwrites fname with the serialized configuration, including its layers.
        /// </summary>
        public void save(String fname)
        {
            System.IO.TextWriter w = new System.IO.StreamWriter(fname);
            XmlSerializer ser = new XmlSerializer(typeof(MapLayerConfig));
            ser.Serialize(w, this);
            w.Close();
        }

        public static MapLayerConfig load(String fname)
        {
            try
            {
                System.IO.TextReader r = new System.IO.StreamReader(fname);
                XmlSerializer ser = new XmlSerializer(typeof(MapLayerConfig));
                // DTD processing is prohibited and no resolver is set, so the file cannot pull in
                // external entities or declarations.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                MapLayerConfig c = (MapLayerConfig)(ser.Deserialize(XmlReader.Create(r, settings)));
                r.Close();
                return c;
            }
            // Only a missing file gives an empty configuration; a broken or locked one throws,
            // so a later save cannot overwrite the user's layers with it.
            catch (System.IO.FileNotFoundException) { }
            catch (System.IO.DirectoryNotFoundException) { }
            return new MapLayerConfig();
        }
    }
}
