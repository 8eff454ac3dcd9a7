/*
 * Models an editable map polyline whose vertices are PointObject instances, with LineRange index
 * pairs marking highlighted stretches and a progress overlay split off by cumulative point
 * distance. Each edit changes _points (shifting range indices to match), appends undo entries to
 * ChangedPoints or ChangedRanges, then calls generatePolyline to rebuild the WPF path geometry in
 * view coordinates and updateGeometry to add or remove paths and edit points on the map. DoStore
 * hands the change lists to an undo state and DoRestore replays them last to first.
 * FromText/ToText and the JSON methods convert the vertex list to and from LINESTRING text and
 * GeoJSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using WMGeo;

namespace PELLERIX.Maps
{
    public class LineObject : GeoObject
    {
        /// <summary>
        /// Pairs a range's Path with a flag recording whether it is currently added to the map, so
        /// updateGeometry and removeFromMap add or remove each path only when its flag says it is
        /// needed.
        /// </summary>
        protected class LineRangePath
        {
            public System.Windows.Shapes.Path Path { get; set; }
            public bool IsOnMap { get; set; }
        }

        /// <summary>
        /// Ordered vertices of the line. LineRange Start/End values are indices into this list, so
        /// every method that inserts, removes or reorders points must also adjust the ranges.
        /// </summary>
        protected List<PointObject> _points = new List<PointObject>();
        protected List<LineRange> _ranges = new List<LineRange>();
        protected List<LineLeg> _legs = new List<LineLeg>();
        /// <summary>
        /// Undo entries collected since the last ClearChangedValues. DoStore passes these list
        /// objects to the undo state, and DoRestore walks them from last to first to invert each
        /// step.
        /// </summary>
        internal List<UndoObjectListState> ChangedRanges = new List<UndoObjectListState>();
        internal List<UndoObjectListState> ChangedPoints = new List<UndoObjectListState>();
        private int _startPointID = 0;
        private int _endPointID = 0;
        /// <summary>
        /// One tag shared by every range path, taken from getNextTag in the constructor and
        /// assigned in generatePolyline.
        /// </summary>
        protected int _lineRangeTag = 0;
        private bool showStartAndEndPoints = true;
        private bool showEditPoints = true;
        private System.Windows.Media.Brush _editPointStroke = Brushes.Red;
        private double _editPointStrokeThickness = 1;
        private System.Windows.Media.Brush _editPointselectedStroke = Brushes.Orange;
        private double _editPointselectedStrokeThickness = 2;
        private System.Windows.Media.Brush _editPointhoverFill = Brushes.Lime;
        private System.Windows.Media.Brush _editPointFill = Brushes.Yellow;
        private System.Windows.Media.Brush _startEditPointFill = Brushes.Aqua;
        private System.Windows.Media.Brush _endEditPointFill = Brushes.Magenta;
        public static readonly DependencyProperty PointContextMenuProperty =
            DependencyProperty.Register("PointContextMenu", typeof(ContextMenu), typeof(LineObject),
            new PropertyMetadata(null));
        /// <summary>
        /// -1 means no vertex is selected; the same convention applies to _hoverPoint.
        /// </summary>
        protected int _selectedPoint = -1;
        protected int _hoverPoint = -1;
        /// <summary>
        /// Compared with each vertex's cumulative Distance in generatePolyline to decide which
        /// vertices belong to the progress path and which to the main path.
        /// </summary>
        protected double _ProgressValue = 0;
        protected System.Windows.Media.Brush _ProgressStroke = Brushes.Blue;
        private double _LineRangeStrokeThickness = 12;
        /// <summary>
        /// Tracks whether _polyline is currently added to the map, so removeFromMap and
        /// updateGeometry never remove a path that was not added.
        /// </summary>
        private bool _polylineOnMap;
        /// <summary>
        /// Vertex count of the main path as built by the last generatePolyline; updateGeometry and
        /// addToMap put the path on the map only when this exceeds 1.
        /// </summary>
        protected int _polylinePointCount = 0;
        protected System.Windows.Shapes.Path _polyline = new Path() { UseLayoutRounding = true };
        private bool _progressPolylineOnMap;
        protected int _progressPolylinePointCount = 0;
        protected System.Windows.Shapes.Path _progressPolyline = new Path() { UseLayoutRounding = true };

        /// <summary>
        /// Parallel to _ranges by index: entry i draws _ranges[i]. generatePolyline grows or trims
        /// this list to match the range count.
        /// </summary>
        protected List<LineRangePath> _rangePolylines = new List<LineRangePath>();
        /// <summary>
        /// Gives each path its own tag and binds the join and cap properties of both paths to this
        /// object's dependency properties, so setting StrokeLineJoin or a cap here restyles the
        /// lines. ClearChangedValues runs last so the default assignments above do not remain as
        /// pending undo changes.
        /// </summary>
        public LineObject() : base()
        {
            StrokeThickness = 5;
            SelectedStrokeThickness = 5;
            SelectedStroke = Brushes.Red;
            _lineRangeTag = getNextTag();
            _polyline.Tag = getNextTag();
            _progressPolyline.Tag = getNextTag();

            _polyline.SetBinding(Path.StrokeLineJoinProperty, new Binding("StrokeLineJoin") { Source = this });
            _polyline.SetBinding(Path.StrokeStartLineCapProperty, new Binding("StrokeStartLineCap") { Source = this });
            _polyline.SetBinding(Path.StrokeEndLineCapProperty, new Binding("StrokeEndLineCap") { Source = this });

            _progressPolyline.SetBinding(Path.StrokeLineJoinProperty, new Binding("StrokeLineJoin") { Source = this });
            _progressPolyline.SetBinding(Path.StrokeStartLineCapProperty, new Binding("StrokeStartLineCap") { Source = this });
            _progressPolyline.SetBinding(Path.StrokeEndLineCapProperty, new Binding("StrokeEndLineCap") { Source = this });

            ClearChangedValues();
        }

        public int StartPointID
        {
            get => _startPointID;
            set
            {
                // The old value is stored before it is overwritten so DoRestore can set it back
                // through this setter.
                StoreValue(UndoProperties.upStartPointID, _startPointID);
                _startPointID = value;
                OnPropertyChanged("StartPointID");
            }
        }
        public int EndPointID
        {
            get => _endPointID;
            set
            {
                StoreValue(UndoProperties.upEndPointID, _endPointID);
                _endPointID = value;
                OnPropertyChanged("EndPointID");
            }
        }

        /// <summary>
        /// Builds a route segment with the same start and end IDs, marked as routed. It passes this
        /// line's own PointObject instances rather than copies, while each range is duplicated
        /// through the LineRange copy constructor.
        /// </summary>
        public RouteNetworkRouteSegment ToRouteNetworkRouteSegment()
        {
            RouteNetworkRouteSegment rnrs = new RouteNetworkRouteSegment();
            rnrs.StartPointID = StartPointID;
            rnrs.EndPointID = EndPointID;
            rnrs.IsRouted = true;
            for (int i = 0; i < PointCount; i++)
            {
                rnrs.addPoint(getPoint(i), true);
            }
            for (int i = 0; i < getRangeCount(); i++)
            {
                rnrs.addRange(new LineRange(getRange(i)));
            }
            return rnrs;
        }
        /// <summary>
        /// Only ShowStartAndEndPoints records an undo value. Neither setter refreshes the map
        /// itself; the change appears on the next updateGeometry call.
        /// </summary>
        public bool ShowStartAndEndPoints { get => showStartAndEndPoints; set { StoreValue(UndoProperties.upShowStartAndEndPoints, showStartAndEndPoints); showStartAndEndPoints = value; OnPropertyChanged("ShowStartAndEndPoints"); } }
        public bool ShowEditPoints { get => showEditPoints; set { showEditPoints = value; OnPropertyChanged("ShowEditPoints"); } }
        /// <summary>
        /// The equality check keeps a repeated assignment from adding an undo entry or a redraw.
        /// Vertices receive this brush through initPoint when they are added; StrokeChanged then
        /// restyles the main and progress paths.
        /// </summary>
        public System.Windows.Media.Brush EditPointStroke
        {
            get { return _editPointStroke; }
            set
            {
                if (_editPointStroke != value)
                {
                    StoreValue(UndoProperties.upEditPointStroke, _editPointStroke);
                    _editPointStroke = value;
                    updateGeometry(_map);
                    StrokeChanged();
                    OnPropertyChanged("EditPointStroke");
                }
            }
        }
        public double EditPointStrokeThickness
        {
            get { return _editPointStrokeThickness; }
            set
            {
                if (_editPointStrokeThickness != value)
                {
                    StoreValue(UndoProperties.upEditPointStrokeThickness, _editPointStrokeThickness);
                    _editPointStrokeThickness = value;
                    updateGeometry(_map);
                    StrokeChanged();
                    OnPropertyChanged("EditPointStrokeThickness");
                }
            }
        }
        /// <summary>
        /// Same pattern as EditPointStroke, but SelectedStrokeChanged is the hook that restyles the
        /// paths.
        /// </summary>
        public System.Windows.Media.Brush EditPointSelectedStroke
        {
            get { return _editPointselectedStroke; }
            set
            {
                if (_editPointselectedStroke != value)
                {
                    StoreValue(UndoProperties.upEditPointSelectedStroke, _editPointselectedStroke);
                    _editPointselectedStroke = value;
                    updateGeometry(_map);
                    SelectedStrokeChanged();
                    OnPropertyChanged("EditPointSelectedStroke");
                }
            }
        }
        public double EditPointSelectedStrokeThickness
        {
            get { return _editPointselectedStrokeThickness; }
            set
            {
                if (_editPointselectedStrokeThickness != value)
                {
                    StoreValue(UndoProperties.upEditPointSelectedStrokeThickness, _editPointselectedStrokeThickness);
                    _editPointselectedStrokeThickness = value;
                    updateGeometry(_map);
                    SelectedStrokeChanged();
                    OnPropertyChanged("EditPointSelectedStrokeThickness");
                }
            }
        }
        /// <summary>
        /// Used by updateGeometry for interior vertices that lie in no range, and applied to new
        /// vertices by initPoint.
        /// </summary>
        public System.Windows.Media.Brush EditPointFill
        {
            get { return _editPointFill; }
            set
            {
                if (_editPointFill != value)
                {
                    StoreValue(UndoProperties.upEditPointFill, _editPointFill);
                    _editPointFill = value;
                    updateGeometry(_map);
                    OnPropertyChanged("EditPointFill");
                }
            }
        }


        /// <summary>
        /// Fill of vertex 0 in updateGeometry when no range covers it. Unlike EditPointFill, a
        /// change here stores no undo value.
        /// </summary>
        public System.Windows.Media.Brush StartEditPointFill
        {
            get { return _startEditPointFill; }
            set
            {
                if (_startEditPointFill != value)
                {
                    _startEditPointFill = value;
                    updateGeometry(_map);
                    OnPropertyChanged("StartEditPointFill");
                }
            }
        }
        /// <summary>
        /// Fill of the last vertex in updateGeometry when no range covers it; stores no undo value.
        /// </summary>
        public System.Windows.Media.Brush EndEditPointFill
        {
            get { return _endEditPointFill; }
            set
            {
                if (_endEditPointFill != value)
                {
                    _endEditPointFill = value;
                    updateGeometry(_map);
                    OnPropertyChanged("EndEditPointFill");
                }
            }
        }

        /// <summary>
        /// Applied to vertices only through initPoint, so it takes effect on points added after the
        /// change; no redraw is triggered here.
        /// </summary>
        public System.Windows.Media.Brush EditPointHoverFill
        {
            get { return _editPointhoverFill; }
            set
            {
                if (_editPointhoverFill != value)
                {
                    StoreValue(UndoProperties.upEditPointHoverFill, _editPointhoverFill);
                    _editPointhoverFill = value;
                    OnPropertyChanged("EditPointHoverFill");
                }
            }
        }

        /// <summary>
        /// Backed by PointContextMenuProperty, so it can be set or bound like any WPF dependency
        /// property.
        /// </summary>
        public ContextMenu PointContextMenu
        {
            get
            {
                return (ContextMenu)GetValue(PointContextMenuProperty);
            }
            set
            {
                SetValue(PointContextMenuProperty, value);
            }
        }
        /// <summary>
        /// Copies the line's edit-point styling onto a vertex. It returns the same instance so
        /// callers can wrap a new point inline, as SplitLine and addLineAtStart/addLineAtEnd do.
        /// </summary>
        private PointObject initPoint(PointObject p)
        {

            p.Fill = EditPointFill;
            p.HoverFill = EditPointHoverFill;
            p.Stroke = EditPointStroke;
            p.StrokeThickness = EditPointStrokeThickness;
            p.SelectedStroke = EditPointSelectedStroke;
            p.SelectedStrokeThickness = EditPointSelectedStrokeThickness;
            return p;
        }

        public int PointCount
        {
            get { return _points.Count; }
        }
        /// <summary>
        /// Appends p at the end and records a uoAdd entry with its index. For a second or later
        /// point the bounding box only grows. The first point triggers a full recalculation and
        /// fixes UTMZone from its position. With fast set, the rebuild, the geo-change event and
        /// the PointCount notification are skipped, so bulk loaders such as FromText add many
        /// points and rebuild once at the end.
        /// </summary>
        public virtual void addPoint(PointObject p, bool fast)
        {
            int index = PointCount;
            initPoint(p);

            _points.Insert(index, p);
            ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, index, p, null));
            if (PointCount > 1)
            {
                ExpandBoundingBox(p.PointMercator);
            }
            else
            {
                calculateBoundingBox();
                UTMZone = CoordConvert.GetZoneFromGeo(p.PointGeo2D);
            }
            if (!fast)
            {
                generatePolyline();
                updateGeometry(_map);
                invokeObjectGeoChanged();
                OnPropertyChanged("PointCount");
            }
        }

        public virtual void addPoint(PointObject p)
        {
            addPoint(p, false);
        }

        /// <summary>
        /// Range endpoints strictly after the removed index move down by one; an endpoint equal to
        /// it stays. Example: with range 2..5, removing point 3 gives 2..4, and removing point 2
        /// also gives 2..4 because Start 2 is not greater than 2. When p is not in the list, pos is
        /// -1 and the ranges are left alone.
        /// </summary>
        public virtual void removePoint(PointObject p)
        {
            int pos = _points.IndexOf(p);
            if (pos >= 0)
            {

                foreach (LineRange lr in _ranges)
                {
                    if (lr.Start > pos) lr.Start--;
                    if (lr.End > pos) lr.End--;
                }
            }
            _points.Remove(p);
            ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, pos, p, null));
            p.removeFromMap(_map);
            calculateBoundingBox();
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
            OnPropertyChanged("PointCount");
        }

        /// <summary>
        /// Same range shift as removePoint. The point leaves the map and is captured in the undo
        /// entry before RemoveAt, while _points[index] still refers to it.
        /// </summary>
        public virtual void removePointAt(int index)
        {
            if (index >= 0 && index < PointCount)
            {
                foreach (LineRange lr in _ranges)
                {
                    if (lr.Start > index) lr.Start--;
                    if (lr.End > index) lr.End--;
                }
                _points[index].removeFromMap(_map);
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, index, _points[index], null));
                _points.RemoveAt(index);
                calculateBoundingBox();
                generatePolyline();
                updateGeometry(_map);
                invokeObjectGeoChanged();
                OnPropertyChanged("PointCount");
            }
        }

        /// <summary>
        /// The live leg list. calcLength writes MaxDistance into each leg whenever the computed
        /// length changes.
        /// </summary>
        public List<LineLeg> Legs => _legs;

        /// <summary>
        /// Records one uoRemove per point with its original index, then empties the list. Ranges
        /// are not touched and may then point past the end; generatePolyline skips any range
        /// outside the point list. The bounding box is left as it was, since calculateBoundingBox
        /// does nothing on an empty list.
        /// </summary>
        public virtual void removeAllPoints()
        {
            for (int i = 0; i < _points.Count; i++)
            {
                _points[i].removeFromMap(_map);
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, i, _points[i], null));
            }
            _points.Clear();
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
            OnPropertyChanged("PointCount");
        }

        /// <summary>
        /// index may equal Count, which appends. Endpoints strictly greater than index move up by
        /// one. Example: with range 2..5, inserting at 3 gives 2..6; inserting at 2 gives 2..6 with
        /// Start still 2, so the new point becomes the range's first point; inserting at 5 leaves
        /// End 5, so the new point becomes the range end. An index outside 0..Count is silently
        /// ignored.
        /// </summary>
        public virtual void insertPoint(int index, PointObject p)
        {
            if (index >= 0 && index <= _points.Count)
            {
                if (index < _points.Count)
                {
                    foreach (LineRange lr in _ranges)
                    {
                        if (lr.Start > index) lr.Start++;
                        if (lr.End > index) lr.End++;
                    }
                }
                initPoint(p);
                _points.Insert(index, p);
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoInsert, index, p, null));
                if (PointCount > 1)
                {
                    ExpandBoundingBox(p.PointMercator);
                }
                else
                {
                    calculateBoundingBox();
                }
                generatePolyline();
                updateGeometry(_map);
                invokeObjectGeoChanged();
                OnPropertyChanged("PointCount");
            }
        }

        /// <summary>
        /// Returns null instead of throwing for an index outside 0..PointCount-1.
        /// </summary>
        public virtual PointObject getPoint(int index)
        {
            if (index >= 0 && index < PointCount)
            {
                return _points[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the vertex position in Mercator coordinates. The undo entry carries the vertex's
        /// own ChangedValues, which DoRestore applies back to that vertex. Out-of-range indices are
        /// ignored.
        /// </summary>
        public virtual void movePointMercator(int index, Point2D newPos)
        {
            if (index >= 0 && index < _points.Count)
            {
                _points[index].PointMercator = newPos;
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, index, _points[index], _points[index].ChangedValues));
                generatePolyline();
                updateGeometry(_map);
                invokeObjectGeoChanged();
            }
        }

        /// <summary>
        /// Same as movePointMercator, but the new position is given as a Point3D and assigned
        /// through PointObject.Point.
        /// </summary>
        public virtual void movePoint(int index, Point3D newPos)
        {
            if (index >= 0 && index < _points.Count)
            {
                _points[index].Point = newPos;
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, index, _points[index], _points[index].ChangedValues));
                generatePolyline();
                updateGeometry(_map);
                invokeObjectGeoChanged();
            }
        }
        /// <summary>
        /// Identical to movePoint except that invokeObjectGeoChanged is not raised, so geo-change
        /// listeners get no notification.
        /// </summary>
        public virtual void movePointIntern(int index, Point3D newPos)
        {
            if (index >= 0 && index < _points.Count)
            {
                _points[index].Point = newPos;
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, index, _points[index], _points[index].ChangedValues));
                generatePolyline();
                updateGeometry(_map);
            }
        }
        /// <summary>
        /// Removes vertices that simplifyShapeMark marks within tolerance err, measured on UTM
        /// coordinates. The old list object is saved as a uoReplacedList entry and each range's
        /// Start/End as a uoChanged entry. _points is then replaced by a new list rather than
        /// edited in place, so the saved list still holds every original vertex for DoRestore.
        /// </summary>
        public void Simplify(double err)
        {
            ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoReplacedList, 0, _points, null));
            foreach (LineRange lr in _ranges)
            {
                Dictionary<UndoProperties, object> v = new Dictionary<UndoProperties, object>();
                v[UndoProperties.upStart] = lr.Start;
                v[UndoProperties.upEnd] = lr.End;
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, lr, v));
            }

            List<Point3D> points = new List<Point3D>();
            foreach (PointObject p in _points)
            {
                points.Add(p.PointUTM);
            }
            List<int> removed = new List<int>();

            // Fills removed with the indices to drop; the points list itself is only read
            // afterwards.
            WMGeo.WMGeo.simplifyShapeMark(points, err, removed, 30);


            List<PointObject> newPoints = new List<PointObject>();
            for (int i1 = 0; i1 < _points.Count; i1++)
            {
                if (!removed.Contains(i1))
                {
                    newPoints.Add(_points[i1]);
                }
                else
                {
                    _points[i1].removeFromMap(_map);
                }
                // An endpoint equal to i1 is remapped to newPoints.Count - 1, the new index of the
                // last kept point at or before i1. Example: points 0..5 with {2,3} removed: range
                // 1..4 becomes 1..2, while range 1..3 collapses to 1..1. An endpoint on a removed
                // point 0 becomes -1.
                foreach (LineRange lr in _ranges)
                {
                    if (lr.Start == i1)
                    {
                        lr.Start = newPoints.Count - 1;
                    }
                    if (lr.End == i1)
                    {
                        lr.End = newPoints.Count - 1;
                    }
                }

            }
            _points = newPoints;
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
            OnPropertyChanged("PointCount");
        }
        /// <summary>
        /// Resamples the line at pointDistance spacing using WMGeo.rasterize. Each range with both
        /// endpoints set contributes its Start and End to importantIndex, and the code afterwards
        /// reads that list back as the ranges' new indices. As in Simplify, the old list and range
        /// bounds go into undo entries first, and _points is replaced rather than mutated.
        /// </summary>
        public void Rasterize(int pointDistance)
        {
            ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoReplacedList, 0, _points, null));
            foreach (LineRange lr in _ranges)
            {
                Dictionary<UndoProperties, object> v = new Dictionary<UndoProperties, object>();
                v[UndoProperties.upStart] = lr.Start;
                v[UndoProperties.upEnd] = lr.End;
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, lr, v));
            }
            List<object> points = new List<object>();
            for (int i1 = 0; i1 < PointCount; i1++)
            {
                points.Add(getPoint(i1));
            }
            List<int> importantIndex = new List<int>();
            for (int r = 0; r < getRangeCount(); r++)
            {
                LineRange lr = getRange(r);
                if (lr.Start > -1 && lr.End > -1)
                {
                    importantIndex.Add(lr.Start);
                    importantIndex.Add(lr.End);
                }
            }
            WMGeo.WMGeo.rasterize(points, "Point", pointDistance, false, importantIndex);
            List<int> bridgeIndex = new List<int>();
            // step walks importantIndex two entries per qualifying range, in the same order the
            // pairs were added above. Ranges of Type 1 also copy their new pair into bridgeIndex
            // for includeBridges.
            int step = 0;
            for (int r = 0; r < getRangeCount(); r++)
            {
                LineRange lr = getRange(r);
                if (lr.Start > -1 && lr.End > -1)
                {
                    lr.Start = importantIndex[step];
                    lr.End = importantIndex[step + 1];
                    if (lr.Type == 1)
                    {
                        bridgeIndex.Add(importantIndex[step]);
                        step++;
                        bridgeIndex.Add(importantIndex[step]);
                        step++;
                    }
                    else
                    {
                        step += 2;
                    }
                }
            }
            // Entries without a Parent are treated as points created by the rasterizer. They get
            // this line as Parent, the styling from initPoint, and a place on the map.
            for (int i1 = 0; i1 < points.Count; i1++)
            {
                PointObject po = points[i1] as PointObject;
                initPoint(po);
                if (po.Parent == null)
                {
                    po.Parent = this;
                    // Assigning Point to itself runs the Point setter again now that Parent is
                    // set.
                    po.Point = po.Point;
                    // A new point inherits the previous point's speed and then a time derived from
                    // it: previous time plus segment length divided by speed, in seconds. Example:
                    // 50 units from the previous point at speed 10 gives a time 5 seconds later.
                    // With no speed, a zero speed or a zero-length step, the previous time is
                    // copied.
                    po.Speed = (points[i1 - 1] as PointObject).Speed;
                    if (i1 > 0)
                    {
                        if ((points[i1 - 1] as PointObject).Time != null)
                        {
                            if (po.Speed.HasValue)
                            {
                                if (po.Speed.HasValue && (po.Speed.Value > 0))
                                {
                                    double d = (po.PointUTM2D - (points[i1 - 1] as PointObject).PointUTM2D).getNorm();
                                    double s = d / po.Speed.Value;
                                    if (s > 0)
                                    {
                                        po.Time = (points[i1 - 1] as PointObject).Time + TimeSpan.FromSeconds(s);
                                    }
                                    else
                                    {
                                        po.Time = (points[i1 - 1] as PointObject).Time;
                                    }
                                }
                                else
                                {
                                    po.Time = (points[i1 - 1] as PointObject).Time;
                                }
                            }
                            else
                            {
                                po.Time = (points[i1 - 1] as PointObject).Time;
                            }
                        }
                    }
                    po.addToMap(_map, false);
                }
            }
            // Heights between each bridge range's start/end index pair are replaced by a linear ramp.
            includeBridges(points, bridgeIndex);
            _points = points.Cast<PointObject>().ToList();
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
            OnPropertyChanged("PointCount");
        }

        /// <summary>
        /// Takes index pairs (start, end) and replaces the heights strictly between them with a
        /// linear ramp. Each point's fraction is its cumulative 2D UTM distance from the start
        /// divided by the pair's total length. Example: start height 100, end 110, segment lengths
        /// 30, 20 and 50 give 103 and 105 for the two inner points. Pairs that are out of range or
        /// have end not greater than start are skipped, and the endpoints keep their heights.
        /// </summary>
        private void includeBridges(List<object> points, List<int> importantIndex)
        {
            if (points.Count <= 1)
            {
                return;
            }
            int zone = CoordConvert.GetZoneFromGeo((points[0] as PointObject).PointGeo2D);

            for (int indexIndex = 0; indexIndex < importantIndex.Count; indexIndex += 2)
            {
                int si = importantIndex[indexIndex];
                int ei = importantIndex[indexIndex + 1];
                if ((si > -1) && (ei > -1) && (si < points.Count) && (ei < points.Count) && ei > si)
                {
                    double startHeight = (points[si] as PointObject).Point.Z;
                    double endHeight = (points[ei] as PointObject).Point.Z;
                    double allLength = 0;
                    // First pass: total length of the pair, which is the denominator of every
                    // fraction.
                    for (int i = si + 1; i <= ei; i++)
                    {
                        Point2D prevp = (points[i - 1] as PointObject).PointUTM2D;
                        Point2D cp = (points[i] as PointObject).PointUTM2D;
                        allLength += (cp - prevp).getNorm();
                    }
                    double currentLength = 0;
                    for (int i = si + 1; i < ei; i++)
                    {
                        Point2D prevp = (points[i - 1] as PointObject).PointUTM2D;
                        Point2D cp = (points[i] as PointObject).PointUTM2D;
                        currentLength += (cp - prevp).getNorm();
                        double fac = currentLength / allLength;
                        Point3D np = (points[i] as PointObject).Point;
                        // The new height is written back through the Point setter on the next
                        // line.
                        np.Z = startHeight * (1 - fac) + endHeight * fac;
                        (points[i] as PointObject).Point = np;
                    }
                }
            }
        }



        /// <summary>
        /// Builds the reversed order in a new list, so the list saved in the uoReplacedList entry
        /// keeps the original order for DoRestore. PointCount is unchanged, so no count
        /// notification is raised.
        /// </summary>
        public void Reverse()
        {
            ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoReplacedList, 0, _points, null));
            List<PointObject> newPoints = new List<PointObject>();
            for (int i1 = _points.Count - 1; i1 >= 0; i1--)
            {
                newPoints.Add(_points[i1]);
            }
            foreach (LineRange lr in _ranges)
            {
                Dictionary<UndoProperties, object> v = new Dictionary<UndoProperties, object>();
                v[UndoProperties.upStart] = lr.Start;
                v[UndoProperties.upEnd] = lr.End;
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, lr, v));
                int e = lr.Start;
                lr.Start = lr.End;
                lr.End = e;
            }
            _points = newPoints;
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
        }


        /// <summary>
        /// Splits at SelectedPoint, which must be an interior vertex; otherwise the line is
        /// unchanged and null is returned. The split vertex ends this line and, as a new copy,
        /// starts the returned line. The new line's vertices are fresh waypoints placed straight
        /// into its list, so they create no undo entries there.
        /// </summary>
        public LineObject SplitLine()
        {
            if (SelectedPoint > 0 && SelectedPoint < _points.Count - 1)
            {
                LineObject newLine = new LineObject();
                newLine.Name = Name;
                newLine.Stroke = Stroke;
                newLine.StrokeThickness = StrokeThickness;
                newLine.SelectedStroke = SelectedStroke;
                newLine.SelectedStrokeThickness = SelectedStrokeThickness;
                newLine.Visible = Visible;
                for (int i1 = SelectedPoint; i1 < _points.Count; i1++)
                {
                    newLine._points.Add(initPoint(PointObject.createWaypointGeo(_points[i1].Point, _points[i1].Name, newLine)));
                }
                List<LineRange> removedRanges = new List<LineRange>();
                // Example with SelectedPoint 4: range 2..7 is cut into 2..4 here and 0..3 in the
                // new line; range 5..8 moves to the new line as 1..4. A range ending exactly at 4
                // stays here untouched.
                foreach (LineRange lr in _ranges)
                {
                    if (lr.Start < SelectedPoint && lr.End > SelectedPoint)
                    {
                        newLine.addRange(new LineRange(0, lr.End - SelectedPoint, lr.Type, lr.MarkerColor));
                        Dictionary<UndoProperties, object> v = new Dictionary<UndoProperties, object>();
                        v[UndoProperties.upEnd] = lr.End;
                        ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, lr, v));
                        lr.End = SelectedPoint;
                    }
                    else if (lr.Start >= SelectedPoint)
                    {
                        newLine.addRange(new LineRange(lr.Start - SelectedPoint, lr.End - SelectedPoint, lr.Type, lr.MarkerColor));
                        ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, _ranges.IndexOf(lr), lr, null));
                        removedRanges.Add(lr);
                    }
                }
                // Ranges are removed only after the loop, because removing from _ranges while
                // iterating it with foreach would throw.
                foreach (LineRange lr in removedRanges)
                {
                    _ranges.Remove(lr);
                }
                // Points are recorded from the end backwards down to SelectedPoint + 1, each with
                // its current index, before the block is cut off in one RemoveRange call.
                for (int i1 = _points.Count - 1; i1 > SelectedPoint; i1--)
                {
                    _points[i1].removeFromMap(_map);
                    ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, i1, _points[i1], null));
                }
                _points.RemoveRange(SelectedPoint + 1, _points.Count - (SelectedPoint + 1));
                generatePolyline();
                updateGeometry(_map);
                invokeObjectGeoChanged();
                OnPropertyChanged("PointCount");
                return newLine;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Appends copies of line's vertices, skipping its first one, which is taken to coincide
        /// with this line's last vertex. index is this line's last index before the append.
        /// Example: with 5 points here (last index 4), the other line's range 0..2 becomes 4..6.
        /// </summary>
        public virtual void addLineAtEnd(LineObject line)
        {
            int index = PointCount - 1;
            for (int i1 = 1; i1 < line._points.Count; i1++)
            {
                PointObject p = line._points[i1];
                _points.Add(initPoint(PointObject.createWaypointGeo(p.Point, p.Name, this)));
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, _points.Count - 1, p, null));
            }
            foreach (LineRange lr in line._ranges)
            {
                // The appended ranges are offset like its points: its skipped first point is this
                // line's last point.
                _ranges.Add(new LineRange(lr.Start + index, lr.End + index, lr.Type, lr.MarkerColor));
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, _ranges.Count - 1, lr, null));
            }
            calculateBoundingBox();
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
            OnPropertyChanged("PointCount");
        }

        /// <summary>
        /// Inserts copies of line's vertices except its last, which is taken to coincide with this
        /// line's first vertex. Iterating backwards while inserting at 0 keeps their order: from A,
        /// B, C it inserts B, then A, giving A, B, then this line's old points.
        /// </summary>
        public virtual void addLineAtStart(LineObject line)
        {
            for (int i1 = line._points.Count - 2; i1 >= 0; i1--)
            {
                PointObject p = line._points[i1];
                _points.Insert(0, initPoint(PointObject.createWaypointGeo(p.Point, p.Name, this)));
                ChangedPoints.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, 0, p, null));
            }
            foreach (LineRange lr in _ranges)
            {
                Dictionary<UndoProperties, object> v = new Dictionary<UndoProperties, object>();
                v[UndoProperties.upStart] = lr.Start;
                v[UndoProperties.upEnd] = lr.End;
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoChanged, 0, lr, v));
                // Existing ranges move up by the number of points inserted.
                lr.Start += line.PointCount - 1;
                lr.End += line.PointCount - 1;
            }
            // The other line's ranges keep their indices unchanged, because its points occupy the
            // same positions at the front of this list.
            foreach (LineRange lr in line._ranges)
            {
                LineRange lrnew = new LineRange(lr.Start, lr.End, lr.Type, lr.MarkerColor);
                _ranges.Add(lrnew);
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, _ranges.Count - 1, lrnew, null));
            }
            calculateBoundingBox();
            generatePolyline();
            updateGeometry(_map);
            invokeObjectGeoChanged();
            OnPropertyChanged("PointCount");
        }
        /// <summary>
        /// Indices are not checked here; generatePolyline draws only ranges that fit inside the
        /// current point list. The range's RangeChanging event is wired to Lr_RangeChanging, which
        /// has an empty body.
        /// </summary>
        public void addRange(LineRange lr)
        {
            _ranges.Add(lr);
            lr.RangeChanging += Lr_RangeChanging;
            ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoAdd, _ranges.Count - 1, lr, null));
            generatePolyline();
            updateGeometry(_map);
        }

        private void Lr_RangeChanging(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The index is taken before removal so DoRestore can insert the range back at the same
        /// position.
        /// </summary>
        public void removeRange(LineRange lr)
        {
            ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, _ranges.IndexOf(lr), lr, null));
            _ranges.Remove(lr);
            lr.RangeChanging -= Lr_RangeChanging;
            generatePolyline();
            updateGeometry(_map);
        }
        /// <summary>
        /// Removing from the back records indices n-1 down to 0. DoRestore replays them last to
        /// first, inserting at 0, 1, ..., n-1, which rebuilds the original order.
        /// </summary>
        public void RemoveRanges()
        {
            for (int i = _ranges.Count - 1; i >= 0; i--)
            {
                LineRange lr = _ranges[i];
                ChangedRanges.Add(new UndoObjectListState(UndoObjectListOperation.uoRemove, _ranges.IndexOf(lr), lr, null));
                _ranges.Remove(lr);
                lr.RangeChanging -= Lr_RangeChanging;
            }

            generatePolyline();
            updateGeometry(_map);
        }


        /// <summary>
        /// Returns null for an index outside the range list.
        /// </summary>
        public LineRange getRange(int index)
        {
            if (index >= 0 && index < _ranges.Count)
            {
                return _ranges[index];
            }
            else
            {
                return null;
            }
        }
        public int getRangeCount()
        {
            return _ranges.Count;
        }

        /// <summary>
        /// Returns the first range in list order that contains pointIndex, so with overlapping
        /// ranges 2..5 and 4..8, point 4 maps to the first. End == -1 counts as open to the end of
        /// the line, and ranges with Start -1 never match.
        /// </summary>
        public LineRange getRangeFromPoint(int pointIndex)
        {
            foreach (LineRange lr in _ranges)
            {
                if (lr.Start > -1 && pointIndex >= lr.Start)
                {
                    if (pointIndex <= lr.End || lr.End == -1)
                    {
                        return lr;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// This name is written as the type property of GeoJSON features in ToJSON and
        /// GetJSONFeature.
        /// </summary>
        public override String TypeName
        {
            get
            {
                return "Line";
            }
        }
        /// <summary>
        /// Clears the flag on the old vertex before setting it on the new one. Assigning -1 or any
        /// out-of-range value only clears the selection. Selection changes are not recorded for
        /// undo.
        /// </summary>
        public int SelectedPoint
        {
            get => _selectedPoint;
            set
            {
                if (_selectedPoint >= 0 && _selectedPoint < _points.Count)
                {
                    _points[_selectedPoint].Selected = false;
                }
                _selectedPoint = value;
                if (_selectedPoint >= 0 && _selectedPoint < _points.Count)
                {
                    _points[_selectedPoint].Selected = true;
                }
                OnPropertyChanged("SelectedPoint");
            }
        }
        /// <summary>
        /// Same pattern as SelectedPoint, driving each vertex's Hover flag.
        /// </summary>
        public int HoverPoint
        {
            get => _hoverPoint;
            set
            {
                if (_hoverPoint >= 0 && _hoverPoint < _points.Count)
                {
                    _points[_hoverPoint].Hover = false;
                }
                _hoverPoint = value;
                if (_hoverPoint >= 0 && _hoverPoint < _points.Count)
                {
                    _points[_hoverPoint].Hover = true;
                }
                OnPropertyChanged("HoverPoint");
            }
        }
        /// <summary>
        /// Read when updateGeometry or addToMap styles the progress path, so a change appears on
        /// the next of those calls.
        /// </summary>
        public System.Windows.Media.Brush ProgressStroke
        {
            get => _ProgressStroke;
            set
            {
                _ProgressStroke = value;
                OnPropertyChanged("ProgressStroke");
            }
        }
        /// <summary>
        /// The paths are rebuilt only when the value differs, but the change notification is raised
        /// on every assignment.
        /// </summary>
        public double ProgressValue
        {
            get => _ProgressValue;
            set
            {
                if (_ProgressValue != value)
                {
                    _ProgressValue = value;
                    generatePolyline();
                    updateGeometry(_map);
                }
                OnPropertyChanged("ProgressValue");
            }
        }
        /// <summary>
        /// Applied to the range paths on the next updateGeometry or addToMap call.
        /// </summary>
        public double LineRangeStrokeThickness
        {
            get => _LineRangeStrokeThickness;
            set
            {
                StoreValue(UndoProperties.upLineRangeStrokeThickness, _LineRangeStrokeThickness);
                _LineRangeStrokeThickness = value;
                OnPropertyChanged("LineRangeStrokeThickness");
            }
        }

        /// <summary>
        /// Bounding box in Mercator coordinates over all vertices. An empty line returns early and
        /// keeps its previous box. UTMZone is derived from the first vertex only while it still
        /// holds the int.MinValue sentinel.
        /// </summary>
        public override void calculateBoundingBox()
        {
            if (_points.Count == 0)
            {
                return;
            }
            if (UTMZone == int.MinValue)
            {
                UTMZone = CoordConvert.GetZoneFromGeo(_points[0].PointGeo2D);
            }
            Box2D box = new Box2D(_points[0].PointMercator, _points[0].PointMercator);
            foreach (PointObject ip in _points)
            {
                box.expand(ip.PointMercator);
            }
            BoundingBox = box;
        }

        /// <summary>
        /// Only the main and progress paths count; range paths and edit points do not.
        /// </summary>
        public override bool IsMouseOver
        {
            get
            {
                return _polyline.IsMouseOver || _progressPolyline.IsMouseOver;
            }
        }

        /// <summary>
        /// The on-map flags keep it from removing a path that is not on the map, and they are
        /// cleared so a later addToMap or updateGeometry adds the paths again.
        /// </summary>
        public override void removeFromMap(Map map)
        {
            if (map == null)
            {
                return;
            }
            if (_polylineOnMap)
            {
                map.removeObject(_polyline);
            }
            _polylineOnMap = false;
            if (_progressPolylineOnMap)
            {
                map.removeObject(_progressPolyline);
            }
            _progressPolylineOnMap = false;
            foreach (LineRangePath lrp in _rangePolylines)
            {
                if (lrp.IsOnMap)
                {
                    map.removeObject(lrp.Path);
                }
                lrp.IsOnMap = false;
            }
            foreach (PointObject ip in _points)
            {
                ip.removeFromMap(map);
            }
            base.removeFromMap(map);
        }
        /// <summary>
        /// Syncs map membership with the current state. Edit points are shown only while the line
        /// is selected, visible and ShowEditPoints is set; otherwise all are removed. Range paths
        /// are added when missing and restyled. The main and progress paths are on the map exactly
        /// when their last built geometry has more than one point. Then both paths are restyled for
        /// the selection state.
        /// </summary>
        public override void updateGeometry(Map map)
        {
            if (map == null)
            {
                return;
            }
            if (Selected && Visible && ShowEditPoints)
            {
                Vector2D ve = new Vector2D();
                for (int i1 = 0; i1 < _points.Count; i1++)
                {
                    PointObject po = _points[i1];
                    Point2D p = map.mercatorToView(po.PointMercator);
                    // A vertex is removed when it lies outside the extended view. At or below
                    // ShowEditPointsZoomLevel it is also removed unless it is the first or last
                    // vertex with ShowStartAndEndPoints on, so at low zoom only the endpoints
                    // remain.
                    if (!map.pointInViewExtended(p) || ((((!showStartAndEndPoints) || (i1 != 0 && i1 != _points.Count - 1)) && map.ZoomLevel <= Map.ShowEditPointsZoomLevel)))
                    {
                        po.removeFromMap(map);
                    }
                    else
                    {
                        if (showStartAndEndPoints || (i1 != 0 && i1 != PointCount - 1))
                        {
                            if (i1 < _points.Count - 1)
                            {
                                // Direction points from this vertex toward the next one in view
                                // space. The last vertex has no next one, so it reuses the value
                                // ve kept from the previous iteration.
                                ve = map.mercatorToView(_points[i1 + 1].PointMercator) - p;
                            }
                            po.WayPointDirection = ve.getNormalized();
                            // A covering range's MarkerColor takes precedence over the start, end
                            // and default fills.
                            LineRange lr = getRangeFromPoint(i1);
                            if (lr != null)
                            {
                                po.Fill = lr.MarkerColor;
                            }
                            else
                            {
                                if (i1 == 0)
                                    po.Fill = StartEditPointFill;
                                else if (i1 == _points.Count - 1)
                                    po.Fill = EndEditPointFill;
                                else
                                    po.Fill = EditPointFill;
                            }


                            po.addToMap(map, false);
                        }
                    }
                }

                // Called once after the loop rather than once per added vertex.
                map.sortObjects();
            }
            else
            {
                foreach (PointObject po in _points)
                {
                    po.removeFromMap(map);
                }
            }
            foreach (LineRangePath lrp in _rangePolylines)
            {
                if (!lrp.IsOnMap)
                {
                    map.addObject(lrp.Path);
                }
                lrp.Path.StrokeThickness = LineRangeStrokeThickness;
                lrp.IsOnMap = true;
            }
            // A path with fewer than two points draws nothing, so it is taken off the map instead.
            if (_polylinePointCount > 1 && !_polylineOnMap)
            {
                map.addObject(_polyline);
                _polylineOnMap = true;
            }
            else
            {
                if (_polylinePointCount <= 1 && _polylineOnMap)
                {
                    map.removeObject(_polyline);
                    _polylineOnMap = false;
                }
            }
            if (_progressPolylinePointCount > 1 && !_progressPolylineOnMap)
            {
                map.addObject(_progressPolyline);
                _progressPolylineOnMap = true;
            }
            else
            {
                if (_progressPolylinePointCount <= 1 && _progressPolylineOnMap)
                {
                    map.removeObject(_progressPolyline);
                    _progressPolylineOnMap = false;
                }
            }

            _polyline.Stroke = Selected ? SelectedStroke : Stroke;
            _polyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
            _progressPolyline.Stroke = _ProgressStroke;
            _progressPolyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
        }
        /// <summary>
        /// Bound in the constructor and in generatePolyline to every path this line owns, so one
        /// assignment restyles all of them. Defaults to Round, as registered below.
        /// </summary>
        public PenLineJoin StrokeLineJoin
        {
            get { return (PenLineJoin)GetValue(StrokeLineJoinProperty); }
            set { SetValue(StrokeLineJoinProperty, value); }
        }

        public PenLineCap StrokeEndLineCap
        {
            get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); }
            set { SetValue(StrokeEndLineCapProperty, value); }
        }


        public PenLineCap StrokeStartLineCap
        {
            get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); }
            set { SetValue(StrokeStartLineCapProperty, value); }
        }
        /// <summary>
        /// Rebuilds all path geometry from the vertices in view coordinates. It does nothing while
        /// no map is set, so edits made before addToMap are drawn when addToMap calls it. Vertices
        /// whose cumulative Distance is below _ProgressValue go into the progress path; the rest go
        /// into the main path. Range paths are then resized to match _ranges and refilled.
        /// </summary>
        public virtual void generatePolyline()
        {
            if (_map == null)
            {
                return;
            }

            bool first = true;
            bool firstProgress = true;
            PathGeometry pg = new PathGeometry();
            PathGeometry ppg = new PathGeometry();
            PolyLineSegment pls = new PolyLineSegment();
            PolyLineSegment pps = new PolyLineSegment();
            System.Windows.Point firstP = new System.Windows.Point();
            System.Windows.Point startProgress = new System.Windows.Point();
            double distPrev = 0;
            double distAfter = 0;
            double distSum = 0;
            Point2D prev = new Point2D();

            foreach (PointObject po in _points)
            {
                Point2D p = _map.mercatorToView(po.PointMercator);
                if (first)
                {
                    prev = p;
                    firstP = new System.Windows.Point(p.X, p.Y);
                    distSum = po.Distance;
                    first = false;
                }
                else
                {
                    // Distance is treated as cumulative along the line: distPrev is the length of
                    // the segment ending here and distAfter the distance reached at this vertex.
                    // For the first vertex distAfter stays 0, so with ProgressValue 0 everything
                    // falls into the main path.
                    distPrev = po.Distance - distSum;
                    distAfter = po.Distance;
                    distSum = po.Distance;
                }

                if (distAfter < _ProgressValue)
                {
                    pps.Points.Add(new System.Windows.Point(p.X, p.Y));
                }
                else
                {
                    // At the first vertex at or beyond the progress value, an interpolated split
                    // point is added to both paths so they meet. Example: previous vertex at 100,
                    // this one at 150, progress 120: distPrev 50, lengthToGo -30, frac -0.6, so
                    // the split lies 40% of the way from the previous vertex to this one.
                    if (firstProgress)
                    {
                        if (_ProgressValue > 0 && distPrev > 0 && distAfter > 0)
                        {
                            double lengthToGo = _ProgressValue - distAfter;
                            double frac = lengthToGo / distPrev;
                            Vector2D vect = p - prev;
                            Vector2D stepVect = vect * frac;
                            Point2D stp = p + stepVect;
                            startProgress = new System.Windows.Point(stp.X, stp.Y);
                            pps.Points.Add(startProgress);
                            pls.Points.Add(startProgress);
                        }
                        else
                        {
                            // Without a usable segment (progress 0, or a zero-length step) the
                            // main path simply starts at this vertex.
                            startProgress = new System.Windows.Point(p.X, p.Y);
                        }
                        firstProgress = false;
                    }
                    pls.Points.Add(new System.Windows.Point(p.X, p.Y));
                }
                prev = p;
            }

            if (pls.Points.Count > 0)
            {
                pg.Figures.Add(new PathFigure() { StartPoint = startProgress, Segments = { pls } });
            }
            if (pps.Points.Count > 0)
            {
                ppg.Figures.Add(new PathFigure() { StartPoint = firstP, Segments = { pps } });
            }

            // These counts decide in updateGeometry and addToMap whether each path belongs on the
            // map.
            _polylinePointCount = pls.Points.Count;
            _progressPolylinePointCount = pps.Points.Count;

            _polyline.Data = pg;
            _progressPolyline.Data = ppg;

            // Coordinates are in view space; the map's GeneralTransform is attached to each
            // geometry rather than applied to the points.
            pg.Transform = _map.GeneralTransform;
            ppg.Transform = _map.GeneralTransform;

            // Paths beyond the current range count are taken off the map first and then dropped,
            // so no orphaned path stays drawn.
            for (int i = _ranges.Count; i < _rangePolylines.Count; i++)
            {
                if (_rangePolylines[i].IsOnMap)
                {
                    _map.removeObject(_rangePolylines[i].Path);
                }
            }
            if (_ranges.Count < _rangePolylines.Count)
            {
                _rangePolylines.RemoveRange(_ranges.Count, _rangePolylines.Count - _ranges.Count);
            }
            for (int i = 0; i < _ranges.Count; i++)
            {
                LineRange lr = _ranges[i];
                LineRangePath lrp = null;
                // Existing paths are reused by index; a missing one is created with the same cap
                // and join bindings as the main path.
                if (i < _rangePolylines.Count)
                {
                    lrp = _rangePolylines[i];
                }
                else
                {
                    lrp = new LineRangePath();
                    lrp.Path = new Path() { UseLayoutRounding = true };
                    lrp.Path.SetBinding(Path.StrokeLineJoinProperty, new Binding("StrokeLineJoin") { Source = this });
                    lrp.Path.SetBinding(Path.StrokeStartLineCapProperty, new Binding("StrokeStartLineCap") { Source = this });
                    lrp.Path.SetBinding(Path.StrokeEndLineCapProperty, new Binding("StrokeEndLineCap") { Source = this });
                    _rangePolylines.Add(lrp);
                }
                // A range is drawn only if 0 <= Start < End <= last index. A range failing this
                // check keeps its path in the list, so every path stays at its range's index, but
                // the path gets no update in this pass.
                if ((lr.Start >= 0 && lr.Start < (PointCount - 1)) && (lr.End > lr.Start && lr.End <= (PointCount - 1)))
                {
                    // Types 1, 2 and 3 get fixed colours. Any other type keeps the path's current
                    // Stroke, which for a newly created path is none.
                    switch (lr.Type)
                    {
                        case 1:
                            lrp.Path.Stroke = Brushes.Blue;
                            break;
                        case 2:
                            lrp.Path.Stroke = Brushes.Red;
                            break;
                        case 3:
                            lrp.Path.Stroke = Brushes.Violet;
                            break;
                    }
                    lrp.Path.Tag = _lineRangeTag;

                    PathGeometry pgl = new PathGeometry();
                    PolyLineSegment plsl = new PolyLineSegment();
                    // Start and End are both inclusive, so range 2..4 draws through vertices 2, 3
                    // and 4.
                    for (int j = lr.Start; j <= lr.End; j++)
                    {
                        Point2D p = _map.mercatorToView(_points[j].PointMercator);
                        plsl.Points.Add(new System.Windows.Point(p.X, p.Y));
                    }
                    if (plsl.Points.Count > 0)
                    {
                        pgl.Figures.Add(new PathFigure() { StartPoint = plsl.Points[0], Segments = { plsl } });
                    }
                    lrp.Path.Data = pgl;
                    pgl.Transform = _map.GeneralTransform;
                }
            }
        }

        public static readonly DependencyProperty StrokeLineJoinProperty = DependencyProperty.Register("StrokeLineJoin", typeof(PenLineJoin), typeof(LineObject), new PropertyMetadata(PenLineJoin.Round));
        public static readonly DependencyProperty StrokeEndLineCapProperty = DependencyProperty.Register("StrokeEndLineCap", typeof(PenLineCap), typeof(LineObject), new PropertyMetadata(PenLineCap.Round));
        public static readonly DependencyProperty StrokeStartLineCapProperty = DependencyProperty.Register("StrokeStartLineCap", typeof(PenLineCap), typeof(LineObject), new PropertyMetadata(PenLineCap.Round));

        /// <summary>
        /// Geometry is generated before the paths are added, so each path already has Data when it
        /// appears on the map. generatePolyline and updateGeometry use the _map field, so they run
        /// after the base call.
        /// </summary>
        public override void addToMap(Map map, bool sortObjects)
        {
            if (map == null)
            {
                return;
            }
            base.addToMap(map, sortObjects);

            _polyline.Stroke = Selected ? SelectedStroke : Stroke;
            _polyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
            _progressPolyline.Stroke = _ProgressStroke;
            _progressPolyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;

            generatePolyline();
            updateGeometry(_map);

            foreach (LineRangePath lrp in _rangePolylines)
            {
                lrp.Path.StrokeThickness = LineRangeStrokeThickness;
                map.addObject(lrp.Path);
                lrp.IsOnMap = true;
            }
            if (_polylinePointCount > 1)
            {
                map.addObject(_polyline);
                _polylineOnMap = true;
            }

            if (_progressPolylinePointCount > 1)
            {
                map.addObject(_progressPolyline);
                _progressPolylineOnMap = true;
            }

        }

        /// <summary>
        /// The line itself shows no hover state; vertex hover is handled through HoverPoint.
        /// </summary>
        protected override void HoverChanged()
        {
        }

        /// <summary>
        /// Collapsing keeps the paths in the map while hiding them. updateGeometry then removes the
        /// edit points, because it shows them only while Visible is true.
        /// </summary>
        protected override void VisibleChanged()
        {
            _polyline.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            _progressPolyline.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (_map != null)
            {
                updateGeometry(_map);
            }
        }
        protected override void SelectedChanged()
        {
            if (_map != null)
            {
                updateGeometry(_map);
            }
        }

        /// <summary>
        /// The progress path keeps _ProgressStroke as its colour; only its thickness follows the
        /// selection state.
        /// </summary>
        protected override void StrokeChanged()
        {
            _polyline.Stroke = Selected ? SelectedStroke : Stroke;
            _polyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
            _progressPolyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
        }

        protected override void SelectedStrokeChanged()
        {
            _polyline.Stroke = Selected ? SelectedStroke : Stroke;
            _polyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
            _progressPolyline.StrokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
        }
        /// <summary>
        /// The last length written to the legs, so MaxDistance is updated only when the length
        /// actually changes.
        /// </summary>
        private double lastLength = double.MinValue;
        /// <summary>
        /// Sums the 2D UTM distances between consecutive vertices and returns 0 for fewer than two.
        /// Example: UTM points (0,0), (3,4), (3,10) give 5 + 6 = 11. When the result differs from
        /// lastLength, each leg's MaxDistance becomes one thousandth of it.
        /// </summary>
        protected override double calcLength()
        {
            if (_points.Count <= 1)
            {
                return 0;
            }
            UTMZone = CoordConvert.GetZoneFromGeo(_points[0].PointGeo2D);

            double len = 0;
            for (int i = 1; i < PointCount; i++)
            {
                Point2D cur = getPoint(i).PointUTM2D;
                Point2D prev = getPoint(i - 1).PointUTM2D;
                len += (cur - prev).getNorm();
            }
            if (lastLength != len)
            {
                lastLength = len;
                foreach (LineLeg ll in Legs)
                {
                    ll.MaxDistance = len / 1000;
                }
            }

            return len;
        }
        /// <summary>
        /// Pushes the line's zone to every vertex, so all vertices report UTM coordinates in the
        /// same zone.
        /// </summary>
        protected override void setUTMZone(int Zone)
        {
            _utmZone = Zone;
            foreach (PointObject p in _points)
            {
                p.UTMZone = _utmZone;
            }
        }
        /// <summary>
        /// New list objects are created instead of clearing the old ones, because DoStore passed
        /// the old lists to an undo state and clearing them would empty that state too.
        /// </summary>
        internal override void ClearChangedValues()
        {
            base.ClearChangedValues();
            ChangedRanges = new List<UndoObjectListState>();
            foreach (PointObject po in _points)
            {
                po.ClearChangedValues();
            }
            ChangedPoints = new List<UndoObjectListState>();
        }
        /// <summary>
        /// Bundles the line's own property changes with the range and point change lists into one
        /// undo state.
        /// </summary>
        internal override UndoState DoStore()
        {
            return new LineObjectUndoState(ChangedValues, ChangedRanges, ChangedPoints);
        }
        /// <summary>
        /// Restores plain properties first, through their setters, which record new undo values. It
        /// then inverts point entries from last to first: adds and inserts are removed, removals
        /// are reinserted at their index, a replaced list is put back as the saved object, and
        /// changed points get their old property values. Range entries follow, so their saved
        /// Start/End values are written last and override the index shifts made by removePointAt
        /// and insertPoint during the point replay.
        /// </summary>
        internal override void DoRestore(UndoState state)
        {
            foreach (KeyValuePair<UndoProperties, object> v in state.Properties)
            {
                switch (v.Key)
                {
                    case UndoProperties.upStartPointID:
                        StartPointID = ((int)v.Value);
                        break;
                    case UndoProperties.upEndPointID:
                        EndPointID = ((int)v.Value);
                        break;
                    case UndoProperties.upLineRangeStrokeThickness:
                        LineRangeStrokeThickness = ((double)v.Value);
                        break;
                    case UndoProperties.upShowStartAndEndPoints:
                        ShowStartAndEndPoints = ((bool)v.Value);
                        break;
                }
            }
            LineObjectUndoState lus = state as LineObjectUndoState;
            if (lus != null)
            {
                for (int oi = lus.Points.Count - 1; oi >= 0; oi--)
                {
                    UndoObjectListState uol = lus.Points[oi];
                    switch (uol.Operation)
                    {
                        case UndoObjectListOperation.uoAdd:
                        case UndoObjectListOperation.uoInsert:
                            removePointAt(uol.Index);
                            break;
                        case UndoObjectListOperation.uoRemove:
                            insertPoint(uol.Index, uol.Object as PointObject);
                            break;
                        case UndoObjectListOperation.uoReplacedList:
                            {
                                _points = uol.Object as List<PointObject>;
                                break;
                            }
                        case UndoObjectListOperation.uoChanged:
                            {
                                PointObject o = uol.Object as PointObject;
                                foreach (KeyValuePair<UndoProperties, object> v in uol.Properties)
                                {
                                    switch (v.Key)
                                    {
                                        case UndoProperties.upName:
                                            o.Name = ((string)v.Value);
                                            break;
                                        case UndoProperties.upStroke:
                                            o.Stroke = ((System.Windows.Media.Brush)v.Value);
                                            break;
                                        case UndoProperties.upStrokeThickness:
                                            o.StrokeThickness = ((double)v.Value);
                                            break;
                                        case UndoProperties.upSelectedStroke:
                                            o.SelectedStroke = ((System.Windows.Media.Brush)v.Value);
                                            break;
                                        case UndoProperties.upSelectedStrokeThickness:
                                            o.SelectedStrokeThickness = ((double)v.Value);
                                            break;
                                        case UndoProperties.upFill:
                                            o.Fill = ((System.Windows.Media.Brush)v.Value);
                                            break;
                                        case UndoProperties.upHoverFill:
                                            o.HoverFill = ((System.Windows.Media.Brush)v.Value);
                                            break;
                                        case UndoProperties.upPOISize:
                                            o.POISize = ((double)v.Value);
                                            break;
                                        case UndoProperties.upShapeType:
                                            o.ShapeType = ((ShapeTypes)v.Value);
                                            break;
                                        case UndoProperties.upPoint:
                                            o.Point = ((Point3D)v.Value);
                                            break;
                                        case UndoProperties.upTime:
                                            o.Time = ((DateTime?)v.Value);
                                            break;
                                        case UndoProperties.upDistance:
                                            o.Distance = ((double)v.Value);
                                            break;
                                        case UndoProperties.upSpeed:
                                            o.Speed = ((double?)v.Value);
                                            break;
                                    }
                                }
                                break;
                            }
                    }
                }
                for (int oi = lus.Ranges.Count - 1; oi >= 0; oi--)
                {
                    UndoObjectListState uol = lus.Ranges[oi];
                    switch (uol.Operation)
                    {
                        case UndoObjectListOperation.uoAdd:
                        case UndoObjectListOperation.uoInsert:
                            _ranges.RemoveAt(uol.Index);
                            (uol.Object as LineRange).RangeChanging -= Lr_RangeChanging;
                            break;
                        case UndoObjectListOperation.uoRemove:
                            _ranges.Insert(uol.Index, uol.Object as LineRange);
                            (uol.Object as LineRange).RangeChanging += Lr_RangeChanging;
                            break;
                        case UndoObjectListOperation.uoChanged:
                            {
                                LineRange o = uol.Object as LineRange;
                                foreach (KeyValuePair<UndoProperties, object> v in uol.Properties)
                                {
                                    switch (v.Key)
                                    {
                                        case UndoProperties.upStart:
                                            o.Start = ((int)v.Value);
                                            break;
                                        case UndoProperties.upEnd:
                                            o.End = ((int)v.Value);
                                            break;
                                        case UndoProperties.upType:
                                            o.Type = ((int)v.Value);
                                            break;
                                        case UndoProperties.upMarkerColor:
                                            o.MarkerColor = ((System.Windows.Media.Brush)v.Value);
                                            break;
                                    }
                                }
                                break;
                            }
                    }
                }
                // Geometry is rebuilt only if list entries were undone; updateGeometry always runs
                // so property-only restores still reach the map.
                if (lus.Points.Count > 0 || lus.Ranges.Count > 0)
                {
                    generatePolyline();
                }
                updateGeometry(_map);
            }
        }
        /// <summary>
        /// Accepts only text starting exactly with "LINESTRING(" and reads the coordinates between
        /// the first '(' and the first ')'. Each entry must be "x y", parsed in invariant culture
        /// as a geo point without elevation. Entries with any other number of parts, such as three
        /// values or doubled spaces, are skipped. Example: "LINESTRING(7.1 50.2, 7.3 50.4)" gives
        /// two points. Fewer than two entries leaves the line unchanged.
        /// </summary>
        public override void FromText(string text)
        {
            if (text.StartsWith("LINESTRING("))
            {
                try
                {
                    string st = text.Substring(text.IndexOf('(') + 1, text.IndexOf(')') - (text.IndexOf('(') + 1));
                    string[] pts = st.Split(new char[] { ',' });
                    if (pts.Length > 1)
                    {
                        // Existing points are cleared before parsing, so an exception part way
                        // through leaves only the points added up to that entry, with no final
                        // rebuild.
                        removeAllPoints();
                        for (int i = 0; i < pts.Length; i++)
                        {
                            string[] coords = pts[i].Trim().Split(new char[] { ' ' });
                            if (coords.Length == 2)
                            {
                                Point3D nextP = new Point3D(Convert.ToDouble(coords[0], CultureInfo.InvariantCulture), Convert.ToDouble(coords[1], CultureInfo.InvariantCulture), WMGeo.WMGeo.NO_ELEVATION_VALUE);
                                addPoint(PointObject.createWaypointGeo(nextP, null, this), true);
                            }
                        }
                        generatePolyline();
                        updateGeometry(_map);
                        invokeObjectGeoChanged();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Writes X then Y in invariant culture, the same order FromText reads; Z is dropped. An
        /// empty line gives "LINESTRING()", which FromText treats as fewer than two entries and
        /// ignores.
        /// </summary>
        public override string ToText()
        {
            string pts = "";
            foreach (PointObject p in _points)
            {
                if (pts != "")
                {
                    pts += ", ";
                }
                pts += string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.Point.X, p.Point.Y);
            }
            return "LINESTRING(" + pts + ")";
        }
        /// <summary>
        /// Tries the JSON as a Feature first, then as a bare MultiPoint, then as a LineString,
        /// swallowing each parse failure. Only MultiPoint and LineString geometries are loaded;
        /// anything else leaves the line unchanged. Longitude becomes X and latitude Y, and a
        /// missing altitude becomes NO_ELEVATION_VALUE.
        /// </summary>
        public override void FromJSON(string json)
        {
            IGeometryObject geoobj = null;
            try
            {
                Feature feature = JsonConvert.DeserializeObject<Feature>(json);
                if (feature != null)
                {
                    geoobj = feature.Geometry;
                }
            }
            catch (Exception)
            {
            }
            if (geoobj == null)
            {
                try
                {
                    geoobj = JsonConvert.DeserializeObject<GeoJSON.Net.Geometry.MultiPoint>(json);
                }
                catch (Exception)
                {
                }
                if (geoobj == null)
                {
                    try
                    {
                        geoobj = JsonConvert.DeserializeObject<GeoJSON.Net.Geometry.LineString>(json);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (geoobj != null)
            {
                if (geoobj.Type == GeoJSONObjectType.MultiPoint)
                {
                    MultiPoint mp = (MultiPoint)geoobj;
                    removeAllPoints();
                    for (int i1 = 0; i1 < mp.Coordinates.Count; i1++)
                    {
                        var p = mp.Coordinates[i1];
                        Point3D nextP = new Point3D(p.Coordinates.Longitude, p.Coordinates.Latitude, p.Coordinates.Altitude.HasValue ? p.Coordinates.Altitude.Value : WMGeo.WMGeo.NO_ELEVATION_VALUE);
                        addPoint(PointObject.createWaypointGeo(nextP, null, this), true);
                    }
                    generatePolyline();
                    updateGeometry(_map);
                    invokeObjectGeoChanged();
                }
                else if (geoobj.Type == GeoJSONObjectType.LineString)
                {
                    LineString ls = (LineString)geoobj;
                    removeAllPoints();
                    for (int i1 = 0; i1 < ls.Coordinates.Count; i1++)
                    {
                        var p = ls.Coordinates[i1];
                        Point3D nextP = new Point3D(p.Longitude, p.Latitude, p.Altitude.HasValue ? p.Altitude.Value : WMGeo.WMGeo.NO_ELEVATION_VALUE);
                        addPoint(PointObject.createWaypointGeo(nextP, null, this), true);
                    }
                    generatePolyline();
                    updateGeometry(_map);
                    invokeObjectGeoChanged();
                }
            }
        }
        /// <summary>
        /// Returns null for fewer than two points. GeoJSON.Net's Position takes latitude first, so
        /// Y is passed before X. A Z equal to NO_ELEVATION_VALUE is written with no altitude, which
        /// FromJSON maps back to NO_ELEVATION_VALUE. As a Feature, the output carries TypeName as a
        /// property.
        /// </summary>
        public override string ToJSON(bool asFeature = true, bool asLineString = true)
        {
            if (_points.Count < 2)
            {
                return null;
            }
            IGeometryObject geoobj = null;
            if (asLineString)
            {
                var lineCoords = new List<GeoJSON.Net.Geometry.IPosition>();
                foreach (PointObject p in _points)
                {
                    double? h = null;
                    if (p.Point.Z != WMGeo.WMGeo.NO_ELEVATION_VALUE)
                    {
                        h = p.Point.Z;
                    }
                    lineCoords.Add(new Position(p.Point.Y, p.Point.X, h));
                }
                geoobj = new GeoJSON.Net.Geometry.LineString(lineCoords);
            }
            else
            {
                var multiPointCoords = new List<GeoJSON.Net.Geometry.Point>();
                foreach (PointObject p in _points)
                {
                    double? h = null;
                    if (p.Point.Z != WMGeo.WMGeo.NO_ELEVATION_VALUE)
                    {
                        h = p.Point.Z;
                    }
                    multiPointCoords.Add(new GeoJSON.Net.Geometry.Point(new Position(p.Point.Y, p.Point.X, h)));
                }
                geoobj = new GeoJSON.Net.Geometry.MultiPoint(multiPointCoords);
            }
            if (asFeature)
            {
                var feat = new Feature(geoobj);
                feat.Properties["PELLERIXTyp"] = TypeName;
                return JsonConvert.SerializeObject(feat);
            }
            else
            {
                return JsonConvert.SerializeObject(geoobj);
            }
        }

        /// <summary>
        /// Same as ToJSON with both flags set, but always a LineString and returned as a Feature
        /// object instead of text.
        /// </summary>
        public override Feature GetJSONFeature()
        {
            if (_points.Count < 2)
            {
                return null;
            }
            IGeometryObject geoobj = null;
            var lineCoords = new List<GeoJSON.Net.Geometry.IPosition>();
            foreach (PointObject p in _points)
            {
                double? h = null;
                if (p.Point.Z != WMGeo.WMGeo.NO_ELEVATION_VALUE)
                {
                    h = p.Point.Z;
                }
                lineCoords.Add(new Position(p.Point.Y, p.Point.X, h));
            }
            geoobj = new GeoJSON.Net.Geometry.LineString(lineCoords);
            var feat = new Feature(geoobj);
            feat.Properties["PELLERIXTyp"] = TypeName;
            return feat;
        }
        /// <summary>
        /// f must not be null, since its Geometry is read directly. Loads MultiPoint and LineString
        /// geometry the same way FromJSON does and ignores any other type.
        /// </summary>
        public override void FromJSONFeature(Feature f)
        {
            var geoobj = f.Geometry;
            if (geoobj != null)
            {
                if (geoobj.Type == GeoJSONObjectType.MultiPoint)
                {
                    MultiPoint mp = (MultiPoint)geoobj;
                    removeAllPoints();
                    for (int i1 = 0; i1 < mp.Coordinates.Count; i1++)
                    {
                        var p = mp.Coordinates[i1];
                        Point3D nextP = new Point3D(p.Coordinates.Longitude, p.Coordinates.Latitude, p.Coordinates.Altitude.HasValue ? p.Coordinates.Altitude.Value : WMGeo.WMGeo.NO_ELEVATION_VALUE);
                        addPoint(PointObject.createWaypointGeo(nextP, null, this), true);
                    }
                    generatePolyline();
                    updateGeometry(_map);
                    invokeObjectGeoChanged();
                }
                else if (geoobj.Type == GeoJSONObjectType.LineString)
                {
                    LineString ls = (LineString)geoobj;
                    removeAllPoints();
                    for (int i1 = 0; i1 < ls.Coordinates.Count; i1++)
                    {
                        var p = ls.Coordinates[i1];
                        Point3D nextP = new Point3D(p.Longitude, p.Latitude, p.Altitude.HasValue ? p.Altitude.Value : WMGeo.WMGeo.NO_ELEVATION_VALUE);
                        addPoint(PointObject.createWaypointGeo(nextP, null, this), true);
                    }
                    generatePolyline();
                    updateGeometry(_map);
                    invokeObjectGeoChanged();
                }
            }

        }

    }
}
