/*
 * A point of type ptPOI that also holds a Distance value; setting the value raises a property
 * change.
 */
using System.Windows;
using PELLERIX.Common;
using WMGeo;
using System.Windows.Controls;

namespace PELLERIX.Maps
{
    public class RouteWayPointObject : PointObject
    {
        private double _distance;

        public RouteWayPointObject()
            : base(PointType.ptPOI)
        {
        }

        public double Distance
        {
            get { return _distance; }
            set { _distance = value; OnPropertyChanged("Distance", false); }
        }
    }
}
