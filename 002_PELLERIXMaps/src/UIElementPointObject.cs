/*
 * Places any WPF element on the map canvas at a geographic point. addToMap sizes the element to
 * UIElementSize times Scale, applies Visible and converts PointMercator to view coordinates. It
 * then offsets the element so the Center fraction of its size lies on that point, and adds it to
 * the canvas only once. updateGeometry only moves the element, using the Width and Height set by
 * the last addToMap. Selection and highlight raise it with a Canvas z-index of 10 and 8.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WMGeo;

namespace PELLERIX.Maps
{
    public class UIElementPointObject : PointObject
    {
        public UIElementPointObject() : base(PointType.ptPOI)
        {
            _element = null;
            _scale = new Vector2D(1, 1);
            _center = new Point2D(0.5, 0.5);
            // Default 24 by 24 box. With Scale (2, 1) the element becomes 48 by 24, and Center
            // (0.5, 1) at view (100, 50) puts its left at 76 and its top at 26.
            _elementSize = new Size(24, 24);
        }

        #region Public Properties

        public UIElement UIElement
        {
            get { return _element; }
            set { _element = value; OnPropertyChanged("UIElement"); }
        }

        public Size UIElementSize
        {
            get { return _elementSize; }
            set { _elementSize = value; OnPropertyChanged("UIElementSize"); }
        }

        public Vector2D Scale
        {
            get { return _scale; }
            set { _scale = value; OnPropertyChanged("Scale"); }
        }

        public Point2D Center
        {
            get { return _center; }
            set { _center = value; OnPropertyChanged("Center"); }
        }

        #endregion

        #region Private methods

        protected override void SelectedChanged()
        {
            base.SelectedChanged();
            if (_element != null) Canvas.SetZIndex(_element, Selected ? 10 : Highlight ? 8 : 0);
        }

        /// <summary>
        /// Uses the same ranking as SelectedChanged, so either change leaves a consistent z-index.
        /// </summary>
        protected override void HighlightChanged()
        {
            if (_element != null) Canvas.SetZIndex(_element, Selected ? 10 : Highlight ? 8 : 0);
        }

        public override void addToMap(Map map, Boolean sortObjects)
        {
            if (map == null) return;
            _map = map;
            map.registerObject(this);

            _ellipses.Clear();

            // The object is registered even when nothing can be drawn yet, unlike TextPointObject,
            // which returns before registering.
            if ((_element == null) || (map.GeneralTransform == null)) return;

			// Get mercator position and convert it to view position
			Point2D mpos = map.mercatorToView(PointMercator);
			
			// The element must be a FrameworkElement. For other UIElements the as casts give null,
			// and setting Width then throws.
			Point pos = map.GeneralTransform.Transform(new Point(mpos.X, mpos.Y));

            (_element as FrameworkElement).Width = _elementSize.Width * _scale.X;
            (_element as FrameworkElement).Height = _elementSize.Height * _scale.Y;
            _element.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            Canvas.SetLeft(_element, pos.X - (_element as FrameworkElement).Width * _center.X);
            Canvas.SetTop(_element, pos.Y - (_element as FrameworkElement).Height * _center.Y);

            // The containment check lets addToMap run again for the same element without adding it
            // twice or changing its tag.
            if (!map.ObjectCanvas.Children.Contains(_element))
            {
                (_element as FrameworkElement).Tag = getNextTag();
                map.addObject(_element as FrameworkElement);
            }
            _ellipses.Add(_element as FrameworkElement);
        }

        public override void removeFromMap(Map map)
        {
            if (map == null) return;

            map.removeObject(_element);
            // Only the element is removed here; the rest of the removal is left to the base class.
            base.removeFromMap(map);
        }

        public override void updateGeometry(Map map)
        {
            if (map == null) return;

			// Get mercator position and convert it to view position
			Point2D mpos = map.mercatorToView(PointMercator);
			
			Point pos = map.GeneralTransform.Transform(new Point(mpos.X, mpos.Y));
			
			if (_element != null)
            {
                // Changes to UIElementSize or Scale take effect only on the next addToMap, because
                // this uses the element's current Width and Height.
                Canvas.SetLeft(_element, pos.X - (_element as FrameworkElement).Width * _center.X);
                Canvas.SetTop(_element, pos.Y - (_element as FrameworkElement).Height * _center.Y);
            }
        }

        protected override void VisibleChanged()
        {
            if (_element != null) _element.Visibility = Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Variables

        private UIElement _element;
        private Size _elementSize;
        private Vector2D _scale;
        private Point2D _center;

        #endregion
    }
}
