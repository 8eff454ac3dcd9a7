/*
 * Shows a point on the map as a UI element created from a DataTemplate, with DataObject as that
 * element's DataContext. Setting Template rebuilds the element through updateUI. addToMap and
 * updateGeometry then place the element 10 px beside the point's screen position. The element is
 * flipped to the other side of the point or clamped inside the map when it would run past the
 * right or bottom edge.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WMGeo;

namespace PELLERIX.Maps
{
    public class TemplatedPointObject : PointObject
    {
        private DataTemplate _template;
        /// <summary>
        /// The element built from the template. It is null when there is no template, when the
        /// template content is not a FrameworkElement, or when loading it threw.
        /// </summary>
        private FrameworkElement ui;
        private object dataObject;

        public DataTemplate Template
        {
            get { return _template; }
            set { _template = value; updateUI(); }
        }

        public TemplatedPointObject()
            : base()
        {
        }

        /// <summary>
        /// Setting this updates the DataContext of the current element, and updateUI hands the same
        /// object to any element it builds later.
        /// </summary>
        public object DataObject
        {
            get { return dataObject; }
            set
            {
                dataObject = value;

                if (ui != null)
                {
                    ui.DataContext = dataObject;
                }
            }
        }


        /// <summary>
        /// The old element is taken off the map before a new one is loaded. A template that throws
        /// while loading is silently ignored, which leaves ui null and draws nothing.
        /// </summary>
        private void updateUI()
        {
            if ((ui != null) && (_map != null))
            {
                _map.removeObject(ui);
            }

            ui = null;

            if (_template != null)
            {
                try
                {
                    DependencyObject item = _template.LoadContent();

                    if (item is FrameworkElement)
                    {
                        ui = item as FrameworkElement;
                        ui.DataContext = DataObject;
                    }
                }
                catch (Exception)
                {
                }
            }

            // The new element is only placed when the object is already on a map. Otherwise
            // addToMap places it later.
            if ((ui != null) && (_map != null))
            {
                updateGeometry(_map);
            }
        }

        public override void addToMap(Map map, bool sortObjects)
        {
            if (map == null)
            {
                return;
            }
            _map = map;
            map.registerObject(this);

            _ellipses.Clear();

            Point2D p = map.mercatorToView(PointMercator);

            if (map.GeneralTransform != null)
            {
                Point pt = map.GeneralTransform.Transform(new Point(p.X, p.Y));

                if (ui != null)
                {
                    ui.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
                    ui.Measure(map.RenderSize);

                    // Example with a render width of 800 and an element 100 wide: at pt.X = 795
                    // the point is within 10 px of the edge, so left = 690. At pt.X = 750 the
                    // element would overflow, so it goes left of the point at 640. At pt.X = 300
                    // it goes right of the point at 310. The vertical checks below work the same
                    // way with height.
                    if (pt.X + 10 > map.RenderSize.Width)
                    {
                        Canvas.SetLeft(ui, map.RenderSize.Width - ui.DesiredSize.Width - 10);
                    }
                    else if ((pt.X + ui.DesiredSize.Width + 10) > map.RenderSize.Width)
                    {
                        Canvas.SetLeft(ui, pt.X - ui.DesiredSize.Width - 10);
                    }
                    else
                    {
                        Canvas.SetLeft(ui, pt.X + 10);
                    }

                    if (pt.Y + 10 > map.RenderSize.Height)
                    {
                        Canvas.SetTop(ui, map.RenderSize.Height - ui.DesiredSize.Height - 10);
                    }
                    else if ((pt.Y + 10 + ui.DesiredSize.Height) > map.RenderSize.Height)
                    {
                        Canvas.SetTop(ui, pt.Y - ui.DesiredSize.Height - 10);
                    }
                    else
                    {
                        Canvas.SetTop(ui, pt.Y + 10);
                    }

                    // Z-index 50 puts the element above the 0 to 10 range that SignObject uses.
                    Panel.SetZIndex(ui, 50);
                    ui.Tag = getNextTag();
                    map.addObject(ui);
                    _ellipses.Add(ui);
                }
            }
        }

        /// <summary>
        /// The element is removed here, and the base class then handles the rest of the object's
        /// removal.
        /// </summary>
        public override void removeFromMap(Map map)
        {
            if (map == null)
            {
                return;
            }

            if (ui != null)
            {
                map.removeObject(ui);
            }

            base.removeFromMap(map);
        }

        public override void updateGeometry(Map map)
        {
            if (map == null)
            {
                return;
            }

            Point2D p = map.mercatorToView(PointMercator);

            if (map.GeneralTransform != null)
            {
                Point pt = map.GeneralTransform.Transform(new Point(p.X, p.Y));

                if (ui != null)
                {
                    ui.Measure(map.RenderSize);

                    if (pt.X + 10 > map.RenderSize.Width)
                    {
                        Canvas.SetLeft(ui, map.RenderSize.Width - ui.DesiredSize.Width - 10);
                    }
                    else if ((pt.X + ui.DesiredSize.Width + 10) > map.RenderSize.Width)
                    {
                        Canvas.SetLeft(ui, pt.X - ui.DesiredSize.Width - 10);
                    }
                    else
                    {
                        Canvas.SetLeft(ui, pt.X + 10);
                    }

                    if (pt.Y + 10 > map.RenderSize.Height)
                    {
                        Canvas.SetTop(ui, map.RenderSize.Height - ui.DesiredSize.Height - 10);
                    }
                    else if ((pt.Y + 10 + ui.DesiredSize.Height) > map.RenderSize.Height)
                    {
                        Canvas.SetTop(ui, pt.Y - ui.DesiredSize.Height - 10);
                    }
                    else
                    {
                        Canvas.SetTop(ui, pt.Y + 10);
                    }

                    // An existing tag is kept here, unlike addToMap, which always assigns a new
                    // one.
                    if (ui.Tag == null)
                    {
                        ui.Tag = getNextTag();
                    }

                    Panel.SetZIndex(ui, 50);
                    map.addObject(ui);
                    _ellipses.Add(ui);
                }
            }
        }


        /// <summary>
        /// Only the templated element shows visibility changes.
        /// </summary>
        protected override void VisibleChanged()
        {
            if (ui != null)
            {
                ui.Visibility = Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
