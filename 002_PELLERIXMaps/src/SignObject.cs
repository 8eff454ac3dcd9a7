/*
 * Draws a sign on the map: a label on a filled box, placed at the object's point. With Needle set,
 * the box is a callout whose tip ends at the point. Without it, the box is a plain rectangle
 * aligned to the point by the Center fractions. The label shown is the Label set by the caller or,
 * if none is set, a fallback label built from Name and TextColor. addToMap registers the sign and
 * creates the fallback label when needed. addToMap and updateGeometry both measure the label and
 * call GenerateGeometry, which sizes the box and adds both elements to the map. GetJSONFeature and
 * FromJSONFeature write and read the point, Name and a string label as a GeoJSON point feature.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using PELLERIX.Maps;
using System.Windows;
using System.Windows.Controls;
using System;
using PELLERIX.Common;
using System.Xml.Schema;
using WMGeo;
using System.Windows.Input;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Point = System.Windows.Point;

namespace PELLERIX.Maps
{
    public class SignObject : PointObject
    {
        private Label _label;
        private Brush _textColor = Brushes.Black;
        private bool _needle = true;
        /// <summary>
        /// These are fractions of the rectangle that land on the point. (0.5, 0.5) centres the
        /// rectangle, and (0, 0) puts its top-left corner on the point. They are used only when
        /// Needle is false.
        /// </summary>
        private Point2D _center;
        /// <summary>
        /// Fallback label that shows Name. It is discarded in updateGeometry once an explicit Label
        /// is in use.
        /// </summary>
        private Label tmpLabel;

        public SignObject()
            : base(PointObject.PointType.ptPOI)
        {
            _label = null;
            _center = new Point2D(0.5, 0.5);
        }

        public Label Label
        {
            get
            {
                return _label;
            }
            // The SizeChanged handler moves from the old label to the new one, so the box is
            // resized when the label's size changes. An old label on the map is taken off, and the
            // new one gets a tag above the box.
            set
            {
                if (_label != null)
                {
                    _label.SizeChanged -= _label_SizeChanged;
                    if (_map != null)
                    {
                        _map.removeObject(_label);
                    }
                }

                _label = value;

                if (_label != null)
                {
                    _label.SizeChanged += _label_SizeChanged;
                    _label.Tag = getNextTag();
                }

                updateGeometry(_map);

                OnPropertyChanged("Label");
            }
        }

        private void _label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateGeometry(_map);
        }

        public Brush TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;

                updateGeometry(_map);

                OnPropertyChanged("TextColor");
            }
        }

        public Point2D Center
        {
            get { return _center; }
            // The old centre is stored before it is overwritten, so DoRestore can put it back.
            set { StoreValue(UndoProperties.upCenter, _center); _center = value; updateGeometry(_map); OnPropertyChanged("Center"); }
        }

        public bool Needle
        {
            get { return _needle; }
            set { _needle = value; updateGeometry(_map); OnPropertyChanged("Needle"); }
        }

        public override string TypeName
        {
            get { return "Sign"; }
        }

        /// <summary>
        /// Nothing is drawn until the map has a transform. _ellipses is refilled with the two
        /// elements this call adds to the map: the box and the label.
        /// </summary>
        public override void addToMap(Map map, bool sortObjects)
        {
            if ((map == null) || (map.GeneralTransform == null))
            {
                return;
            }

            _ellipses.Clear();

            if (_geometry == null)
            {
                _geometry = new Path();
            }

            if (_geometry.Tag == null)
            {
                _geometry.Tag = getNextTag();
            }

            _map = map;
            map.registerObject(this);

            Label usedLabel = _label == null ? tmpLabel : _label;

            if (usedLabel == null)
            {
                // The fallback label is built only once. Later calls reuse it.
                tmpLabel = new Label();
                tmpLabel.Foreground = TextColor;
                tmpLabel.Content = Name;
                tmpLabel.Margin = new Thickness(3);
                usedLabel = tmpLabel;
            }

            usedLabel.IsHitTestVisible = false;
            // The label must be measured before GenerateGeometry, because the box is sized from
            // DesiredSize.
            usedLabel.Measure(map.RenderSize);

            GenerateGeometry(map, usedLabel);

            _geometry.Tag = getNextTag();
            _ellipses.Add(_geometry);

            usedLabel.Tag = getNextTag();
            _ellipses.Add(usedLabel);

            if (sortObjects)
            {
                map.sortObjects();
            }
        }


        /// <summary>
        /// Only one label is taken off the map: the explicit one if it is set, otherwise the
        /// fallback.
        /// </summary>
        public override void removeFromMap(Map map)
        {
            if (map == null)
            {
                return;
            }

            map.removeObject(_geometry);

            if (_label != null)
            {
                map.removeObject(_label);
            }
            else if (tmpLabel != null)
            {
                map.removeObject(tmpLabel);
            }

            // With _map cleared, later property setters call updateGeometry(null), which returns
            // at once.
            _map = null;
            map.unregisterObject(this);
        }

        public override void updateGeometry(Map map)
        {
            if (map == null)
            {
                return;
            }

            Label usedLabel = _label == null ? tmpLabel : _label;

            if (usedLabel == null)
            {
                return;
            }

            // The fallback label follows the current Name and TextColor. An explicit label keeps
            // its own content and colour. Once an explicit label is in use, the fallback is
            // removed from the map and dropped.
            if (usedLabel == tmpLabel)
            {
                usedLabel.Content = Name;
                usedLabel.Foreground = TextColor;
            }
            else if (tmpLabel != null)
            {
                map.removeObject(tmpLabel);
                tmpLabel = null;
            }

            usedLabel.IsHitTestVisible = false;
            // The label is measured again so that a changed size or text resizes the box.
            usedLabel.Measure(map.RenderSize);

            GenerateGeometry(map, usedLabel);
        }

        /// <summary>
        /// The box is the label size plus 3 px of padding on each side, offset by the stroke
        /// thickness. The callout tip sits 1.5 times the padded height down, at the horizontal
        /// middle. Example: a 40×20 label with stroke 1 gives a 46×26 box, a tip at (24, 40) and a
        /// path of 48×41. Left = pt.X − 24 and Top = pt.Y − 41 put the tip at the point.
        /// </summary>
        private void GenerateGeometry(Map map, Label usedLabel)
        {
            var stroke = Selected ? SelectedStroke : Stroke;
            var strokeThickness = Selected ? SelectedStrokeThickness : StrokeThickness;
            var width = usedLabel.DesiredSize.Width;
            var height = usedLabel.DesiredSize.Height;

            Point2D p = map.mercatorToView(PointMercator);

            Point pt = map.GeneralTransform.Transform(new Point(p.X, p.Y));

            if (Needle)
            {
                StreamGeometry g = new StreamGeometry();
                StreamGeometryContext sg = g.Open();
                sg.BeginFigure(new Point(strokeThickness, strokeThickness), true, true);
                sg.LineTo(new Point(width + 6 + strokeThickness, strokeThickness), true, true);
                sg.LineTo(new Point(width + 6 + strokeThickness, height + 6 + strokeThickness), true, true);
                sg.LineTo(new Point((width + 6) / 2 + 4 + strokeThickness, height + 6 + strokeThickness), true, true);
                sg.LineTo(new Point((width + 6) / 2 + strokeThickness, (height + 6) * 1.5 + strokeThickness), true, true);
                sg.LineTo(new Point((width + 6) / 2 - 4 + strokeThickness, height + 6 + strokeThickness), true, true);
                sg.LineTo(new Point(strokeThickness, height + 6 + strokeThickness), true, true);
                sg.BeginFigure(new Point(strokeThickness, strokeThickness), true, true);

                sg.Close();

                _geometry.Data = g;
                _geometry.Width = width + 6 + 2 * strokeThickness;
                _geometry.Height = (height + 6) * 1.5 + 2 * strokeThickness;

                _geometry.Stroke = stroke;
                _geometry.StrokeThickness = strokeThickness;
                _geometry.Fill = Fill;

                Canvas.SetLeft(_geometry, pt.X - _geometry.Width * 0.5);
                Canvas.SetTop(_geometry, pt.Y - _geometry.Height * 1.0);

                map.addObject(_geometry);

                // Insets the label by the padding and the stroke, so it sits inside the box above
                // the tip.
                Canvas.SetLeft(usedLabel, pt.X - _geometry.Width * 0.5 + 3 + strokeThickness);
                Canvas.SetTop(usedLabel, pt.Y - _geometry.Height + 3 + strokeThickness);

                map.addObject(usedLabel);
            }
            else
            {
                // The rectangle is exactly the label size, and the label is placed with the same
                // Center offsets so the two line up.
                var g = new RectangleGeometry(new Rect(usedLabel.DesiredSize));
                _geometry.Data = g;
                _geometry.Width = usedLabel.DesiredSize.Width;
                _geometry.Height = usedLabel.DesiredSize.Height;

                _geometry.Stroke = stroke;
                _geometry.StrokeThickness = strokeThickness;
                _geometry.Fill = Fill;

                Canvas.SetLeft(_geometry, pt.X - _geometry.Width * _center.X);
                Canvas.SetTop(_geometry, pt.Y - _geometry.Height * _center.Y);

                map.addObject(_geometry);

                Canvas.SetLeft(usedLabel, pt.X - usedLabel.DesiredSize.Width * _center.X);
                Canvas.SetTop(usedLabel, pt.Y - usedLabel.DesiredSize.Height * _center.Y);

                map.addObject(usedLabel);
            }
        }


        protected override void VisibleChanged()
        {
            if (_geometry != null)
            {
                _geometry.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
            }

            if (_label != null)
            {
                _label.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
            }

            if (tmpLabel != null)
            {
                tmpLabel.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void SelectedChanged()
        {
            base.SelectedChanged();

            if (_geometry != null)
            {
                // Selected items get z-index 10 and highlighted ones 8, so a selected sign draws
                // above highlighted ones and both draw above the rest at 0.
                Panel.SetZIndex(_geometry, Selected ? 10 : (Highlight ? 8 : 0));
            }

            if (_label != null)
            {
                Panel.SetZIndex(_label, Selected ? 10 : (Highlight ? 8 : 0));
            }

            if (tmpLabel != null)
            {
                Panel.SetZIndex(tmpLabel, Selected ? 10 : (Highlight ? 8 : 0));
            }
        }

        protected override void HighlightChanged()
        {
            if (_geometry != null)
            {
                Panel.SetZIndex(_geometry, Selected ? 10 : (Highlight ? 8 : 0));
            }

            if (_label != null)
            {
                Panel.SetZIndex(_label, Selected ? 10 : (Highlight ? 8 : 0));
            }

            if (tmpLabel != null)
            {
                Panel.SetZIndex(tmpLabel, Selected ? 10 : (Highlight ? 8 : 0));
            }
        }

        internal override void DoRestore(UndoState state)
        {
            base.DoRestore(state);

            foreach (KeyValuePair<UndoProperties, object> st in state.Properties)
            {
                switch (st.Key)
                {
                    case UndoProperties.upCenter:
                        Center = (Point2D)st.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// GeoJSON.Net's Position takes latitude, longitude and altitude in that order, so Y is
        /// passed before X. Altitude is left out when Z holds NO_ELEVATION_VALUE.
        /// </summary>
        public override Feature GetJSONFeature()
        {
            double? elevation = null;

            if (Point.Z != WMGeo.WMGeo.NO_ELEVATION_VALUE)
            {
                elevation = Point.Z;
            }

            var point = new GeoJSON.Net.Geometry.Point(new Position(Point.Y, Point.X, elevation));
            var f = new GeoJSON.Net.Feature.Feature(point);

            f.Properties.Add("PELLERIXTyp", TypeName);
            f.Properties.Add("Name", Name);

            // The label is exported only when its content is a plain string.
            if (_label != null)
            {
                string strValue = _label.Content as string;

                if (strValue != null)
                {
                    f.Properties.Add("Label", strValue);
                }
            }

            return f;
        }

        /// <summary>
        /// A missing or non-string Name or Label leaves the current value as it is. Geometry is
        /// read only when it is a GeoJSON Point, and its longitude and latitude go back into X and
        /// Y.
        /// </summary>
        public override void FromJSONFeature(Feature f)
        {
            IGeometryObject geo = f.Geometry;

            if (f.Properties.ContainsKey("Name"))
            {
                string value = f.Properties["Name"] as string;

                if (value != null)
                {
                    Name = value;
                }
            }

            if (f.Properties.ContainsKey("Label"))
            {
                string value = f.Properties["Label"] as string;

                if (value != null)
                {
                    // Setting the Label property, rather than the field, hooks SizeChanged, tags
                    // the label and redraws.
                    Label = new Label() { Content = value };
                }
            }


            if ((geo != null) && (geo.Type == GeoJSON.Net.GeoJSONObjectType.Point))
            {
                var gp = (GeoJSON.Net.Geometry.Point)geo;

                Point = new Point3D(gp.Coordinates.Longitude, gp.Coordinates.Latitude, gp.Coordinates.Altitude.HasValue ? gp.Coordinates.Altitude.Value : WMGeo.WMGeo.NO_ELEVATION_VALUE);

                updateGeometry(_map);
            }
        }
    }
}
