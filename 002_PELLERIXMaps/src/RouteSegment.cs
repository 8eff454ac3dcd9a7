/*
 * A line between two PointObjects held directly as Start and End. It is drawn and measured either
 * along its routed vertices or as one straight line between the two points. Setting either end
 * clears IsRouted.
 */
using PELLERIX.Common;
using System.Windows.Media;
using WMGeo;

namespace PELLERIX.Maps
{
    public class RouteSegment : LineObject
    {
        private PointObject _start;
        private PointObject _end;
        private bool _isRouted;

        public override string TypeName
        {
            get { return "RouteSegment"; }
        }
        
        public PointObject Start
        {
            get { return _start; }
            set { _start = value; IsRouted = false; OnPropertyChanged("Start", false); }
        }

        public PointObject End
        {
            get { return _end; }
            set { _end = value; IsRouted = false; OnPropertyChanged("End", false); }    
        }

        public bool IsRouted
        {
            get { return _isRouted; }
            set { _isRouted = value; OnPropertyChanged("IsRouted", false); }
        }

        /// <summary>
        /// Start must be set, and it fixes the UTM zone. A routed segment adds up the distances
        /// between neighbouring vertices. An unrouted one needs End and returns the straight
        /// distance between the two ends.
        /// </summary>
        protected override double calcLength()
        {
            this.UTMZone = WMGeo.CoordConvert.GetZoneFromGeo(this.Start.PointGeo2D);
            double l = 0.0;
            if (_isRouted)
            {
                for (int i = 1; i < PointCount; i++)
                {
                    Point2D p1 = this.getPoint(i).PointUTM2D;
                    Point2D p2 = this.getPoint(i - 1).PointUTM2D;
                    l += (p1 - p2).getNorm();
                }
            }
            else
            {
                Point2D p1 = this.Start.PointUTM2D;
                Point2D p2 = this.End.PointUTM2D;
                l = (p1 - p2).getNorm();
            }
            return l;
        }
        
        /// <summary>
        /// Routed segments draw every vertex. Otherwise two points are drawn, from Start to End,
        /// and both must be set. Nothing is drawn until the segment is on a map.
        /// </summary>
        public override void generatePolyline()
        {
            if (_map == null)
                return;
            
            bool firstPoint = true;

            PathGeometry polyLineGeometry = new PathGeometry();
            PolyLineSegment polyLineSegment = new PolyLineSegment();

            System.Windows.Point firstPolyPoint = new System.Windows.Point();
            if (_isRouted)
            {
                foreach (PointObject p in _points)
                {
                    Point2D pt = _map.mercatorToView(p.PointMercator);
                    if (firstPoint)
                    {
                        firstPolyPoint = new System.Windows.Point(pt.X, pt.Y);
                        firstPoint = false;
                    }

                    polyLineSegment.Points.Add(new System.Windows.Point(pt.X, pt.Y));
                }
            }
            else 
            {
                Point2D p1 = _map.mercatorToView(Start.PointMercator);
                Point2D p2 = _map.mercatorToView(End.PointMercator);
                polyLineSegment.Points.Add(new System.Windows.Point(p1.X, p1.Y));
                polyLineSegment.Points.Add(new System.Windows.Point(p2.X, p2.Y));
                firstPolyPoint = new System.Windows.Point(p1.X, p1.Y);
            }

            polyLineGeometry.Figures.Add(new PathFigure() { StartPoint = firstPolyPoint, Segments = { polyLineSegment } });
            _polylinePointCount = polyLineSegment.Points.Count;
            _polyline.Data = polyLineGeometry;

            polyLineGeometry.Transform = _map.GeneralTransform;
        }

        public override void addToMap(Map map, bool sortObjects)
        {
            base.addToMap(map, sortObjects);
        }

        public RouteSegment()
        { }
    }
}
