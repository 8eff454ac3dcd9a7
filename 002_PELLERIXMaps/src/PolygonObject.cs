using System;

namespace PELLERIX.Maps
{
    /// <summary>
    /// A line whose points outline an area. GeoObject reads and writes it as PELLERIXTyp "Polygon"
    /// and counts it among the objects with a fill.
    /// </summary>
    public class PolygonObject : LineObject
    {
        public override String TypeName
        {
            get
            {
                return "Polygon";
            }
        }
    }
}
