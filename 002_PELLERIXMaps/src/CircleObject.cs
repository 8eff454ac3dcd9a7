using System;

namespace PELLERIX.Maps
{
    /// <summary>
    /// A point drawn as a circle. GeoObject reads and writes it as PELLERIXTyp "Circle", gives it
    /// the 1000000 tag range and keeps it out of the POI size and shape type.
    /// </summary>
    public class CircleObject : PointObject
    {
        public override string TypeName
        {
            get { return "Circle"; }
        }
    }
}
