using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WMGeo;

namespace PELLERIX.Maps
{
    /// <summary>
    /// The map control: tiles of the selected layer under the shapes of the map objects added to
    /// it, zoomed with the mouse wheel and moved by dragging with the left button. The static
    /// members are the process-wide settings the services and map objects read: the service keys,
    /// the culture and the zoom level for edit points.
    /// </summary>
    public class Map : Control, IMap
    {
        /// <summary>
        /// Bing Maps account key, sent as key= and as the tile {token}. "" means none, and
        /// RouteObject then sends no route request.
        /// </summary>
        public static string BingMapsKey { get; set; } = "";

        /// <summary>
        /// Bing session key; null when there is none. When it exists it takes precedence over
        /// BingMapsKey (RestServices.CurrentBackendKey), and maps with UseSession use it.
        /// </summary>
        public static string BingSessionKey { get; set; } = null;

        public static string MapQuestKey { get; set; } = "";

        /// <summary>
        /// Path segment of the Geofabrik search address.
        /// </summary>
        public static string GeoFabrikSearchKey { get; set; } = "";

        /// <summary>
        /// Culture of tiles and service answers, for example "de-DE"; also part of the disk cache
        /// file names.
        /// </summary>
        public static string MapCulture { get; set; } = "en-US";

        /// <summary>
        /// Inner edit points of lines are hidden at or below this zoom level.
        /// </summary>
        public static double ShowEditPointsZoomLevel { get; set; } = 0;

        /// <summary>
        /// Requests of this map use BingSessionKey instead of BingMapsKey.
        /// </summary>
        public bool UseSession { get; set; }

        private readonly MapPanel _mapPanel = new MapPanel();
        private readonly Canvas _objectCanvas = new Canvas();
        private readonly Grid _root = new Grid();
        private readonly ImageCache _imageCache;
        private readonly HashSet<GeoObject> _geoObjects = new HashSet<GeoObject>();
        private MapCaching _caching;
        private bool _viewInitialized;
        private Point _dragPosition;

        /// <summary>
        /// The tiles are drawn by a MapPanel on its 360-unit canvas, placed in the view by its
        /// transforms; the shapes of the map objects lie on ObjectCanvas above it, in view pixels.
        /// </summary>
        public Map()
        {
            _imageCache = new ImageCache(_mapPanel, 4);
            _mapPanel.ParentMap = this;
            _mapPanel.Cache = _imageCache;

            Canvas tileCanvas = new Canvas();
            tileCanvas.Children.Add(_mapPanel);
            _root.Background = Brushes.Transparent;
            _root.Children.Add(tileCanvas);
            _root.Children.Add(_objectCanvas);
            AddVisualChild(_root);
            ClipToBounds = true;

            // Disposing stops the download workers of every ImageCache, so it waits for the end of
            // the application.
            Dispatcher.ShutdownStarted += (sender, e) => _imageCache.Dispose();
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        public MapLayer SelectedMapLayer
        {
            get { return _mapPanel.SelectedMapLayer; }
            set { _mapPanel.SelectedMapLayer = value; }
        }

        /// <summary>
        /// The tile store, also used by the local elevation model. Null keeps tiles in memory only.
        /// </summary>
        public MapCaching Caching
        {
            get { return _caching; }
            set
            {
                _caching = value;
                _imageCache.Caching = value;
            }
        }

        public bool UseWalkingMode { get; set; }

        public bool UseShortestWay { get; set; }

        public MapPanel MapPanel
        {
            get { return _mapPanel; }
        }

        public Canvas ObjectCanvas
        {
            get { return _objectCanvas; }
        }

        /// <summary>
        /// Maps view coordinates (the MapPanel's 360-unit canvas) to pixels of this control.
        /// </summary>
        public Transform GeneralTransform
        {
            get { return _mapPanel.RenderTransform; }
        }

        /// <summary>
        /// The zoom level of the tile pyramid the view shows: 0 when the world is 256 pixels wide,
        /// one more for every doubling.
        /// </summary>
        public double ZoomLevel
        {
            get { return Math.Log(360 * _mapPanel.Scaling.ScaleX / 256, 2); }
        }

        /// <summary>
        /// Mercator (±180 on both axes, north up) to the MapPanel's canvas, where y points down.
        /// </summary>
        public Point2D mercatorToView(Point2D mercator)
        {
            return new Point2D(mercator.X + 180, 180 - mercator.Y);
        }

        /// <summary>
        /// True for a view point inside the visible area widened by half its size on every side.
        /// </summary>
        public bool pointInViewExtended(Point2D view)
        {
            Rect extended = _mapPanel.ViewPortRect;
            extended.Inflate(extended.Width / 2, extended.Height / 2);
            return extended.Contains(view.X, view.Y);
        }

        /// <summary>
        /// Objects add their elements again on every update, so an element already on the canvas
        /// is left as it is.
        /// </summary>
        public void addObject(FrameworkElement element)
        {
            if (element != null && !_objectCanvas.Children.Contains(element))
            {
                _objectCanvas.Children.Add(element);
            }
        }

        public void removeObject(UIElement element)
        {
            if (element != null && _objectCanvas.Children.Contains(element))
            {
                _objectCanvas.Children.Remove(element);
            }
        }

        /// <summary>
        /// Orders the canvas children by their int Tag (GeoObject.getNextTag), so circles lie at the
        /// bottom, then lines, route segments and points, with signs, texts and templated elements
        /// on top. Elements without an int Tag go first.
        /// </summary>
        public void sortObjects()
        {
            List<UIElement> sorted = _objectCanvas.Children.Cast<UIElement>()
                .OrderBy(e => (e as FrameworkElement)?.Tag is int tag ? tag : 0).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                if (_objectCanvas.Children[i] != sorted[i])
                {
                    _objectCanvas.Children.Remove(sorted[i]);
                    _objectCanvas.Children.Insert(i, sorted[i]);
                }
            }
        }

        /// <summary>
        /// Called by GeoObject.addToMap: the object is redrawn with updateGeometry on every change of
        /// the view.
        /// </summary>
        internal void registerObject(GeoObject obj)
        {
            _geoObjects.Add(obj);
        }

        internal void unregisterObject(GeoObject obj)
        {
            _geoObjects.Remove(obj);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The first size shows the whole world, centred.
            if (!_viewInitialized && sizeInfo.NewSize.Width > 0 && sizeInfo.NewSize.Height > 0)
            {
                double scale = Math.Min(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height) / 360;
                _mapPanel.Scaling.ScaleX = scale;
                _mapPanel.Scaling.ScaleY = scale;
                _mapPanel.Translation.X = (sizeInfo.NewSize.Width - 360 * scale) / 2;
                _mapPanel.Translation.Y = (sizeInfo.NewSize.Height - 360 * scale) / 2;
                _viewInitialized = true;
            }
            updateView();
        }

        /// <summary>
        /// Each wheel notch zooms by a factor of 1.5 about the mouse pointer, which keeps the point
        /// under it in place; zoom levels from 0 to 22 can be reached.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            double factor = e.Delta > 0 ? 1.5 : 1 / 1.5;
            double zoomLevel = ZoomLevel + Math.Log(factor, 2);
            if (zoomLevel >= 0 && zoomLevel <= 22)
            {
                Point pointer = e.GetPosition(this);
                _mapPanel.Scaling.ScaleX *= factor;
                _mapPanel.Scaling.ScaleY *= factor;
                _mapPanel.Translation.X = pointer.X - (pointer.X - _mapPanel.Translation.X) * factor;
                _mapPanel.Translation.Y = pointer.Y - (pointer.Y - _mapPanel.Translation.Y) * factor;
                updateView();
            }
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _dragPosition = e.GetPosition(this);
            CaptureMouse();
        }

        /// <summary>
        /// While the left button holds the mouse, the view follows the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured)
            {
                Point position = e.GetPosition(this);
                _mapPanel.Translation.X += position.X - _dragPosition.X;
                _mapPanel.Translation.Y += position.Y - _dragPosition.Y;
                _dragPosition = position;
                updateView();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Hands the visible area to the MapPanel in its canvas units, lets it load the tiles it
        /// now needs and moves the shapes of every map object to the new view.
        /// </summary>
        private void updateView()
        {
            Size size = RenderSize;
            Matrix toView = _mapPanel.RenderTransform.Value;
            toView.Invert();
            Point[] corners = _mapPanel.ViewPortCoords;
            corners[0] = toView.Transform(new Point(0, 0));
            corners[1] = toView.Transform(new Point(size.Width, 0));
            corners[2] = toView.Transform(new Point(size.Width, size.Height));
            corners[3] = toView.Transform(new Point(0, size.Height));
            Rect viewPort = new Rect(corners[0], corners[2]);
            viewPort.Union(corners[1]);
            viewPort.Union(corners[3]);
            _mapPanel.ViewPortRect = viewPort;
            _mapPanel.PixelSize = size;
            _mapPanel.checkNeedUpdate();
            // An update may add or remove other objects (a line its edit points), so the loop runs
            // over a copy and skips objects removed meanwhile.
            foreach (GeoObject obj in _geoObjects.ToList())
            {
                if (_geoObjects.Contains(obj))
                {
                    obj.updateGeometry(this);
                }
            }
        }
    }
}
