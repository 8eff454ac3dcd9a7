/*
 * Draws a route on the map as an ordered list of waypoints, with one RouteSegment between each
 * pair of neighbouring waypoints. Any add, remove or replace in the waypoint list puts those items
 * on or off the map and calls updateRouting. updateRouting first rebuilds the segment list with
 * arrangeSegments, then sends an asynchronous route request for each segment not yet routed. Each
 * reply is handled by CalculateRouteAsync_Callback, which fills its segment with the returned
 * path, updates the cumulative waypoint distances and redraws that segment. The map in _map and
 * the two lists are shared by all of these steps.
 */
using System.Windows.Shapes;
using System.Collections.Generic;
using PELLERIX.Maps;
using System.Windows;
using System.Windows.Controls;
using System;
using PELLERIX.Common;
using System.Xml.Schema;
using WMGeo;
using System.Collections.Specialized;
using GeoJSON.Net.Feature;

namespace PELLERIX.Maps
{
    public class RouteObject : GeoObject
    {
        /// <summary>
        /// Kept in route order. arrangeSegments keeps _routeSegments at one segment per pair of
        /// neighbouring waypoints, so n waypoints give n−1 segments.
        /// </summary>
        private GeoObjectList _wayPoints = new GeoObjectList();

        private List<RouteSegment> _routeSegments = new List<RouteSegment>();

        public RouteObject()
            : base()
        {
            // Because of this subscription, every change to the waypoint list is mirrored onto the
            // map and starts a re-route.
            _wayPoints.CollectionChanged += new NotifyCollectionChangedEventHandler(_wayPoints_CollectionChanged);
            _wayPoints.ListClearing += new EventHandler(_wayPoints_ListClearing);
        }

        /// <summary>
        /// Takes every waypoint the list holds when the event fires off the map.
        /// </summary>
        void _wayPoints_ListClearing(object sender, EventArgs e)
        {
            foreach (GeoObject go in _wayPoints)
            {
                go.removeFromMap(_map);
            }
        }

        public GeoObjectList WayPoints
        {
            get { return _wayPoints; }
        }

        public List<RouteSegment> RouteSegments
        {
            get { return _routeSegments; }
        }

        public override string TypeName
        {
            get { return "Route"; }
        }

        public Map MapParent { get; set; }

        /// <summary>
        /// userState is the segment passed as state in updateRouting. The old points of that
        /// segment are replaced by the returned path, the segment is marked routed, and its box,
        /// polyline and drawing are rebuilt. A null route or any other state is ignored, which
        /// leaves the segment unrouted, so the next updateRouting asks for it again.
        /// </summary>
        private void CalculateRouteAsync_Callback(object userState, Route route)
        {
            if ((route != null) && (userState is RouteSegment))
            {
                RouteSegment rs = userState as RouteSegment;

                rs.removeAllPoints();

                foreach (WMGeo.Point2D p in route.RoutePath.Line)
                {
                    // Each vertex of the returned path becomes a point owned by the segment.
                    rs.addPoint(PointObject.createWaypointGeo(p, "", rs), true);
                }

                rs.IsRouted = true;
                rs.calculateBoundingBox();
                rs.generatePolyline();

                // Re-sums the segment lengths into waypoint distances now that this segment holds
                // its routed path.
                calculateDistances();

                rs.updateGeometry(_map);
                invokeObjectChanged();
            }
        }

        /// <summary>
        /// Clears every segment's routed flag so that updateRouting requests all of them again, not
        /// only the new or changed ones.
        /// </summary>
        public void refreshRouting()
        {
            foreach (RouteSegment rs in _routeSegments)
            {
                rs.IsRouted = false;
            }

            updateRouting();
        }

        /// <summary>
        /// If the key check on Map.BingMapsKey fails, nothing is arranged or requested. MapParent
        /// must be set before a request is sent, because its flags are read for every call.
        /// </summary>
        public void updateRouting()
        {
            if (Map.BingMapsKey != "")
            {
                arrangeSegments();

                foreach (RouteSegment rs in _routeSegments)
                {
                    if (!rs.IsRouted)
                    {
                        // The key comes from MapParent.UseSession, and walking mode and
                        // shortest-way also come from MapParent. rs is passed as the state object
                        // so that the callback knows which segment to fill.
                        RestServices.CalculateRouteAsync(MapParent.UseSession ? Map.BingSessionKey : Map.BingMapsKey, Map.MapCulture, rs.Start.PointGeo2D, rs.End.PointGeo2D,
                            MapParent.UseWalkingMode, MapParent.UseShortestWay, rs, CalculateRouteAsync_Callback);
                    }
                }
            }
        }

        /// <summary>
        /// Only Add, Remove and Replace change what is on the map. For any other action, only the
        /// handler hookup and the re-route below run.
        /// </summary>
        private void _wayPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GeoObject go in e.NewItems)
                    {
                        go.addToMap(_map, true);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GeoObject go in e.OldItems)
                    {
                        go.removeFromMap(_map);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (GeoObject go in e.OldItems)
                    {
                        go.removeFromMap(_map);
                    }
                    foreach (GeoObject go in e.NewItems)
                    {
                        go.addToMap(_map, true);
                    }
                    break;
            }

            // Removing the handler before adding it keeps one subscription per waypoint, even
            // though this runs on every change. The typed loop variable requires every waypoint to
            // be a RouteWayPointObject.
            foreach (RouteWayPointObject wp in _wayPoints)
            {
                wp.ObjectChanged -= po_ObjectChanged;
                wp.ObjectChanged += po_ObjectChanged;
            }

            updateRouting();
        }


        /// <summary>
        /// When a waypoint changes, for example by moving, listeners are told and the route is
        /// rebuilt. arrangeSegments then sees the waypoint's GeoChanged flag and reassigns its
        /// segment ends.
        /// </summary>
        private void po_ObjectChanged(object sender, EventArgs e)
        {
            invokeObjectChanged();

            updateRouting();
        }

        /// <summary>
        /// The segments are taken off the map before the list is emptied, while they can still be
        /// reached.
        /// </summary>
        public void Clear()
        {
            _wayPoints.Clear();
            foreach (RouteSegment rs in _routeSegments)
            {
                rs.removeFromMap(_map);
            }
            _routeSegments.Clear();
        }

        public event EventHandler SelectedObjectChanged;

        /// <summary>
        /// The getter returns the first selected waypoint, or null. The setter selects value and
        /// deselects every other waypoint, so null or an object not in the list deselects all of
        /// them.
        /// </summary>
        public GeoObject SelectedObject
        {
            get
            {
                foreach (GeoObject go in _wayPoints)
                {
                    if (go.Selected)
                    {
                        return go;
                    }
                }

                return null;
            }

            set
            {
                foreach (GeoObject go in _wayPoints)
                {
                    if (go == value)
                    {
                        go.Selected = true;
                    }
                    else
                    {
                        go.Selected = false;
                    }
                }

                // SelectedObjectChanged is raised with null event args.
                if (SelectedObjectChanged != null)
                {
                    SelectedObjectChanged(this, null);
                }

                OnPropertyChanged("SelectedObject");
            }
        }

        /// <summary>
        /// True as soon as any segment lacks a routed path. With no segments it is false.
        /// </summary>
        public bool NeedRouting
        {
            get
            {
                foreach (RouteSegment rs in _routeSegments)
                {
                    if (!rs.IsRouted)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Each waypoint's Distance is the sum of the segment lengths before it. For example,
        /// segment lengths 3 and 5 give distances 0, 3 and 8. A waypoint with no segment before it
        /// at that index keeps its old value.
        /// </summary>
        public void calculateDistances()
        {
            if (_wayPoints.Count == 0)
            {
                return;
            }

            (_wayPoints[0] as RouteWayPointObject).Distance = 0;
            double sum = 0;

            for (int i = 1; i < _wayPoints.Count; i++)
            {
                if (i - 1 < _routeSegments.Count)
                {
                    sum += _routeSegments[i - 1].Length;
                    (_wayPoints[i] as RouteWayPointObject).Distance = sum;
                }
            }

            invokeObjectChanged();
        }

        /// <summary>
        /// The route's length is the sum of its segment lengths, or 0 when there are no segments.
        /// </summary>
        protected override double calcLength()
        {
            double result = 0;

            foreach (RouteSegment rs in _routeSegments)
            {
                result += rs.Length;
            }

            return result;
        }

        /// <summary>
        /// The zone is passed down to every segment and waypoint, but only when it differs from the
        /// current one.
        /// </summary>
        protected override void setUTMZone(int Zone)
        {
            if (_utmZone != Zone)
            {
                _utmZone = Zone;

                foreach (RouteSegment rs in _routeSegments)
                {
                    rs.UTMZone = _utmZone;
                }

                foreach (RouteWayPointObject rw in _wayPoints)
                {
                    rw.UTMZone = _utmZone;
                }
            }
        }

        /// <summary>
        /// The box starts as the degenerate box of the first waypoint and grows to take in every
        /// waypoint. A segment's box is merged only if both its height and width are positive.
        /// </summary>
        public override void calculateBoundingBox()
        {
            if (_wayPoints.Count == 0)
            {
                return;
            }

            Box2D box = new Box2D((_wayPoints[0] as RouteWayPointObject).PointMercator, (_wayPoints[0] as RouteWayPointObject).PointMercator);

            foreach (PointObject po in _wayPoints)
            {
                box.expand(po.PointMercator);
            }

            foreach (RouteSegment rs in _routeSegments)
            {
                if (rs.BoundingBox.Height > 0)
                    if (rs.BoundingBox.Width > 0)
                    {
                        box.expand(rs.BoundingBox);
                    }
            }

            BoundingBox = box;
        }

        /// <summary>
        /// Example with 4 waypoints and 5 segments: segments 3 and 4 are taken off the map and
        /// RemoveRange(3, 2) drops them. With 2 waypoints and no segments, the loop adds one
        /// segment at i = 1. With fewer than two waypoints, every segment is removed.
        /// </summary>
        public void arrangeSegments()
        {
            if (_wayPoints.Count > 1)
            {
                for (int i = _wayPoints.Count - 1; i < _routeSegments.Count; i++)
                {
                    _routeSegments[i].removeFromMap(_map);
                }

                if (_routeSegments.Count > (_wayPoints.Count - 1))
                {
                    _routeSegments.RemoveRange(_wayPoints.Count - 1, _routeSegments.Count - (_wayPoints.Count - 1));
                }

                for (int i = 1; i < _wayPoints.Count; i++)
                {
                    if (i > _routeSegments.Count)
                    {
                        _routeSegments.Add(new RouteSegment());
                    }

                    RouteSegment rs = _routeSegments[i - 1];

                    // A segment end is reassigned when a different waypoint now sits at that
                    // position or the waypoint moved, as shown by GeoChanged.
                    if ((!Object.ReferenceEquals(_wayPoints[i - 1], rs.Start)) || (_wayPoints[i - 1].GeoChanged))
                    {
                        rs.Start = _wayPoints[i - 1] as RouteWayPointObject;
                    }

                    if ((!Object.ReferenceEquals(_wayPoints[i], rs.End)) || (_wayPoints[i].GeoChanged))
                    {
                        rs.End = _wayPoints[i] as RouteWayPointObject;
                    }

                    // Waypoint i−1 was already compared as End in the previous pass and as Start
                    // in this one, so its flag can be cleared now. The last waypoint is only an
                    // End, so it is cleared after the loop.
                    rs.Start.GeoChanged = false;               

                    rs.addToMap(_map, false);
                }

                // Segments are added with sortObjects false, so the map is sorted once here.
                _map.sortObjects();

                _wayPoints[_wayPoints.Count - 1].GeoChanged = false;

                calculateBoundingBox();
            }
            else
            {
                for (int i = 0; i < _routeSegments.Count; i++)
                {
                    _routeSegments[i].removeFromMap(_map);
                }

                _routeSegments.Clear();
            }
        }


        /// <summary>
        /// The base object is added first, then every segment, then every waypoint. The map is
        /// sorted once at the end instead of once per child.
        /// </summary>
        public override void addToMap(Map map, bool sortObjects)
        {
            base.addToMap(map, sortObjects);

            foreach (RouteSegment rs in _routeSegments)
            {
                rs.addToMap(map, false);
            }

            foreach (PointObject po in _wayPoints)
            {
                po.addToMap(map, false);
            }

            if (sortObjects)
            {
                map.sortObjects();
            }
        }

        /// <summary>
        /// The reverse of addToMap: children come off before the base object.
        /// </summary>
        public override void removeFromMap(Map map)
        {
            foreach (RouteSegment rs in _routeSegments)
            {
                rs.removeFromMap(map);
            }

            foreach (PointObject po in _wayPoints)
            {
                po.removeFromMap(map);
            }

            base.removeFromMap(map);
        }

        public override void updateGeometry(Map map)
        {
            foreach (RouteSegment rs in _routeSegments)
            {
                rs.updateGeometry(map);
            }

            foreach (PointObject po in _wayPoints)
            {
                po.updateGeometry(map);
            }
        }


        /// <summary>
        /// State changes on the route itself do nothing here. Waypoint selection goes through
        /// SelectedObject.
        /// </summary>
        protected override void HoverChanged()
        {
            return;
        }

        protected override void SelectedChanged()
        {
            return;
        }

        protected override void VisibleChanged()
        {
            return;
        }

        protected override void StrokeChanged()
        {
            return;
        }

        protected override void SelectedStrokeChanged()
        {
            return;
        }

        internal override void ClearChangedValues()
        {
            base.ClearChangedValues();
        }

        /// <summary>
        /// A route has no undo state to restore.
        /// </summary>
        internal override void DoRestore(UndoState state)
        {
            return;
        }
    }
}
