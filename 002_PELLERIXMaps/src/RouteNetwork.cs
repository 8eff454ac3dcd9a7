/*
 * Keeps a route graph of numbered points and the line segments between them, and keeps both on the
 * map, with each segment's end vertices and the points at its ends at the same position. Adding or
 * removing items in either list raises a handler. That handler assigns an ID when the ID is 0,
 * shows or removes the item on the map, attaches change handlers, and logs the change in
 * ChangedPoints or ChangedSegments. When a point or segment moves, the matching ends on the other
 * side are moved too. DoStore packages the logs and the changed properties as an undo state, and
 * DoRestore replays them in reverse.
 */
using System;
using PELLERIX.Common;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Specialized;
using WMGeo;

namespace PELLERIX.Maps
{
    /// <summary>
    /// Route graph drawn on a map. Each segment names its end points through StartPointID and
    /// EndPointID, and these match the IDs of entries in RoutePoints. The network's stroke settings
    /// are copied down to its segments.
    /// </summary>
    public class RouteNetwork : GeoObject
    {
        public override string TypeName
        {
            get { return "RouteNetwork"; }
        }

        public Map MapParent { get; set; }
        // PrivateFields
        private int _nextPointID = 1;
        private int _nextSegmentID = 1;
        /// <summary>
        /// Point IDs marked as the route start and end when the map is drawn; -1 marks none.
        /// </summary>
        private int _startPointID = -1;
        private int _endPointID = -1;
        // Constructors
        public RouteNetwork() : base()
        {
            this.StrokeThickness = 5.0f;
            this.SelectedStrokeThickness = 5.0f;
            // The handlers are attached once, in the constructor, so every change to either list
            // for the life of the network goes through them.
            this._routePoints.CollectionChanged += new NotifyCollectionChangedEventHandler(_routePoints_CollectionChanged);
            this._routePoints.ListClearing += new EventHandler(_routePoints_ListClearing);
            this._routeSegments.CollectionChanged += new NotifyCollectionChangedEventHandler(_routeSegments_CollectionChanged);
            this._routeSegments.ListClearing += new EventHandler(_routeSegments_ListClearing);
        }
        // Properties
        private GeoObjectList _routePoints = new GeoObjectList();
        public GeoObjectList RoutePoints
        {
            get { return _routePoints; }
        }
        private GeoObjectList _routeSegments = new GeoObjectList();
        public GeoObjectList RouteSegments
        {
            get { return _routeSegments; }
        }

        /// <summary>
        /// Setting the value logs the previous ID for undo, then redraws the children so the point
        /// colours follow the new start.
        /// </summary>
        public int StartPointID
        {
            get { return _startPointID; }
            set
            {
                this.StoreValue(UndoProperties.upStartPointID, this._startPointID);
                _startPointID = value;
                OnPropertyChanged("StartPointID", false);
                this.updateGeometry(_map);
            }
        }

        public int EndPointID
        {
            get { return _endPointID; }
            set
            {
                this.StoreValue(UndoProperties.upEndPointID, this._endPointID);
                _endPointID = value;
                OnPropertyChanged("EndPointID", false);
                this.updateGeometry(_map);
            }
        }

        /// <summary>
        /// Undo log of segment adds, removes and geometry changes since the last
        /// ClearChangedValues. Entries are added in the order the changes happened.
        /// </summary>
        internal List<UndoObjectListState> ChangedSegments = new List<UndoObjectListState>();
        internal List<UndoObjectListState> ChangedPoints = new List<UndoObjectListState>();

        /// <summary>
        /// The CollectionChanged switch below has no Reset case, so clearing the list is handled
        /// here. The handler walks the list's current items, so it only does its work if it runs
        /// while the items are still in the list. Each item is taken off the map and logged as a
        /// removal.
        /// </summary>
        private void _routeSegments_ListClearing(object sender, EventArgs e)
        {
            foreach (GeoObject o in this._routeSegments)
            {
                o.removeFromMap(_map);
                ChangedSegments.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, 0, o, null));
            }
        }

        private void _routePoints_ListClearing(object sender, EventArgs e)
        {
            foreach (GeoObject o in this._routePoints)
            {
                o.removeFromMap(_map);
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, 0, o, null));
            }
        }

        private void _routeSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GeoObject o in e.NewItems)
                    {
                        if (o.ID == 0)
                            o.ID = this.getNextSegmentID();
                        o.ParentNetwork = this;
                        (o as LineObject).ShowStartAndEndPoints = false;
                        o.Stroke = this.Stroke;
                        o.StrokeThickness = this.StrokeThickness;
                        o.SelectedStroke = this.SelectedStroke;
                        o.SelectedStrokeThickness = this.SelectedStrokeThickness;
                        o.addToMap(_map, true);
                        ChangedSegments.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, 0, o, null));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GeoObject o in e.OldItems)
                    {
                        o.removeFromMap(_map);
                        ChangedSegments.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, 0, o, null));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (GeoObject o in e.OldItems)
                    {
                        o.removeFromMap(_map);
                        ChangedSegments.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, 0, o, null));
                    }
                    foreach (GeoObject o in e.NewItems)
                    {
                        o.addToMap(_map, true);
                        ChangedSegments.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, 0, o, null));
                    }
                    break;
            }
            // Removing a handler that is not attached does nothing, so detaching and then
            // attaching leaves each segment with a single subscription, no matter how often this
            // runs.
            foreach (LineObject l in _routeSegments)
            {
                l.ObjectChanged -= new EventHandler(Lo_ObjectChanged);
                l.ObjectChanged += new EventHandler(Lo_ObjectChanged);
                l.ObjectGeoChanged -= new EventHandler(Lo_ObjectGeoChanged);
                l.ObjectGeoChanged += new EventHandler(Lo_ObjectGeoChanged);
            }
            this.calculateBoundingBox();
        }

        /// <summary>
        /// Snaps route points to a moved segment. The point whose ID is the segment's start goes to
        /// its first vertex, and the point whose ID is its end goes to its last vertex. Because of
        /// the else-if, a point that is both the start and the end only follows the first vertex. A
        /// position is written only when it differs, so points already in place are left as they
        /// are.
        /// </summary>
        private void Lo_ObjectGeoChanged(object sender, EventArgs e)
        {
            LineObject l = sender as LineObject;
            if ((l != null) && (l.PointCount > 0))
            {
                // check if points have to be marked changed
                foreach (PointObject p in this.RoutePoints)
                {
                    if ((p.ID == l.StartPointID) && (l.getPoint(0).Point != p.Point))
                        p.Point = l.getPoint(0).Point;
                    else if ((p.ID == l.EndPointID) && (l.getPoint(l.PointCount - 1).Point != p.Point))
                        p.Point = l.getPoint(l.PointCount - 1).Point;
                }
                this.ChangedSegments.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, l, null));
                this.calculateBoundingBox();
            }
        }

        private void Lo_ObjectChanged(object sender, EventArgs e)
        {
            this.invokeObjectChanged();    
        }

        /// <summary>
        /// Returns the current counter and then increments it, so IDs go 1, 2, 3… from the last
        /// reset.
        /// </summary>
        private int getNextPointID()
        {
            int id = _nextPointID;
            _nextPointID++;
            return id;
        }

        private int getNextSegmentID()
        {
            int id = _nextSegmentID;
            _nextSegmentID++;
            return id;
        }

        /// <summary>
        /// Does the same for points as the segment handler does for segments. Point IDs come from
        /// their own counter, and every item must be a PointObject. On Remove, the point's handlers
        /// are also detached.
        /// </summary>
        private void _routePoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GeoObject o in e.NewItems)
                    {
                        if (o.ID == 0)
                            o.ID = this.getNextPointID();
                        o.ParentNetwork = this;
                        o.addToMap(_map, true);
                        ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, 0, o, null));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GeoObject o in e.OldItems)
                    {
                        o.removeFromMap(_map);
                        o.ObjectChanged -= new EventHandler(po_ObjectChanged);
                        o.ObjectGeoChanged -= new EventHandler(Po_ObjectGeoChanged);
                        ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, 0, o, null));
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (GeoObject o in e.OldItems)
                    {
                        o.removeFromMap(_map);
                        ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, 0, o, null));
                    }
                    foreach (GeoObject o in e.NewItems)
                    {
                        o.addToMap(_map, true);
                        ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, 0, o, null));
                    }
                    break;
            }
            foreach (PointObject p in _routePoints)
            {
                p.ObjectChanged -= new EventHandler(po_ObjectChanged);
                p.ObjectChanged += new EventHandler(po_ObjectChanged);
                p.ObjectGeoChanged -= new EventHandler(Po_ObjectGeoChanged);
                p.ObjectGeoChanged += new EventHandler(Po_ObjectGeoChanged);
            }
            this.calculateBoundingBox();
        }

        /// <summary>
        /// Moves the segment ends that belong to a moved point. For each segment that has vertices
        /// and names this point as its start or end, the matching vertex is moved with
        /// movePointIntern. Segments already at that position are skipped. The change is then
        /// logged for undo, and the bounding box is recalculated.
        /// </summary>
        private void Po_ObjectGeoChanged(object sender, EventArgs e)
        {
            PointObject po = sender as PointObject;
            if (po != null)
            {
                // check if line points have to be changed
                foreach (LineObject l in this.RouteSegments)
                {
                    if (l.PointCount > 0)
                    {
                        if ((l.StartPointID == po.ID) && (l.getPoint(0).Point != po.Point))
                            l.movePointIntern(0, po.Point);
                        else if ((l.EndPointID == po.ID) && (l.getPoint(l.PointCount - 1).Point != po.Point))
                            l.movePointIntern(l.PointCount - 1, po.Point);

                    }
                }
                this.ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, po, null));
                this.calculateBoundingBox();
            }
        }

        private void po_ObjectChanged(object sender, EventArgs e)
        {
            this.invokeObjectChanged();
        }

        /// <summary>
        /// Points are cleared before segments. Each list's ListClearing handler takes its items off
        /// the map and logs them.
        /// </summary>
        public void Clear()
        {
            this._routePoints.Clear();
            this._routeSegments.Clear();
        }

        /// <summary>
        /// Linear search; returns the first segment with this ID, or null if there is none.
        /// </summary>
        public LineObject GetEdge(int segmentID)
        {
            foreach (LineObject l in this.RouteSegments)
            {
                if (l.ID == segmentID)
                    return l;
            }
            return null;
        }

        /// <summary>
        /// Collects every segment that starts or ends at the point. A segment whose start and end
        /// are both this point is added only once.
        /// </summary>
        public List<GeoObject> GetEdges(int routePointID)
        {
            List<GeoObject> edges = new List<GeoObject>();
            foreach (LineObject l in this.RouteSegments)
            {
                if ((l.StartPointID == routePointID) || (l.EndPointID == routePointID))
                    edges.Add(l);
            }
            return edges;
        }

        public int GetEdgeCount(int routePointID)
        {
            int count = 0;
            foreach (LineObject l in this.RouteSegments)
            {
                if ((l.StartPointID == routePointID) || (l.EndPointID == routePointID))
                    count++;
            }
            return count;
        }

        public GeoObject GetRoutePoint(int routePointID)
        {
            foreach (GeoObject o in this.RoutePoints)
            {
                if (o.ID == routePointID)
                    return o;
            }
            return null;
        }

        /// <summary>
        /// Returning right after Remove ends the loop, so the foreach does not go on over a list
        /// that has just changed. Only the first point with this ID is removed.
        /// </summary>
        public void RemoveRoutePoint(int routePointID)
        {
            foreach (PointObject pt in this.RoutePoints)
            {
                if (pt.ID == routePointID)
                {
                    this.RoutePoints.Remove(pt);
                    return;
                }
            }
        }

        /// <summary>
        /// Rebuilds RoutePoints from the segments' end IDs and sets both ID counters past the
        /// highest IDs found. A point is created only the first time its ID is seen, and it takes
        /// its position from that segment's first or last vertex. For example, segments (start 3,
        /// end 5) and (start 5, end 9) create points 3, 5 and 9, and _nextPointID becomes 10.
        /// Existing points are not removed first.
        /// </summary>
        public void GenerateRoutePointsFromSegments()
        {
            this._nextPointID = 1;
            this._nextSegmentID = 1;
            List<int> alreadyAddedPointIDs = new List<int>();
            foreach (LineObject l in this.RouteSegments)
            {
                if (!alreadyAddedPointIDs.Contains(l.StartPointID))
                {
                    PointObject po = new PointObject(PointObject.PointType.ptPOI);
                    po.ID = l.StartPointID;
                    po.Point = l.getPoint(0).Point;
                    po.calculateBoundingBox();
                    this.RoutePoints.Add(po);
                    alreadyAddedPointIDs.Add(l.StartPointID);
                    if (l.StartPointID >= this._nextPointID)
                        this._nextPointID = l.StartPointID + 1;
                }
                if (!alreadyAddedPointIDs.Contains(l.EndPointID))
                {
                    PointObject po = new PointObject(PointObject.PointType.ptPOI);
                    po.ID = l.EndPointID;
                    po.Point = l.getPoint(l.PointCount - 1).Point;
                    po.calculateBoundingBox();
                    this.RoutePoints.Add(po);
                    alreadyAddedPointIDs.Add(l.EndPointID);
                    if (l.EndPointID >= this._nextPointID)
                        this._nextPointID = l.EndPointID + 1;
                }
                // Keeps the next segment ID above every ID found, so the renumbering below can
                // only hand out IDs that are not in use.
                if (l.ID >= this._nextSegmentID)
                    this._nextSegmentID = l.ID + 1;
            }
            // check line ids to be unique
            alreadyAddedPointIDs.Clear();
            foreach (LineObject l in this.RouteSegments)
            {
                if (alreadyAddedPointIDs.Contains(l.ID))
                    l.ID = this.getNextSegmentID();
                alreadyAddedPointIDs.Add(l.ID);
            }
        }

        public event EventHandler SelectedPointChanged;
        /// <summary>
        /// The getter returns the first selected point, or null. The setter selects only the given
        /// point and clears all the others, so null deselects every point. Both notifications are
        /// raised even when nothing changed.
        /// </summary>
        public GeoObject SelectedPoint
        {
            get 
            {
                foreach (GeoObject o in _routePoints)
                {
                    if (o.Selected)
                        return o;
                }
                return null;
            }
            set
            {
                foreach (GeoObject o in _routePoints)
                {
                    if (o == value)
                        o.Selected = true;
                    else
                        o.Selected = false;
                }
                if (SelectedPointChanged != null)
                    SelectedPointChanged(this, null);
                OnPropertyChanged("SelectedPoint", false);
            }
        }

        public event EventHandler SelectedSegmentChanged;
        /// <summary>
        /// Works like SelectedPoint, but for segments.
        /// </summary>
        public GeoObject SelectedSegment
        {
            get 
            {
                foreach (GeoObject o in _routeSegments)
                {
                    if (o.Selected)
                        return o;
                }
                return null;
            }
            set
            {
                foreach (GeoObject o in _routeSegments)
                {
                    if (o == value)
                        o.Selected = true;
                    else
                        o.Selected = false;
                }
                if (SelectedSegmentChanged != null)
                    SelectedSegmentChanged(this, null);
                OnPropertyChanged("SelectedSegment", false);
            }
        }

        /// <summary>
        /// Total length is the sum of the segments' Length values. Points add nothing, and an empty
        /// network gives 0.
        /// </summary>
        protected override double calcLength()
        {
            double l = 0;
            foreach (LineObject line in _routeSegments)
            {
                l += line.Length;
            }
            return l;
        }

        /// <summary>
        /// Children are updated only when the zone really changes, so setting the same zone again
        /// does nothing.
        /// </summary>
        protected override void setUTMZone(int Zone)
        {
            if (_utmZone != Zone)
            {
                _utmZone = Zone;
                foreach (LineObject line in _routeSegments)
                {
                    line.UTMZone = _utmZone;
                }
                foreach (PointObject po in _routePoints)
                {
                    po.UTMZone = _utmZone;
                }
            }
        }

        /// <summary>
        /// The box is seeded with the first point's Mercator position and grown by every point. A
        /// segment's box counts only if both its height and width are above 0. A segment lying
        /// exactly along one axis, or one with no extent, is skipped, but the points at its ends
        /// still cover it.
        /// </summary>
        public override void calculateBoundingBox()
        {
            Box2D b = new Box2D();
            if (_routePoints.Count > 0)
            {
                b = new Box2D((_routePoints[0] as PointObject).PointMercator, (_routePoints[0] as PointObject).PointMercator);
                foreach (PointObject po in _routePoints)
                {
                    b.expand(po.PointMercator);
                }
            }
            foreach (LineObject lo in _routeSegments)
            {
                if (lo.BoundingBox.Height > 0)
                {
                    if (lo.BoundingBox.Width > 0)
                    {
                        b.expand(lo.BoundingBox);
                    }
                }
            }
            this.BoundingBox = b;
        }

        /// <summary>
        /// Segments are added before points, and the children are added without sorting. The map is
        /// sorted once at the end, if asked. Fill colours mark the start (aqua) and the end
        /// (magenta); all other points are yellow. If start and end are the same ID, the point is
        /// aqua, because the start is checked first.
        /// </summary>
        public override void addToMap(Map map, bool sortObjects)
        {
            base.addToMap(map, sortObjects);
            foreach (LineObject lo in _routeSegments)
            {
                lo.addToMap(map, false);
            }
            foreach (PointObject po in _routePoints)
            {
                if (po.ID == _startPointID)
                    po.Fill = System.Windows.Media.Brushes.Aqua;
                else if (po.ID == _endPointID)
                    po.Fill = System.Windows.Media.Brushes.Magenta;
                else
                    po.Fill = System.Windows.Media.Brushes.Yellow;
                po.addToMap(map, false);
            }
            if (sortObjects)
                map.sortObjects();
        }

        /// <summary>
        /// Children are removed first and the network itself last, the reverse of addToMap.
        /// </summary>
        public override void removeFromMap(Map map)
        {
            foreach (LineObject lo in _routeSegments)
            {
                lo.removeFromMap(map);
            }
            foreach (PointObject po in _routePoints)
            {
                po.removeFromMap(map);
            }
            base.removeFromMap(map);
        }

        /// <summary>
        /// The colour choice from addToMap is repeated here, so changing StartPointID or EndPointID
        /// (both call this method) recolours the points without adding them to the map again.
        /// </summary>
        public override void updateGeometry(Map map)
        {
            foreach (LineObject lo in _routeSegments)
            {
                lo.updateGeometry(map);
            }
            foreach (PointObject po in _routePoints)
            {
                if (po.ID == _startPointID)
                    po.Fill = System.Windows.Media.Brushes.Aqua;
                else if (po.ID == _endPointID)
                    po.Fill = System.Windows.Media.Brushes.Magenta;
                else
                    po.Fill = System.Windows.Media.Brushes.Yellow;
                po.updateGeometry(map);
            }
        }

        protected override void HoverChanged()
        {
        }

        /// <summary>
        /// Deselecting the network also clears the selected segment and the selected point.
        /// Selecting it leaves its children as they are.
        /// </summary>
        protected override void SelectedChanged()
        {
            if (!this.Selected)
            {
                this.SelectedSegment = null;
                this.SelectedPoint = null;
            }
        }

        protected override void VisibleChanged()
        {
            foreach (GeoObject o in this.RouteSegments)
            {
                o.Visible = this.Visible;
            }
            foreach (GeoObject o in this.RoutePoints)
            {
                o.Visible = this.Visible;
            }
        }

        /// <summary>
        /// Only segments take the stroke; the appearance of the points is set by the fill colours
        /// chosen in addToMap and updateGeometry.
        /// </summary>
        protected override void StrokeChanged()
        {
            foreach (GeoObject o in this.RouteSegments)
            {
                o.Stroke = this.Stroke;
                o.StrokeThickness = this.StrokeThickness;
            }
        }

        protected override void SelectedStrokeChanged()
        {
            foreach (GeoObject o in this.RouteSegments)
            {
                o.SelectedStroke = this.SelectedStroke;
                o.SelectedStrokeThickness = this.SelectedStrokeThickness;
            }
        }

        /// <summary>
        /// The logs are replaced with new lists rather than cleared, so the list objects that
        /// DoStore already passed into an undo state are not emptied.
        /// </summary>
        internal override void ClearChangedValues()
        {
            base.ClearChangedValues();
            foreach (LineObject o in this.RouteSegments)
            {
                o.ClearChangedValues();
            }
            foreach (PointObject o in this.RoutePoints)
            {
                o.ClearChangedValues();
            }
            this.ChangedSegments = new List<UndoObjectListState>();
            this.ChangedPoints = new List<UndoObjectListState>();
        }

        /// <summary>
        /// Each logged object stores its own state first, so that DoRestore can call Restore on it.
        /// The property changes and both logs then go into one RouteNetworkObjectUndoState.
        /// </summary>
        internal override UndoState DoStore()
        {
            foreach (UndoObjectListState o in this.ChangedSegments)
            {
                (o.Object as GeoObject).Store();
            }
            foreach (UndoObjectListState o in this.ChangedPoints)
            {
                (o.Object as GeoObject).Store();
            }
            return new RouteNetworkObjectUndoState(this.ChangedValues, this.ChangedSegments, this.ChangedPoints);
        }

        /// <summary>
        /// Start and end IDs are restored through their setters, which log the values again and
        /// redraw. Segment and point logs are then replayed from newest to oldest. An add or insert
        /// is undone by removing the item, and a remove is undone by adding it back. A uoChanged
        /// entry only restores the object's own state. These list operations fire the
        /// CollectionChanged handlers, so they are logged again.
        /// </summary>
        internal override void DoRestore(UndoState state)
        {
            foreach (KeyValuePair<UndoProperties, object> kvp in state.Properties)
            {
                switch (kvp.Key)
                {
                    case UndoProperties.upStartPointID: StartPointID = (int)kvp.Value; break;
                    case UndoProperties.upEndPointID: EndPointID = (int)kvp.Value; break;
                }
            }
            RouteNetworkObjectUndoState concreteState = state as RouteNetworkObjectUndoState;
            if (concreteState != null)
            {
                // restore segments
                for (int i = concreteState.Segments.Count - 1; i >= 0; i--)
                {
                    UndoObjectListState s = concreteState.Segments[i];
                    (s.Object as GeoObject).Restore();
                    switch (s.Operation)
                    {
                        case UndoObjectListOperation.uoAdd:
                        case UndoObjectListOperation.uoInsert:
                            this._routeSegments.Remove(s.Object as GeoObject);
                            break;
                        case UndoObjectListOperation.uoRemove:
                            this._routeSegments.Add(s.Object as GeoObject);
                            break;
                    }
                }
                // restore points
                for (int i = concreteState.Points.Count - 1; i >= 0; i--)
                {
                    UndoObjectListState s = concreteState.Points[i];
                    (s.Object as GeoObject).Restore();
                    switch (s.Operation)
                    {
                        case UndoObjectListOperation.uoAdd:
                        case UndoObjectListOperation.uoInsert:
                            this._routePoints.Remove(s.Object as GeoObject);
                            break;
                        case UndoObjectListOperation.uoRemove:
                            this._routePoints.Add(s.Object as GeoObject);
                            break;
                    }
                }
                this.updateGeometry(this._map);
            }
        }
    }
}
