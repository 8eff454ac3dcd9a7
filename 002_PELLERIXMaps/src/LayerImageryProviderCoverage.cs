/*
 * One covered box, with its zoom range, for an imagery provider.
 */
using WMGeo;

namespace PELLERIX.Maps
{
    public class LayerImageryProviderCoverage
    {
        public Box2D CoverageArea { get; set; }
        public int ZoomFrom { get; set; }
        public int ZoomTo { get; set; }
    }
}
