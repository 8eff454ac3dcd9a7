/*
 * Draws a text label at a geographic point, either as the WPF Label itself or, when Outline is
 * set, as two Paths built from the text's glyph geometry, one stroked and one filled. addToMap
 * converts PointMercator to view coordinates through map.mercatorToView and map.GeneralTransform,
 * then measures the label. It offsets each element so that the Center fraction of the label's size
 * sits on that point, and tracks the placed elements in _ellipses. updateGeometry repeats the
 * placement after view changes, and re-adds everything when the tracked elements no longer match
 * the Outline mode. DoRestore replays the old Center and Outline values that StoreValue records.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WMGeo;

namespace PELLERIX.Maps
{
    public class TextPointObject : PointObject
    {
        /// <summary>
        /// Starts with no label and the anchor in the middle of the text, so nothing is drawn until
        /// Label is set and addToMap runs.
        /// </summary>
        public TextPointObject() : base(PointType.ptPOI)
        {
            _label = null;
            _center = new Point2D(0.5, 0.5);
        }

        #region Public Properties

        public Label Label
        {
            get { return _label; }
            set { _label = value; OnPropertyChanged("Label"); }
        }

        /// <summary>
        /// Anchor as fractions of the label's desired size: (0.5, 0.5) centres the text on the
        /// point, and (0, 0) puts its top-left corner there.
        /// </summary>
        public Point2D Center
        {
            get { return _center; }
            set { StoreValue(UndoProperties.upCenter, _center); _center = value; OnPropertyChanged("Center"); }
        }

        /// <summary>
        /// Switches between drawing the Label element and drawing the stroked and filled glyph
        /// paths. updateGeometry detects the switch and rebuilds.
        /// </summary>
        public bool Outline
        {
            get { return _outline; }
            set { StoreValue(UndoProperties.upOutline, _outline); _outline = value; OnPropertyChanged("Outline"); }
        }

        public override string TypeName
        {
            get { return "TextPoint"; }
        }

        public Geometry TextGeometry { get { return textGeometry; } }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds the glyph geometry from the label's content, font settings and size, using the
        /// current UI culture and a pixels-per-dip of 1.25. BuildGeometry puts the text origin at
        /// p. Label.Content must be a string, or the cast throws.
        /// </summary>
        private void createGeometries(Point p)
        {
            FormattedText formattedText = new FormattedText(
                (string)_label.Content,
                System.Threading.Thread.CurrentThread.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(_label.FontFamily, _label.FontStyle, _label.FontWeight, _label.FontStretch),
                _label.FontSize,
                _label.Foreground, 1.25);

            textGeometry = formattedText.BuildGeometry(p);
        }

        public override void addToMap(Map map, bool sortObjects)
        {
            if ((map == null) || (map.GeneralTransform == null)) return;

            // Clearing first means the list describes only this placement, which updateGeometry
            // uses to tell which mode is on the map.
            _ellipses.Clear();

            // Without a label the object shows nothing and is not registered, so no change of the
            // view updates it.
            if (_label == null) return;
            _map = map;
            map.registerObject(this);
			
			// Get mercator position and convert it to view position
			Point2D mpos = map.mercatorToView(PointMercator);
			
			// Example: a point that maps to view (200, 100), a label measured at 80 by 20 and
			// Center (0.5, 0.5) give a left of 160 and a top of 90.
			Point pos = map.GeneralTransform.Transform(new Point(mpos.X, mpos.Y));

            // Measuring yields DesiredSize, which positions the label and the paths alike, so
            // outline mode anchors by the label's box rather than the geometry bounds.
            _label.Measure(map.RenderSize);

            // Both paths share textGeometry built at the origin, and Canvas.SetLeft and SetTop
            // move each one. Nulling Fill on one path and Stroke on the other keeps outline and
            // fill on separate elements.
            if (_outline)
            {
                // Create two path objects with the text geometries, one for the outline, another one for fill

                createGeometries(new Point(0, 0));

                // Outline path
                outlinePath.Data = textGeometry;
                outlinePath.Stroke = Stroke;
                outlinePath.StrokeThickness = StrokeThickness;
                outlinePath.Fill = null;
                // Every element added here takes its own tag from getNextTag. updateGeometry keeps
                // these tags and assigns none.
                outlinePath.Tag = getNextTag();
                map.addObject(outlinePath);

                // Set position to path
                Canvas.SetLeft(outlinePath, pos.X - _label.DesiredSize.Width * _center.X);
                Canvas.SetTop(outlinePath, pos.Y - _label.DesiredSize.Height * _center.Y);

                // Fill path
                fillPath.Data = textGeometry;
                fillPath.Fill = Fill;
                fillPath.Stroke = null;
                fillPath.Tag = getNextTag();
                map.addObject(fillPath);

                // Set position to path
                Canvas.SetLeft(fillPath, pos.X - _label.DesiredSize.Width * _center.X);
                Canvas.SetTop(fillPath, pos.Y - _label.DesiredSize.Height * _center.Y);

                _ellipses.Add(outlinePath);
                _ellipses.Add(fillPath);
            }
            else
            {
                _label.Tag = getNextTag();

                Canvas.SetLeft(_label, pos.X - _label.DesiredSize.Width * _center.X);
                Canvas.SetTop(_label, pos.Y - _label.DesiredSize.Height * _center.Y);
                map.addObject(_label);

                _ellipses.Add(_label);
            }

            if (sortObjects) map.sortObjects();
        }

        public override void removeFromMap(Map map)
        {
            if (map == null) return;

            // All three elements are removed whichever mode was placed, so this call does not
            // depend on the current Outline value.
            map.removeObject(outlinePath);
            map.removeObject(fillPath);
            map.removeObject(_label);
            _map = null;
            map.unregisterObject(this);
        }

        public override void updateGeometry(Map map)
        {
            if ((map == null) || (map.GeneralTransform == null) || (_label == null)) return;

            // After Outline or Label changed, the elements of the old state leave the map and the
            // current ones are added, tagged and tracked as addToMap does.
            if (!_ellipses.Contains(_outline ? (FrameworkElement)outlinePath : _label))
            {
                foreach (FrameworkElement element in _ellipses) map.removeObject(element);
                addToMap(map, true);
                return;
            }

			// Get mercator position and convert it to view position
			Point2D mpos = map.mercatorToView(PointMercator);
			
			// Same conversion and anchoring as addToMap. The geometry is rebuilt below, so text or
			// font changes made since placement show up.
			Point pos = map.GeneralTransform.Transform(new Point(mpos.X, mpos.Y));
			
			_label.Measure(map.RenderSize);
            if (_outline)
            {
                // Create two path objects with the text geometries, one for the outline, another one for fill

                createGeometries(new Point(0, 0));

                // Outline path
                outlinePath.Data = textGeometry;
                outlinePath.Stroke = Stroke;
                outlinePath.StrokeThickness = StrokeThickness;
                outlinePath.Fill = null;
                map.addObject(outlinePath);

                // Set position to path
                Canvas.SetLeft(outlinePath, pos.X - _label.DesiredSize.Width * _center.X);
                Canvas.SetTop(outlinePath, pos.Y - _label.DesiredSize.Height * _center.Y);

                // Fill path
                fillPath.Data = textGeometry;
                fillPath.Fill = Fill;
                fillPath.Stroke = null;
                map.addObject(fillPath);

                // Set position to path
                Canvas.SetLeft(fillPath, pos.X - _label.DesiredSize.Width * _center.X);
                Canvas.SetTop(fillPath, pos.Y - _label.DesiredSize.Height * _center.Y);
            }
            else
            {
                Canvas.SetLeft(_label, pos.X - _label.DesiredSize.Width * _center.X);
                Canvas.SetTop(_label, pos.Y - _label.DesiredSize.Height * _center.Y);
                map.addObject(_label);
            }
        }

        /// <summary>
        /// Applies to all three elements regardless of mode, so the elements of the inactive mode
        /// also follow Visible.
        /// </summary>
        protected override void VisibleChanged()
        {
            if (outlinePath != null) outlinePath.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (fillPath != null) fillPath.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (_label != null) _label.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        internal override void DoRestore(UndoState state)
        {
            // Base properties are restored first. Center and Outline then go through their
            // setters, which also call StoreValue and raise PropertyChanged.
            base.DoRestore(state);
            foreach (var p in state.Properties)
            {
                switch (p.Key)
                {
                    case UndoProperties.upCenter: Center = (Point2D)p.Value; break;
                    case UndoProperties.upOutline: Outline = (bool)p.Value; break;
                }
            }
        }

        #endregion

        #region Variables

        private Label _label;
        private Point2D _center;
        private Boolean _outline;
        private Geometry textGeometry;
        /// <summary>
        /// Created once per object and reused by every placement, so re-adding changes their data
        /// and position rather than making new paths.
        /// </summary>
        private Path outlinePath = new Path();
        private Path fillPath = new Path();

        #endregion
    }
}
