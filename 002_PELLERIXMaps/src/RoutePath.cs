using System.Collections.Generic;

using WMGeo;

namespace PELLERIX.Maps
{
    /// <summary>
    /// The route geometry, points with X=longitude and Y=latitude.
    /// </summary>
    public class RoutePath
    {
        public List<Point2D> Line { get; set; }
    }
}
