/*
 * Names an imagery provider and lists the areas and zoom ranges it covers. The list exists from
 * construction and is filled in place.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using WMGeo;

namespace PELLERIX.Maps
{
    public class LayerImageryProvider
    {
        public string Name { get; set; }
        public List<LayerImageryProviderCoverage> Coverage
        {
            get { return _coverage; }
        }
        private List<LayerImageryProviderCoverage> _coverage = new List<LayerImageryProviderCoverage>();
    }
}
