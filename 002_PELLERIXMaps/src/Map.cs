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
    /// it, zoomed with the mouse wheel and moved by dragging with the left button. The pointer
    /// drives the objects' hover, selection, context menus and the edit points of lines. The static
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
        private Point _pressPosition;
        private GeoObject _pressedObject;
        private GeoObject _selectedObject;
        private LineObject _dragLine;
        private int _dragPoint;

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

            // Disposing stops the download workers of this map's ImageCache at the end of the
            // application.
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

        /// <summary>
        /// Only the shape directly under the pointer, the topmost, reports IsMouseOver, so at most
        /// one object is found.
        /// </summary>
        private GeoObject objectUnderPointer()
        {
            return _geoObjects.FirstOrDefault(o => o.IsMouseOver);
        }

        /// <summary>
        /// The index of obj among the points of its parent line, or -1 when it is no edit point.
        /// </summary>
        private static int editPointIndex(GeoObject obj, out LineObject line)
        {
            line = obj?.Parent as LineObject;
            for (int i = 0; obj is PointObject && line != null && i < line.PointCount; i++)
            {
                if (line.getPoint(i) == obj) return i;
            }
            return -1;
        }

        /// <summary>
        /// The object under the pointer is taken now, before the capture hides the shapes from the
        /// mouse. A press on an edit point of a selected line drags that point instead of the map.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _dragPosition = e.GetPosition(this);
            _pressPosition = _dragPosition;
            _pressedObject = objectUnderPointer();
            _dragPoint = editPointIndex(_pressedObject, out _dragLine);
            if (_dragPoint < 0 || !_dragLine.Selected) _dragLine = null;
            CaptureMouse();
        }

        /// <summary>
        /// While the left button holds the mouse, the view follows the pointer, or the dragged edit
        /// point does. With no button pressed, hover follows the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point position = e.GetPosition(this);
            if (IsMouseCaptured && _dragLine != null)
            {
                Point view = GeneralTransform.Inverse.Transform(position);
                _dragLine.movePointMercator(_dragPoint, new Point2D(view.X - 180, 180 - view.Y));
            }
            else if (IsMouseCaptured)
            {
                _mapPanel.Translation.X += position.X - _dragPosition.X;
                _mapPanel.Translation.Y += position.Y - _dragPosition.Y;
                _dragPosition = position;
                updateView();
            }
            else if (e.LeftButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released)
            {
                int hoverPoint = editPointIndex(objectUnderPointer(), out LineObject hoverLine);
                foreach (GeoObject obj in _geoObjects.ToList())
                {
                    obj.Hover = obj.IsMouseOver;
                    if (obj is LineObject line)
                    {
                        int index = line == hoverLine ? hoverPoint : -1;
                        if (line.HoverPoint != index) line.HoverPoint = index;
                    }
                }
            }
        }

        /// <summary>
        /// A release where the press was is a click: a click on an edit point selects that point of
        /// its line, any other click selects the object pressed, or none, instead of the one
        /// selected before.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                if (e.GetPosition(this) == _pressPosition)
                {
                    int index = editPointIndex(_pressedObject, out LineObject line);
                    if (index >= 0)
                    {
                        line.SelectedPoint = index;
                    }
                    else
                    {
                        if (_selectedObject != null && _selectedObject != _pressedObject) _selectedObject.Selected = false;
                        _selectedObject = _pressedObject;
                        if (_selectedObject != null) _selectedObject.Selected = true;
                    }
                }
            }
            _dragLine = null;
        }

        /// <summary>
        /// Opens the point menu of a line for its edit points, else the object's own menu, on the
        /// map, with the owner's ContextMenuDataContext when one is set.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            GeoObject owner = objectUnderPointer();
            ContextMenu menu = null;
            if (editPointIndex(owner, out LineObject line) >= 0)
            {
                owner = line;
                menu = line.PointContextMenu;
            }
            else if (owner != null && owner.IsContextMenuEnabled)
            {
                menu = owner.ContextMenu;
            }
            if (menu != null)
            {
                if (owner.ContextMenuDataContext != null) menu.DataContext = owner.ContextMenuDataContext;
                menu.PlacementTarget = this;
                menu.IsOpen = true;
                e.Handled = true;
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
