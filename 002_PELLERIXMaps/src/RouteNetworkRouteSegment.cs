/*
 * A route-network segment is drawn either as its own routed vertex list or as a straight line
 * between the two network points it names. Route() asks the route service for a path between those
 * points. The callback replaces the vertices with the route, marks the segment as routed and
 * raises a geometry change. The parent network picks up that change and moves its points to the
 * new ends. SplitLine cuts a routed segment at the selected vertex, and coloured range overlays
 * are rebuilt with each polyline.
 */
using System;
using PELLERIX.Common;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using WMGeo;

namespace PELLERIX.Maps
{
    public class RouteNetworkRouteSegment : LineObject
    {
        private bool _isRouted;
        
        public override string TypeName
        {
            get { return "RouteNetworkRouteSegment"; }
        }
        
        public bool IsRouted
        {
            get { return _isRouted; }
            set { _isRouted = value; OnPropertyChanged("IsRouted", false); }
        }
        
        public RouteNetworkRouteSegment() : base()
        { }
        
        /// <summary>
        /// Builds a plain LineObject with the same end IDs, the same vertices in the same order,
        /// and a new LineRange built from each range.
        /// </summary>
        public LineObject ToLineObject()
        {
            LineObject l = new LineObject();
            l.StartPointID = this.StartPointID;
            l.EndPointID = this.EndPointID;
            for (int i = 0; i < this.PointCount; i++)
            {
                l.addPoint(this.getPoint(i), true);
            }
            for (int i = 0; i < this.getRangeCount(); i++)
            {
                l.addRange(new LineRange(this.getRange(i)));
            }
            return l;
        }

        /// <summary>
        /// Without a parent network the length is 0. A routed segment with vertices adds up the UTM
        /// distances between neighbouring vertices, in the zone of the first vertex. Otherwise the
        /// length is the straight UTM distance between the two network points. For example, points
        /// at (0,0) and (300,400) give 500. If either point is missing, the result is 0.
        /// </summary>
        protected override double calcLength()
        {
            double l = 0.0;
            if (ParentNetwork != null)
            {
                if (_isRouted && (this.PointCount > 0))
                {
                    this.UTMZone = WMGeo.CoordConvert.GetZoneFromGeo(this.getPoint(0).PointGeo2D);
                    for (int i = 1; i < PointCount; i++)
                    {
                        Point2D p1 = this.getPoint(i).PointUTM2D;
                        Point2D p2 = this.getPoint(i - 1).PointUTM2D;
                        l += (p1 - p2).getNorm();
                    }
                }
                else
                {
                    PointObject pt1 = ParentNetwork.GetRoutePoint(StartPointID) as PointObject;
                    PointObject pt2 = ParentNetwork.GetRoutePoint(EndPointID) as PointObject;
                    if ((pt1 != null) && (pt2 != null))
                    {
                        this.UTMZone = WMGeo.CoordConvert.GetZoneFromGeo(pt1.PointGeo2D);
                        Point2D p1 = pt1.PointUTM2D;
                        Point2D p2 = pt2.PointUTM2D;
                        l = (p1 - p2).getNorm();
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// SelectedPoint is a vertex index, and it must be inside the line, not at either end. For
        /// example, with 6 vertices and SelectedPoint 2, the new segment takes vertices 2 to 5 and
        /// this segment keeps 0 to 2, so vertex 2 ends up in both. A range of 1 to 4 becomes 1 to 2
        /// here and 0 to 2 in the new segment. A range of 3 to 5 moves over entirely as 1 to 3.
        /// Returns null when the index is not inside the line.
        /// </summary>
        public RouteNetworkRouteSegment SplitLine()
        {
            if ((SelectedPoint > 0) && (SelectedPoint < (this._points.Count - 1)))
            {
                RouteNetworkRouteSegment lo = new RouteNetworkRouteSegment();
                lo.Name = this.Name;
                lo.Stroke = this.Stroke;
                lo.StrokeThickness = this.StrokeThickness;
                lo.Visible = this.Visible;
                lo.IsRouted = true;
                for (int i = SelectedPoint; i < this._points.Count; i++)
                {
                    lo._points.Add(PointObject.createWaypointGeo(this._points[i].Point, this._points[i].Name, lo));
                }
                List<LineRange> toDelete = new List<LineRange>();
                foreach (LineRange r in this._ranges)
                {
                    if (r.Start < SelectedPoint && r.End > SelectedPoint)
                    {
                        lo.addRange(new LineRange(0, r.End - SelectedPoint, r.Type, r.MarkerColor));
                        r.End = SelectedPoint;
                    }
                    else if (r.Start >= SelectedPoint)
                    {
                        lo.addRange(new LineRange(r.Start - SelectedPoint, r.End - SelectedPoint, r.Type, r.MarkerColor));
                        toDelete.Add(r);
                    }
                }
                foreach (LineRange r in toDelete)
                {
                    this._ranges.Remove(r);
                }
                // The vertices being dropped are first taken off the map, and only then removed
                // from the list, so they do not stay drawn.
                for (int i = SelectedPoint + 1; i < this._points.Count; i++)
                {
                    this._points[i].removeFromMap(this._map);
                }
                this._points.RemoveRange(SelectedPoint + 1, this._points.Count - (SelectedPoint + 1));
                this.generatePolyline();
                this.updateGeometry(this._map);
                return lo;
            }
            return null;
        }

        /// <summary>
        /// Nothing is drawn until the segment is on a map. An unrouted segment needs ParentNetwork.
        /// If either end point cannot be found, the figure has no points and starts at (0,0).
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
                PointObject pt1 = ParentNetwork.GetRoutePoint(StartPointID) as PointObject;
                PointObject pt2 = ParentNetwork.GetRoutePoint(EndPointID) as PointObject;
                if ((pt1 != null) && (pt2 != null))
                {
                    Point2D p1 = _map.mercatorToView(pt1.PointMercator);
                    Point2D p2 = _map.mercatorToView(pt2.PointMercator);
                    polyLineSegment.Points.Add(new System.Windows.Point(p1.X, p1.Y));
                    polyLineSegment.Points.Add(new System.Windows.Point(p2.X, p2.Y));
                    firstPolyPoint = new System.Windows.Point(p1.X, p1.Y);
                }
            }

            polyLineGeometry.Figures.Add(new PathFigure() { StartPoint = firstPolyPoint, Segments = { polyLineSegment } });
            _polylinePointCount = polyLineSegment.Points.Count;
            _polyline.Data = polyLineGeometry;

            polyLineGeometry.Transform = _map.GeneralTransform;

            // remove unused linerangepolylines
            for (int i = _ranges.Count; i < _rangePolylines.Count; i++)
            {
                if (_rangePolylines[i].IsOnMap)
                    _map.removeObject(_rangePolylines[i].Path);
            }
            if (_ranges.Count < _rangePolylines.Count)
                _rangePolylines.RemoveRange(_ranges.Count, _rangePolylines.Count - _ranges.Count);

            for (int r = 0; r < _ranges.Count; r++)
            {
                LineRange range = _ranges[r];
                // create linerangepolyline object
                LineRangePath lp = null;
                if (r < _rangePolylines.Count)
                {
                    lp = _rangePolylines[r];
                }
                else
                {
                    lp = new LineRangePath();
                    lp.Path = new Path() { UseLayoutRounding = true };
                    // The stroke is set only when an overlay is created, so a reused overlay keeps
                    // its first colour. Types other than 1, 2 and 3 get no stroke.
                    switch (range.Type)
                    {
                        case 1: lp.Path.Stroke = Brushes.Blue; break;
                        case 2: lp.Path.Stroke = Brushes.Red; break;
                        case 3: lp.Path.Stroke = Brushes.Violet; break;
                    }
                    _rangePolylines.Add(lp);
                    lp.Path.Tag = _lineRangeTag;
                }
                // A range is drawn only if it lies within 0..PointCount-1 and is non-empty. Any
                // other range keeps its overlay in the list, so every overlay stays at its range's
                // index, but the overlay is not updated.
                if ((range.Start >= 0) && (range.Start < (this.PointCount - 1)) && (range.End > range.Start) && (range.End <= (this.PointCount - 1)))
                {
                    // now generate polyline part
                    PathGeometry pg = new PathGeometry();
                    PolyLineSegment pls = new PolyLineSegment();
                    for (int i = range.Start; i <= range.End; i++)
                    {
                        Point2D pt = _map.mercatorToView(_points[i].PointMercator);
                        pls.Points.Add(new System.Windows.Point(pt.X, pt.Y));
                    }
                    if (pls.Points.Count > 0)
                        pg.Figures.Add(new PathFigure() { StartPoint = pls.Points[0], Segments = { pls } });
                    lp.Path.Data = pg;
                    pg.Transform = _map.GeneralTransform;
                }
            }
        }

        public override void addToMap(Map map, bool sortObjects)
        {
            base.addToMap(map, sortObjects);
        }

        /// <summary>
        /// userState is the segment passed in by Route. A null route, or a state of any other type,
        /// is ignored. All vertices are replaced with the route path before the segment is redrawn.
        /// The geometry change raised at the end lets the parent network snap its end points to the
        /// route.
        /// </summary>
        private void CalculateRouteAsync_Callback(object userState, Route route)
        {
            if ((route != null) && (userState is RouteNetworkRouteSegment))
            {
                RouteNetworkRouteSegment ls = userState as RouteNetworkRouteSegment;
                ls.removeAllPoints();
                foreach (Point2D p in route.RoutePath.Line)
                {
                    ls.addPoint(PointObject.createWaypointGeo(p, "", ls), true);
                }
                ls.IsRouted = true;
                ls.calculateBoundingBox();
                ls.generatePolyline();
                ls.updateGeometry(_map);
                this.invokeObjectGeoChanged();
            }
        }

        /// <summary>
        /// Only unrouted segments with both end points present are sent to the route service. The
        /// call needs ParentNetwork and its MapParent. That map decides whether the session key or
        /// the static key is used, and sets walking mode and shortest way.
        /// </summary>
        public void Route()
        {
            if (!this.IsRouted)
            {
                PointObject pt1 = ParentNetwork.GetRoutePoint(StartPointID) as PointObject;
                PointObject pt2 = ParentNetwork.GetRoutePoint(EndPointID) as PointObject;
                if ((pt1 != null) && (pt2 != null))
                    RestServices.CalculateRouteAsync(this.ParentNetwork.MapParent.UseSession ? Map.BingSessionKey : Map.BingMapsKey, Map.MapCulture, pt1.PointGeo2D, pt2.PointGeo2D, this.ParentNetwork.MapParent.UseWalkingMode, this.ParentNetwork.MapParent.UseShortestWay, this, new CalculateRouteResultHandler(this.CalculateRouteAsync_Callback));
            }
                
        }

    }
}
