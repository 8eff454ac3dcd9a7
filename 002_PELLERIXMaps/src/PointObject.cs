/*
 * Represents a single map point, either a route waypoint or a point of interest, that keeps its
 * position in three coordinate systems at once and draws itself on a WPF map canvas. Setting any
 * of Point, PointMercator or PointUTM recomputes the other two, recalculates the bounding box,
 * redraws through updateGeometry and raises change notifications for every coordinate view.
 * Drawing is split in two: addToMap creates the marker Path (and, for waypoints with a heading, a
 * triangle polygon) and registers them with the map, while updateGeometry reshapes and repositions
 * them; the state hooks only restyle elements that already exist. Apart from WayPointDirection,
 * every property setter hands the old value to StoreValue under an UndoProperties key, and
 * DoRestore replays those keys through the same setters. Text (POINT(x y)) and GeoJSON import and
 * export treat X as longitude and Y as latitude.
 */
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WMGeo;

namespace PELLERIX.Maps
{
    /// <summary>
    /// Derives from GeoObject and supplies the point-specific overrides for drawing, bounding box,
    /// UTM zone, hit testing, undo restore and serialization; calcLength is fixed at zero because a
    /// point has no length.
    /// </summary>
    public class PointObject : GeoObject
    {
        /// <summary>
        /// Chooses the drawing path in updateGeometry: ptPOI draws the shape selected by ShapeType,
        /// while ptWaypoint always draws a circle and may carry a direction triangle.
        /// </summary>
        public enum PointType { ptWaypoint, ptPOI }

        /// <summary>
        /// Fill used while Hover is true; read by updateGeometry and HoverChanged.
        /// </summary>
        private Brush _hoverFill = Brushes.Lime;
        /// <summary>
        /// Edge length in pixels of the square box each marker is drawn in; the marker is centred
        /// on its position by shifting the box by half of it, so the default 16 gives an 8-pixel
        /// shift.
        /// </summary>
        private double _poiSize = 16.0 ;
        private Brush _Fill = Brushes.Yellow;
        public Brush Fill
        {
            get
            {
                return _Fill;
            }
            set
            {
                // Brushes are compared by reference, so assigning a distinct brush with the same
                // colour still records undo and redraws.
                if (_Fill != value)
                {
                    StoreValue(UndoProperties.upFill, _Fill);
                    _Fill = value;
                    // Redraws so the new fill reaches the Path; updateGeometry returns at once
                    // while _map is null.
                    updateGeometry(_map);
                    OnPropertyChanged(nameof(Fill));
                }
            }
        }

        public Brush HoverFill
        {
            get
            {
                return _hoverFill;
            }
            set
            {
                if (_hoverFill != value)
                {
                    // No redraw here; the new brush is shown on the next HoverChanged or
                    // updateGeometry call.
                    StoreValue(UndoProperties.upHoverFill, _hoverFill);
                    _hoverFill = value;
                    OnPropertyChanged(nameof(HoverFill));
                }
            }
        }

        public double POISize
        {
            get
            {
                return _poiSize;
            }
            set
            {
                if (_poiSize != value)
                {
                    // POISize drives both the shape size and the centring offset, so the marker is
                    // rebuilt right away.
                    StoreValue(UndoProperties.upPOISize, _poiSize);
                    _poiSize = value;
                    updateGeometry(_map);
                    OnPropertyChanged(nameof(POISize));
                }
            }
        }

        private ShapeTypes _shapeType;

        public ShapeTypes ShapeType
        {
            get
            {
                return _shapeType;
            }
            set
            {
                if (_shapeType != value)
                {
                    // Only matters for ptPOI points; waypoints ignore it in updateGeometry.
                    StoreValue(UndoProperties.upShapeType, _shapeType);
                    _shapeType = value;
                    updateGeometry(_map);
                    OnPropertyChanged(nameof(ShapeType));
                }
            }
        }
        private PointType _type;
        /// <summary>
        /// Geographic position: X longitude, Y latitude (as the GeoJSON import and export treat
        /// them), Z elevation or NO_ELEVATION_VALUE.
        /// </summary>
        private Point3D _point;
        /// <summary>
        /// Cached Web Mercator copy of _point, kept in step by the three coordinate setters;
        /// drawing and the bounding box use it.
        /// </summary>
        private Point2D _pointMercator;
        /// <summary>
        /// Cached UTM copy in the zone chosen when it was computed; its Z is always copied from
        /// _point or copied into it.
        /// </summary>
        private Point3D _pointUTM;
        private DateTime? _time;
        /// <summary>
        /// Set only through its setter or the createWaypointGeo overloads; it is not derived from
        /// the coordinates here.
        /// </summary>
        private double _distance;
        private double? _speed;

        /// <summary>
        /// The marker shape; created lazily by addToMap or updateGeometry and reused across
        /// redraws.
        /// </summary>
        protected Path _geometry;
        /// <summary>
        /// Direction triangle, created only in addToMap for waypoints whose WayPointDirection is
        /// set.
        /// </summary>
        protected Polygon _dirPoly;
        /// <summary>
        /// Elements that count for IsMouseOver; rebuilt on each addToMap.
        /// </summary>
        protected List<FrameworkElement> _ellipses = new List<FrameworkElement>();

        /// <summary>
        /// Fixed by the constructor; there is no setter.
        /// </summary>
        public PointType PointObjectType
        {
            get
            {
                return _type;
            }
        }

        protected override double calcLength()
        {
            return 0;
        }

        /// <summary>
        /// Raised after every coordinate change because each of the three coordinate setters
        /// changes all five views.
        /// </summary>
        protected void PointCoordChanged()
        {
            OnPropertyChanged("Point", false);
            OnPropertyChanged("PointGeo2D", false);
            OnPropertyChanged(nameof(PointMercator), false);
            OnPropertyChanged(nameof(PointUTM), false);
            OnPropertyChanged(nameof(PointUTM2D), false);
        }

        public Point3D Point
        {
            get
            {
                return _point;
            }
            set
            {
                // The old geographic position is recorded, so undoing any coordinate edit goes
                // back through this setter.
                StoreValue(UndoProperties.upPoint, _point);
                _point = value;
                _pointMercator = CoordConvert.GeoToMercator(new Point2D(_point.X, _point.Y));
                // Children of a LineObject use the line's zone, so every point of one line is
                // converted with the same zone; a standalone point takes the zone that contains it
                // and stores it in UTMZone.
                int Zone = int.MinValue;
                if ((Parent != null) && (Parent is LineObject))
                {
                    Zone = (Parent as LineObject).UTMZone;
                }
                else
                {
                    UTMZone = CoordConvert.GetZoneFromGeo(PointGeo2D);
                    Zone = UTMZone;
                }
                // Converted from the new geographic position, so the UTM copy matches the Mercator
                // copy computed above.
                Point2D UTM = CoordConvert.GeoToUTM(new Point2D(_point.X, _point.Y), Zone);
                _pointUTM = new Point3D(UTM.X, UTM.Y, _point.Z);
                // The bounding box is built from PointMercator, so it must follow the Mercator
                // update above.
                calculateBoundingBox();
                invokeObjectGeoChanged();
                updateGeometry(_map);
                PointCoordChanged();
            }
        }
        public Point2D PointGeo2D
        {
            get
            {
                return new Point2D(_point.X, _point.Y);
            }
        }
        public Point2D PointMercator
        {
            get
            {
                return _pointMercator;
            }
            set
            {
                // Stores the geographic position, not the Mercator value, so DoRestore can replay
                // it through Point.
                StoreValue(UndoProperties.upPoint, _point);
                _pointMercator = value;
                Point2D geo = CoordConvert.MercatorToGeo(value);
                // Keeps the old elevation, since Mercator carries only X and Y.
                _point = new Point3D(geo.X, geo.Y, _point.Z);
                int Zone = int.MinValue;
                if ((Parent != null) && (Parent is LineObject))
                {
                    Zone = (Parent as LineObject).UTMZone;
                }
                else
                {
                    UTMZone = CoordConvert.GetZoneFromGeo(PointGeo2D);
                    Zone = UTMZone;
                }
                Point2D UTM = CoordConvert.GeoToUTM(geo, Zone);
                _pointUTM = new Point3D(UTM.X, UTM.Y, _point.Z);
                calculateBoundingBox();
                invokeObjectGeoChanged();
                updateGeometry(_map);
                PointCoordChanged();
            }
        }
        public Point3D PointUTM
        {
            get
            {
                return _pointUTM;
            }
            set
            {
                // Records the geographic position, the same undo value the other coordinate
                // setters store.
                StoreValue(UndoProperties.upPoint, _point);
                _pointUTM = value;
                // Converts with the current UTMZone and does not recompute it, so the given UTM
                // value is read in the zone the object already has; createWaypointUTM stores the
                // zone first for this reason.
                Point2D geo = CoordConvert.UTMToGeo(new Point2D(_pointUTM.X, _pointUTM.Y), UTMZone);
                _point = new Point3D(geo.X, geo.Y, _pointUTM.Z);
                _pointMercator = CoordConvert.GeoToMercator(new Point2D(_point.X, _point.Y));
                calculateBoundingBox();
                invokeObjectGeoChanged();
                updateGeometry(_map);
                PointCoordChanged();
            }
        }
        public Point2D PointUTM2D
        {
            get
            {
                return new Point2D(_pointUTM.X, _pointUTM.Y);
            }
        }
        public DateTime? Time
        {
            get
            {
                return _time;
            }
            set
            {
                // Unlike the style setters there is no equality check, so assigning the same value
                // still records an undo entry.
                StoreValue(UndoProperties.upTime, _time);
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }
        public double Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                StoreValue(UndoProperties.upDistance, _distance);
                _distance = value;
                OnPropertyChanged(nameof(Distance));
            }
        }
        public double? Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                StoreValue(UndoProperties.upSpeed, _speed);
                _speed = value;
                OnPropertyChanged(nameof(Speed));
            }
        }

        /// <summary>
        /// Written into GeoJSON as PELLERIXTyp by ToJSON and GetJSONFeature.
        /// </summary>
        public override string TypeName
        {
            get
            {
                return "Point";
            }
        }

        /// <summary>
        /// Default: a waypoint with a black stroke; size, fill and shape keep their field defaults.
        /// </summary>
        public PointObject()
        {
            Stroke = Brushes.Black;
            _type = PointType.ptWaypoint;
        }
        /// <summary>
        /// Parent is copied before Point so the Point setter picks the parent's UTM zone when it is
        /// a LineObject. Each assignment goes through the public setter and so also records an undo
        /// entry.
        /// </summary>
        public PointObject(PointObject p)
        {
            _type = p._type;
            Parent = p.Parent;
            Point = p.Point;
            Time = p.Time;
            Speed = p.Speed;
            Stroke = p.Stroke;
            StrokeThickness = p.StrokeThickness;
            Fill = p.Fill;
            SelectedStroke = p.SelectedStroke;
            HoverFill = p.HoverFill;
            SelectedStrokeThickness = p.SelectedStrokeThickness;
        }
        /// <summary>
        /// Sets only the type; unlike the parameterless constructor it does not set Stroke.
        /// </summary>
        public PointObject(PointType type)
        {
            _type = type;
        }

        /// <summary>
        /// Heading used for the waypoint triangle; read only in addToMap, so a change takes effect
        /// on the next addToMap. No undo entry is stored for it.
        /// </summary>
        public Vector2D? WayPointDirection { get; set; } = null;

        /// <summary>
        /// True when the cursor is over the marker or the direction triangle, that is any element
        /// addToMap put in _ellipses; false before the object has been added to a map.
        /// </summary>
        public override bool IsMouseOver
        {
            get
            {
                foreach (FrameworkElement element in _ellipses)
                {
                    if (element.IsMouseOver)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the vertices of a star or regular polygon inscribed in the ellipse that fills
        /// rect, starting at start_theta in radians (canvas y grows downward). With skip 1 it
        /// returns num_points evenly spaced vertices; otherwise 2*num_points points alternating
        /// between the ellipse and the ellipse scaled by the concave radius.
        /// </summary>
        private System.Windows.Point[] MakeStarPoints(double start_theta, int num_points, int skip, Rect rect)
        {
            // Radii and centre of the ellipse inscribed in rect; a non-square rect gives a
            // stretched star.
            double xr = rect.Width / 2;
            double yr = rect.Height / 2;
            double cx = rect.X + xr;
            double cy = rect.Y + yr;

            if(skip == 1)
            {
                System.Windows.Point[] nosk = new System.Windows.Point[num_points];
                double theta = start_theta;
                // For num_points 4 the step is 90 degrees, giving a diamond when start_theta is
                // -PI/2.
                double dtheta = 2 * Math.PI / num_points;

                for (int i = 0; i < num_points; i++)
                {
                    nosk[i] = new System.Windows.Point(
                        cx + xr * Math.Cos(theta),
                        cy + yr * Math.Sin(theta));
                    theta += dtheta;
                }

                return nosk;
            }

            double cr = CalculateConcaveRadius(num_points, skip);

            // Make the points.
            System.Windows.Point[] result = new System.Windows.Point[2 * num_points];
            // Half-step between an outer point and the next inner point: for 5 points it is 36
            // degrees, so outer points fall at -90, -18, 54 degrees and so on, and inner points at
            // -54, 18, 90 degrees and so on.
            double dtheta2 = Math.PI / num_points;

            double theta2 = start_theta;
            for (int i = 0; i < num_points; i++)
            {
                // The outer point.
                result[2 * i] = new System.Windows.Point(
                    cx + xr * Math.Cos(theta2),
                    cy + yr * Math.Sin(theta2));
                theta2 += dtheta2;

                // The inner point.
                result[2 * i + 1] = new System.Windows.Point(
                    cx + xr * Math.Cos(theta2) * cr,
                    cy + yr * Math.Sin(theta2) * cr);
                theta2 += dtheta2;
            }

            return result;
        }

        // Find the relative radius needed to make a
        // regular star polygon concave.
        private double CalculateConcaveRadius(int num_points, int skip)
        {
            // Fewer than 5 points aren't enough to make this work,
            // so handle it specially.
            if (num_points < 5) return 0.33f;

            // Find the basic angle.
            double dtheta = 2 * Math.PI / num_points;

            // Find the angle theta0 where we want the points.
            const double theta0 = -Math.PI / 2.0;

            // Find a and c such that points A and C touch this regular
            // polygon. Only one of A or C will be used.
            double thetaa = theta0 + dtheta * skip;
            double thetac = theta0 + dtheta;

            // Find thetab, the angle at the other
            // end of the star point.
            double thetab = thetac - dtheta * skip;

            // Find the points.
            System.Windows.Point pt0 = new System.Windows.Point(Math.Cos(theta0), Math.Sin(theta0));
            System.Windows.Point ptA = new System.Windows.Point(Math.Cos(thetaa), Math.Sin(thetaa));
            System.Windows.Point ptB = new System.Windows.Point(Math.Cos(thetab), Math.Sin(thetab));
            System.Windows.Point ptC = new System.Windows.Point(Math.Cos(thetac), Math.Sin(thetac));

            // Find where the point A - pt0 line crosses C - B.
            bool lines_intersect, segments_intersect;
            System.Windows.Point intersection, close_p1, close_p2;
            // Worked case for the five-point star drawn here (skip 2): dtheta is 72 degrees, A
            // lies at 54, C at -18 and B at -162 degrees. C and B both sit at y = -0.309, and the
            // line from pt0 (0,-1) towards A reaches that height at about (0.224, -0.309), so the
            // radius comes out near 0.382 of the outer radius.
            FindIntersection(pt0, ptA, ptC, ptB,
                out lines_intersect, out segments_intersect,
                out intersection, out close_p1, out close_p2);

            // Take the distance from the origin to the intersection point as the concave radius.
            return Math.Sqrt(intersection.X * intersection.X + intersection.Y * intersection.Y);
        }

        // Find the point of intersection between
        // the lines p1 --> p2 and p3 --> p4.
        private void FindIntersection(System.Windows.Point p1, System.Windows.Point p2, System.Windows.Point p3, System.Windows.Point p4, out bool lines_intersect, out bool segments_intersect, out System.Windows.Point intersection, out System.Windows.Point close_p1, out System.Windows.Point close_p2)
        {
            // Get the segments' parameters.
            double dx12 = p2.X - p1.X;
            double dy12 = p2.Y - p1.Y;
            double dx34 = p4.X - p3.X;
            double dy34 = p4.Y - p3.Y;

            // Solve for t1 and t2
            double denominator = (dy12 * dx34 - dx12 * dy34);

            // t1 is the position along p1->p2 where the two lines meet (0 at p1, 1 at p2), solved
            // from p1 + t1*d12 = p3 + t2*d34; the denominator is the cross product of the two
            // directions and is zero for parallel lines.
            double t1 =
                ((p1.X - p3.X) * dy34 + (p3.Y - p1.Y) * dx34)
                    / denominator;
            // A zero denominator with a non-zero numerator divides to infinity, which is taken as
            // parallel; every output is then NaN and the method returns early.
            if (double.IsInfinity(t1))
            {
                // The lines are parallel (or close enough to it).
                lines_intersect = false;
                segments_intersect = false;
                intersection = new System.Windows.Point(double.NaN, double.NaN);
                close_p1 = new System.Windows.Point(double.NaN, double.NaN);
                close_p2 = new System.Windows.Point(double.NaN, double.NaN);
                return;
            }
            lines_intersect = true;

            // t2 is the matching position along p3->p4; its denominator has the opposite sign
            // because the roles of the two direction vectors are swapped.
            double t2 =
                ((p3.X - p1.X) * dy12 + (p1.Y - p3.Y) * dx12)
                    / -denominator;

            // Find the point of intersection.
            intersection = new System.Windows.Point(p1.X + dx12 * t1, p1.Y + dy12 * t1);

            // The segments intersect if t1 and t2 are between 0 and 1.
            segments_intersect =
                ((t1 >= 0) && (t1 <= 1) &&
                 (t2 >= 0) && (t2 <= 1));

            // Find the closest points on the segments.
            if (t1 < 0)
            {
                t1 = 0;
            }
            else if (t1 > 1)
            {
                t1 = 1;
            }

            if (t2 < 0)
            {
                t2 = 0;
            }
            else if (t2 > 1)
            {
                t2 = 1;
            }

            // After clamping t1 and t2 to [0, 1], each point moves to the nearer segment end when
            // the crossing lies outside that segment.
            close_p1 = new System.Windows.Point(p1.X + dx12 * t1, p1.Y + dy12 * t1);
            close_p2 = new System.Windows.Point(p3.X + dx34 * t2, p3.Y + dy34 * t2);
        }
        /// <summary>
        /// Rebuilds the marker shape and places it on the canvas. The Mercator position passes
        /// through map.mercatorToView and then map.GeneralTransform to get pixels. The shape is
        /// drawn in a local box from (0,0) to (POISize, POISize), and the Path is shifted left and
        /// up by half that size so its centre sits on the pixel. Does nothing without a map.
        /// </summary>
        public override void updateGeometry(Map map)
        {
            if (map == null) return;
            Point2D mercatorLocation = map.mercatorToView(PointMercator);
            System.Windows.Point pixelLocation = map.GeneralTransform.Transform(new System.Windows.Point(mercatorLocation.X, mercatorLocation.Y));

            // Created here as well, so a redraw before addToMap still has a Path to fill.
            if (_geometry == null)
                _geometry = new Path();
            if (_type == PointType.ptPOI)
            {
                // No default branch: a ShapeType not listed keeps the Path's previous Data, which
                // is none for a new Path.
                switch (ShapeType)
                {
                    case ShapeTypes.stSquare:
                        {
                            _geometry.Data = new RectangleGeometry(new Rect(new System.Windows.Size(_poiSize, _poiSize)));
                            break;
                        }
                    case ShapeTypes.stCircle:
                        {
                            // The circle's box is reduced by half the stroke thickness while its
                            // top-left corner stays at (0,0); POISize 16 with thickness 2 gives a
                            // 15 by 15 box.
                            _geometry.Data = new EllipseGeometry(new Rect(new System.Windows.Size(_poiSize - StrokeThickness / 2.0, _poiSize - StrokeThickness / 2.0)));
                            break;
                        }
                    case ShapeTypes.stTriangle:
                        {
                            StreamGeometry geo = new StreamGeometry();

                            using (StreamGeometryContext context = geo.Open())
                            {
                                // Apex at top centre, inset by half the stroke thickness; with
                                // size 16 and thickness 2 the corners are (8,1), (15,15) and
                                // (1,15).
                                context.BeginFigure(new System.Windows.Point(_poiSize / 2.0, StrokeThickness / 2.0), true, true);

                                context.LineTo(new System.Windows.Point(_poiSize - StrokeThickness / 2.0, _poiSize - StrokeThickness / 2.0), true, true);
                                context.LineTo(new System.Windows.Point(StrokeThickness / 2.0, _poiSize - StrokeThickness / 2.0), true, true);
                                context.LineTo(new System.Windows.Point(_poiSize / 2, StrokeThickness / 2.0), true, true);
                                context.Close();
                            }

                            _geometry.Data = geo;

                            break;
                        }
                    case ShapeTypes.stStar:
                        {
                            // Five-pointed star with skip 2 and the first point straight up
                            // (-PI/2, since canvas y grows downward), in a box reduced by half the
                            // stroke thickness; this returns ten points alternating between outer
                            // and inner.
                            var points = MakeStarPoints(
                                 -Math.PI / 2, 5, 2,
                                 new Rect(new System.Windows.Size(_poiSize - StrokeThickness / 2.0, _poiSize - StrokeThickness / 2.0)));

                            // Display the result.
                            StreamGeometry geo = new StreamGeometry();

                            using (StreamGeometryContext context = geo.Open())
                            {
                                // Connects the points in order; the BeginFigure flags make the
                                // figure filled and closed.
                                context.BeginFigure(points[0], true, true);
                                for (int i = 1; i < points.Length; i++)
                                    context.LineTo(points[i], true, true);
                                context.Close();
                            }

                            _geometry.Data = geo;
                            break;

                        }
                    case ShapeTypes.stOctagon:
                        {
                            double offset = StrokeThickness / 2.0;

                            double usedRectHeight= _poiSize - offset;  //this is the portion of the rectangle that includes the octagon
                            double usedRectWidth = usedRectHeight;

                            // For a regular octagon of width W, each side s satisfies W = s +
                            // 2*(s/sqrt 2) = s*(1 + sqrt 2). With POISize 16 and StrokeThickness 2
                            // this gives offset 1, W 15, s about 6.21 and blankSpace about 4.39,
                            // the size of the corner cut on each side.
                            double linelength = usedRectHeight / (1 + Math.Sqrt(2));
                            double blankSpace = (usedRectHeight - linelength) / 2.0;

                            StreamGeometry geo = new StreamGeometry();

                            using (StreamGeometryContext context = geo.Open())
                            {
                                context.BeginFigure(new System.Windows.Point(blankSpace, offset), true, true); //start at top edge

                                context.LineTo(new System.Windows.Point(blankSpace + linelength, offset), true, true);  //move to the right
                                context.LineTo(new System.Windows.Point(usedRectWidth - offset, blankSpace), true, true); //diagonal segment down
                                context.LineTo(new System.Windows.Point(usedRectWidth - offset, blankSpace + linelength), true, true); //move down
                                context.LineTo(new System.Windows.Point(blankSpace + linelength, usedRectWidth - offset), true, true);
                                context.LineTo(new System.Windows.Point(blankSpace, usedRectWidth - offset), true, true);
                                context.LineTo(new System.Windows.Point(offset, linelength + blankSpace), true, true); //far left edge
                                context.LineTo(new System.Windows.Point(offset, blankSpace), true, true); //diagonal up top left edge
                                context.LineTo(new System.Windows.Point(blankSpace, offset), true, true);

                                context.Close();
                            }

                            _geometry.Data = geo;
                            break;
                        }
                }
                // Centres the box on the point: with POISize 16, a point at pixel (100, 50) gets
                // Left 92 and Top 42.
                Canvas.SetLeft(_geometry, pixelLocation.X - _poiSize / 2);
                Canvas.SetTop(_geometry, pixelLocation.Y - _poiSize / 2);
                // Selection and hover state are applied here as well as in the change hooks, so a
                // redraw keeps them.
                _geometry.Stroke = this.Selected ? this.SelectedStroke : this.Stroke;
                _geometry.StrokeThickness = this.Selected ? this.SelectedStrokeThickness : this.StrokeThickness;
                _geometry.Fill = this.Hover ? this._hoverFill : this.Fill;
                _geometry.Width = _poiSize;
                _geometry.Height = _poiSize;
            }
            else
            {
                // Waypoints ignore ShapeType and always draw a full-size circle.
                _geometry.Data = new EllipseGeometry(new Rect(new System.Windows.Size(_poiSize, _poiSize)));
                Canvas.SetLeft(_geometry, pixelLocation.X - _poiSize / 2);
                Canvas.SetTop(_geometry, pixelLocation.Y - _poiSize / 2);
                _geometry.Stroke = this.Selected ? this.SelectedStroke : this.Stroke;
                _geometry.StrokeThickness = this.Selected ? this.SelectedStrokeThickness : this.StrokeThickness;
                _geometry.Fill = this.Hover ? this._hoverFill : this.Fill;
                _geometry.Width = _poiSize;
                _geometry.Height = _poiSize;

                // The triangle's shape comes from addToMap; here it is only moved to the pixel
                // position and turned with the map rotation.
                if (_dirPoly != null)
                {
                    (_dirPoly.RenderTransform as RotateTransform).Angle = map.MapPanel.Rotation.Angle;
                    Canvas.SetLeft(_dirPoly, pixelLocation.X);
                    Canvas.SetTop(_dirPoly, pixelLocation.Y);
                }
            }
        }
        /// <summary>
        /// Takes both elements off the map before the base cleanup; the Path and triangle objects
        /// are kept, so a later addToMap reuses them and their tags.
        /// </summary>
        public override void removeFromMap(Map map)
        {
            if (map == null) return;
            if (_geometry != null)
                map.removeObject(_geometry);
            if (_dirPoly != null)
                map.removeObject(_dirPoly);
            base.removeFromMap(map);
        }
        /// <summary>
        /// Hover changes only the fill; stroke and z-order stay as they are.
        /// </summary>
        protected override void HoverChanged()
        {
            if (this._geometry != null)
            {
                this._geometry.Fill = this.Hover ? this._hoverFill : this.Fill;
            }
        }
        protected override void SelectedChanged()
        {
            if (this._geometry != null)
            {
                // Selected points sit above highlighted ones (10 over 8), and all others sit at 0.
                Panel.SetZIndex(this._geometry, this.Selected ? 10 : this.Highlight ? 8 : 0);
                this._geometry.Stroke = this.Selected ? this.SelectedStroke : this.Stroke;
                this._geometry.StrokeThickness = this.Selected ? this.SelectedStrokeThickness : this.StrokeThickness;
            }
        }
        protected override void HighlightChanged()
        {
            if (this._geometry != null)
            {
                // Uses the same rule as SelectedChanged, so the order in which the two hooks run
                // does not change the result.
                Panel.SetZIndex(this._geometry, this.Selected ? 10 : this.Highlight ? 8 : 0);
            }
        }
        protected override void VisibleChanged()
        {
            if (_geometry != null)
                this._geometry.Visibility = this.Visible ? Visibility.Visible : Visibility.Collapsed;
            // The triangle exists only for waypoints, so only its visibility is toggled in that
            // case.
            if ((_type == PointType.ptWaypoint) && (_dirPoly != null))
                this._dirPoly.Visibility = this.Visible ? Visibility.Visible : Visibility.Collapsed;
        }
        protected override void StrokeChanged()
        {
            if (this._geometry != null)
            {
                this._geometry.Stroke = this.Selected ? this.SelectedStroke : this.Stroke;
                this._geometry.StrokeThickness = this.Selected ? this.SelectedStrokeThickness : this.StrokeThickness;
            }
        }
        protected override void SelectedStrokeChanged()
        {
            if (this._geometry != null)
            {
                this._geometry.Stroke = this.Selected ? this.SelectedStroke : this.Stroke;
                this._geometry.StrokeThickness = this.Selected ? this.SelectedStrokeThickness : this.StrokeThickness;
            }
        }

        /// <summary>
        /// Pixel rectangle of the marker as last placed by updateGeometry, read back from the
        /// canvas attached properties; _geometry must exist and must already have been positioned.
        /// </summary>
        public Box2D VisualBoundingBox
        {
            get
            {
                return new Box2D(
                    new Point2D(Canvas.GetLeft(_geometry), Canvas.GetTop(_geometry)),
                    new Point2D(Canvas.GetLeft(_geometry) + _geometry.Width, Canvas.GetTop(_geometry) + _geometry.Height)
                        ); ;
            }

        }

        /// <summary>
        /// Puts the marker, and for a waypoint with a heading its triangle, on the map. Nothing
        /// happens without a map or its GeneralTransform, because pixel positions could not be
        /// computed.
        /// </summary>
        public override void addToMap(Map map, bool sortObjects)
        {
            if (map == null || map.GeneralTransform == null) return;
            base.addToMap(map, sortObjects);
            // Cleared before re-adding, so repeated addToMap calls do not leave old entries for
            // IsMouseOver.
            _ellipses.Clear();
            if (_geometry == null)
                _geometry = new Path();
            // The tag is assigned once and survives remove and add cycles.
            if (_geometry.Tag == null)
                _geometry.Tag = getNextTag();
            // Shape and position are set before the Path joins the map.
            updateGeometry(map);
            map.addObject(_geometry);
            _ellipses.Add(_geometry);
            if (_type == PointType.ptWaypoint)
            {
                if (WayPointDirection != null)
                {
                    Point2D mercatorLocation = map.mercatorToView(PointMercator);
                    System.Windows.Point pixelLocation = map.GeneralTransform.Transform(new System.Windows.Point(mercatorLocation.X, mercatorLocation.Y));
                    Vector2D VehicleDir = (Vector2D)WayPointDirection;
                    if (_dirPoly == null)
                    {
                        _dirPoly = new Polygon();
                        _dirPoly.Tag = getNextTag();
                        // The rotation pivots on the local origin, which is the point itself, and
                        // follows the map's rotation.
                        _dirPoly.RenderTransform = new RotateTransform(map.MapPanel.Rotation.Angle);
                    }
                    // Left and Right are the two perpendiculars of the heading. The triangle is
                    // drawn around a local origin: a heading of (1,0) gives Front (5,0), LeftBack
                    // (-4,4) and RightBack (-4,-4), and Canvas Left/Top then put that origin on
                    // the point's pixel position.
                    Vector2D Left = new Vector2D(-VehicleDir.Y, VehicleDir.X);
                    Vector2D Right = new Vector2D(VehicleDir.Y, -VehicleDir.X);
                    Point2D Center = new Point2D(0, 0);
                    Point2D Back = (Center - VehicleDir * 4);
                    Point2D Front = (Center + VehicleDir * 5);
                    Point2D LeftBack = Back + Left * 4;
                    Point2D RightBack = Back + Right * 4;
                    _dirPoly.Points.Clear();
                    _dirPoly.Points.Add(new System.Windows.Point(Front.X, Front.Y));
                    _dirPoly.Points.Add(new System.Windows.Point(LeftBack.X, LeftBack.Y));
                    _dirPoly.Points.Add(new System.Windows.Point(RightBack.X, RightBack.Y));
                    _dirPoly.Fill = Brushes.Black;
                    (_dirPoly.RenderTransform as RotateTransform).Angle = map.MapPanel.Rotation.Angle;
                    Canvas.SetLeft(_dirPoly, pixelLocation.X);
                    Canvas.SetTop(_dirPoly, pixelLocation.Y);
                    map.addObject(_dirPoly);
                    _ellipses.Add(_dirPoly);
                }
                // Sorting is requested only in the waypoint branch; POIs are added without it.
                if (sortObjects)
                    map.sortObjects();
            }
        }

        /// <summary>
        /// A point has a zero-size box: both corners are its Mercator position.
        /// </summary>
        public override void calculateBoundingBox()
        {
            BoundingBox = new Box2D(PointMercator, PointMercator);
        }

        /// <summary>
        /// When the zone changes, reassigning Point reruns its setter so the UTM copy and the other
        /// views are recomputed, which also records an undo entry; that setter chooses the zone by
        /// its own rule, either the parent line's zone or the zone containing the point.
        /// </summary>
        protected override void setUTMZone(int Zone)
        {
            if (_utmZone != Zone)
            {
                _utmZone = Zone;
                Point = _point;
            }
        }
        /// <summary>
        /// Replays each saved value through its public setter, so the same redraw and notifications
        /// run as for a normal edit, and each setter records the current value again. The casts
        /// depend on the stored types: upPoint always holds a geographic Point3D, whichever
        /// coordinate setter stored it.
        /// </summary>
        internal override void DoRestore(UndoState state)
        {
            foreach (KeyValuePair<UndoProperties, object> kvp in state.Properties)
            {
                switch (kvp.Key)
                {
                    case UndoProperties.upFill:
                        Fill = (Brush)kvp.Value;
                        break;
                    case UndoProperties.upHoverFill:
                        HoverFill = (Brush)kvp.Value;
                        break;
                    case UndoProperties.upPOISize:
                        POISize = (double)kvp.Value;
                        break;
                    case UndoProperties.upShapeType:
                        ShapeType = (ShapeTypes)kvp.Value;
                        break;
                    case UndoProperties.upPoint:
                        Point = (Point3D)kvp.Value;
                        break;
                    case UndoProperties.upTime:
                        Time = (DateTime?)kvp.Value;
                        break;
                    case UndoProperties.upDistance:
                        Distance = (double)kvp.Value;
                        break;
                    case UndoProperties.upSpeed:
                        Speed = (double?)kvp.Value;
                        break;
                }
            }
        }
        /// <summary>
        /// The parent's zone goes straight into _utmZone before Point is set; the Point setter then
        /// picks the final zone, which is the parent's own zone for a LineObject parent and
        /// otherwise the zone containing the point.
        /// </summary>
        public static PointObject createWaypointGeo(Point2D p, string name, GeoObject parent)
        {
            PointObject po = new PointObject(PointType.ptWaypoint);
            po.Parent = parent;
            if (parent != null)
                po._utmZone = parent.UTMZone;
            // A 2D position gets NO_ELEVATION_VALUE as in FromText, so ToJSON leaves the altitude
            // out.
            po.Point = new Point3D(p.X, p.Y, WMGeo.WMGeo.NO_ELEVATION_VALUE);
            if (name != null)
                po.Name = name;
            return po;
        }
        /// <summary>
        /// Same as the base overload, then sets Distance, which records one more undo entry.
        /// </summary>
        public static PointObject createWaypointGeo(Point2D p, string name, GeoObject parent, double distance)
        {
            PointObject po = createWaypointGeo(p, name, parent);
            po.Distance = distance;
            return po;
        }
        /// <summary>
        /// Same as the base overload, then sets Time, which records one more undo entry.
        /// </summary>
        public static PointObject createWaypointGeo(Point2D p, string name, GeoObject parent, DateTime dt)
        {
            PointObject po = createWaypointGeo(p, name, parent);
            po.Time = dt;
            return po;
        }
        /// <summary>
        /// This 3D variant keeps the given Z, so elevation is exported unless Z equals
        /// NO_ELEVATION_VALUE.
        /// </summary>
        public static PointObject createWaypointGeo(Point3D p, string name, GeoObject parent)
        {
            PointObject po = new PointObject(PointType.ptWaypoint);
            po.Parent = parent;
            if (parent != null)
                po._utmZone = parent.UTMZone;
            po.Point = p;
            if (name != null)
                po.Name = name;
            return po;
        }
        public static PointObject createWaypointGeo(Point3D p, string name, GeoObject parent, double distance)
        {
            PointObject po = createWaypointGeo(p, name, parent);
            po.Distance = distance;
            return po;
        }
        public static PointObject createWaypointGeo(Point3D p, string name, GeoObject parent, DateTime dt)
        {
            PointObject po = createWaypointGeo(p, name, parent);
            po.Time = dt;
            return po;
        }
        /// <summary>
        /// The zone is stored before PointUTM because that setter converts with UTMZone and does
        /// not compute a zone itself; the parent's zone is not used here.
        /// </summary>
        public static PointObject createWaypointUTM(Point3D p, Int32 zone, string name, GeoObject parent)
        {
            PointObject po = new PointObject(PointType.ptWaypoint);
            po.Parent = parent;
            po._utmZone = zone;
            po.PointUTM = p;
            if (name != null)
                po.Name = name;
            return po;
        }
        /// <summary>
        /// Passes an empty name, so Name becomes an empty string rather than staying unset.
        /// </summary>
        public static PointObject createWaypointMerc(Point2D p, GeoObject parent)
        {
            return createWaypointMerc(p, "", parent);
        }
        /// <summary>
        /// Same zone handling as createWaypointGeo; the Mercator setter then derives the geographic
        /// and UTM positions.
        /// </summary>
        public static PointObject createWaypointMerc(Point2D p, string name, GeoObject parent)
        {
            PointObject po = new PointObject(PointType.ptWaypoint);
            po.Parent = parent;
            if (parent != null)
                po._utmZone = parent.UTMZone;
            po.PointMercator = p;
            if (name != null)
                po.Name = name;
            return po;
        }
        // Text Import/Export
        public override string ToText()
        {
            // Only X and Y are written, using the invariant culture so the decimal separator is
            // always a dot: X 8.5 and Y 47.3 give POINT(8.5 47.3). Elevation is dropped.
            return string.Format(CultureInfo.InvariantCulture, "POINT({0} {1})", Point.X, Point.Y);
        }

        /// <summary>
        /// Accepts only text starting with POINT( and reads what lies between the first '(' and the
        /// first ')'. It splits on single spaces and needs exactly two numbers. Anything else, such
        /// as a doubled space, a missing ')' or a non-number, leaves the point unchanged because
        /// the exception is swallowed. A parsed point gets NO_ELEVATION_VALUE as its elevation.
        /// </summary>
        public override void FromText(string text)
        {
            if (text.StartsWith("POINT("))
            {
                try
                {
                    string pointData = text.Substring(text.IndexOf('(') + 1, text.IndexOf(')') - (text.IndexOf('(') + 1));
                    string[] parts = pointData.Split(' ');
                    if (parts.Length == 2)
                    {
                        Point = new Point3D(Convert.ToDouble(parts[0], CultureInfo.InvariantCulture), Convert.ToDouble(parts[1], CultureInfo.InvariantCulture), WMGeo.WMGeo.NO_ELEVATION_VALUE);
                        updateGeometry(_map);
                    }
                }
                catch (Exception) { }
            }
        }

        public override string ToJSON(bool asFeature = true, bool asLineString = true)
        {
            var ret = "";
            double? elevation = null;
            // Elevation is written only when Z holds a real value, so a point without elevation
            // exports two coordinates.
            if (Point.Z != WMGeo.WMGeo.NO_ELEVATION_VALUE)
                elevation = Point.Z;
            // GeoJSON.Net's Position takes latitude first, so Y is passed before X; the serialized
            // coordinates then read [X, Y] in GeoJSON order.
            var point = new GeoJSON.Net.Geometry.Point(new Position(Point.Y, Point.X, elevation));

            if (asFeature)
            {
                var pointFeature = new Feature(point);
                // The feature carries only the type name; unlike GetJSONFeature, it does not
                // include Name.
                pointFeature.Properties["PELLERIXTyp"] = TypeName;

                ret = JsonConvert.SerializeObject(pointFeature);
            }
            else
                ret = JsonConvert.SerializeObject(point);

            return ret;
        }
        /// <summary>
        /// Tries the text as a Feature first and falls back to a bare Point geometry, swallowing
        /// parse failures at each step. Only Point geometry is applied; anything else leaves the
        /// object as it was. Feature properties, including Name, are not read here.
        /// </summary>
        public override void FromJSON(string json)
        {
            IGeometryObject geo = null;
            try
            {
                // try as a feature
                var feature = JsonConvert.DeserializeObject<Feature>(json);
                if (feature != null)
                    geo = feature.Geometry;
            }
            catch (Exception) { }

            // try as a geoobject.
            if (geo == null)
            {
                try
                {
                    geo = JsonConvert.DeserializeObject<GeoJSON.Net.Geometry.Point>(json);
                }
                catch (Exception) { }
            }

            if (geo != null && geo.Type == GeoJSONObjectType.Point)
            {
                GeoJSON.Net.Geometry.Point pnt = (GeoJSON.Net.Geometry.Point)geo;
                // A missing altitude becomes NO_ELEVATION_VALUE, so a point exported without
                // elevation comes back without it.
                Point = new Point3D(pnt.Coordinates.Longitude, pnt.Coordinates.Latitude, (pnt.Coordinates.Altitude!=null)? pnt.Coordinates.Altitude.Value: WMGeo.WMGeo.NO_ELEVATION_VALUE);
                updateGeometry(_map);
            }
        }
        /// <summary>
        /// Reads Name only when the property holds a string, and the position only when the
        /// geometry is a Point; either can be applied without the other.
        /// </summary>
        public override void FromJSONFeature(Feature f)
        {
            var point = f.Geometry;
            if (f.Properties.ContainsKey("Name"))
            {
                var name = f.Properties["Name"] as string;
                if (name != null)
                {
                    Name = name;
                }
            }

            if (point != null && point.Type == GeoJSONObjectType.Point)
            {
                GeoJSON.Net.Geometry.Point pnt = (GeoJSON.Net.Geometry.Point)point;
                Point = new Point3D(pnt.Coordinates.Longitude, pnt.Coordinates.Latitude, (pnt.Coordinates.Altitude != null) ? pnt.Coordinates.Altitude.Value : WMGeo.WMGeo.NO_ELEVATION_VALUE);
                updateGeometry(_map);
            }
        }

        /// <summary>
        /// Builds the same geometry as ToJSON and adds Name, which FromJSONFeature reads back.
        /// </summary>
        public override Feature GetJSONFeature()
        {
            double? elevation = null;
            if (Point.Z != WMGeo.WMGeo.NO_ELEVATION_VALUE)
                elevation = Point.Z;
            var point = new GeoJSON.Net.Geometry.Point(new Position(Point.Y, Point.X, elevation));

            var f = new GeoJSON.Net.Feature.Feature(point);
            f.Properties["PELLERIXTyp"] = TypeName;
            f.Properties["Name"] = Name;

            return f;
        }
    }
}
