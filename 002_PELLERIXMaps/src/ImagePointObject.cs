/*
 * A point of interest drawn as a WPF Image on the map's object canvas. addToMap registers the
 * object, sizes the image from ImageSize times Scale and places it so that the Center fraction of
 * the image sits on the point's pixel. updateGeometry then only moves it. ImageSize, Scale and
 * Center record their old value for undo before changing, and DoRestore writes restored values
 * back through those setters.
 */
using System.Windows;
using System.Windows.Controls;
using WMGeo;
using static PELLERIX.Common.Helper;
using System.Windows.Media;

namespace PELLERIX.Maps
{
        public class ImagePointObject : PointObject
        {
            private Image _image;
            private Size _imageSize;
            private Vector2D _scale;
            private Point2D _center;

            /// <summary>
            /// Unlike the other three properties, replacing the Image records no undo value.
            /// </summary>
            public Image Image { get { return _image; } set { _image = value; OnPropertyChanged("Image"); } }
            public Size ImageSize { get { return _imageSize; } set { StoreValue(UndoProperties.upImageSize, _imageSize); _imageSize = value; OnPropertyChanged("ImageSize"); } }
            public Vector2D Scale { get { return _scale; } set { StoreValue(UndoProperties.upScale, _scale); _scale = value; OnPropertyChanged("Scale"); } }
            /// <summary>
            /// Center is the anchor as a fraction of the image size: (0.5, 0.5) centres it and
            /// (0.5, 1) puts the bottom edge on the point.
            /// </summary>
            public Point2D Center { get { return _center; } set { StoreValue(UndoProperties.upCenter, _center); _center = value; OnPropertyChanged("Center"); } }

            public ImagePointObject()
                : base(PointType.ptPOI)
            {
                _image = new Image();
                _scale = new Vector2D(1, 1);
                _center = new Point2D(0.5, 0.5);
                // Default draws a 24x24 image centred on the point at scale 1.
                _imageSize = new Size(24, 24);
            }

            public override void addToMap(Map map, bool sortObjects)
            {
                if (map == null)
                    return;
                // The object is registered with the map even when there is no image to draw; it
                // then shows nothing.
                _ellipses.Clear();
                _map = map;
                map.registerObject(this);
                if (_image == null || _image.Source == null)
                    return;
                Point2D p = map.mercatorToView(PointMercator);
                // Mercator is mapped to view coordinates, then through the map's GeneralTransform
                // to canvas pixels.
                System.Windows.Point pixel = map.GeneralTransform.Transform(new System.Windows.Point(p.X, p.Y));
                _image.Stretch = Stretch.Fill;
                _image.StretchDirection = StretchDirection.Both;
                _image.Width = _imageSize.Width * _scale.X;
                _image.Height = _imageSize.Height * _scale.Y;
                _image.Visibility = this.Visible ? Visibility.Visible : Visibility.Collapsed;
                // With 24x24, scale 1 and centre 0.5, the left edge is 12 pixels left of the
                // point.
                Canvas.SetLeft(_image, pixel.X - _image.Width * _center.X);
                Canvas.SetTop(_image, pixel.Y - _image.Height * _center.Y);
                // The image is added to the canvas and tagged only once; later calls just resize
                // and move it.
                if (!map.ObjectCanvas.Children.Contains(_image))
                {
                    _image.Tag = getNextTag();
                    map.addObject(_image);
                }
                _ellipses.Add(_image);
            }
            public override void removeFromMap(Map map)
            {
                if (map == null)
                    return;
                map.removeObject(_image);
                base.removeFromMap(map);
            }
            public override void updateGeometry(Map map)
            {
                if (map == null)
                    return;
                Point2D p = map.mercatorToView(this.PointMercator);
                System.Windows.Point pixel = map.GeneralTransform.Transform(new System.Windows.Point(p.X, p.Y));
                if (_image != null)
                {
                    // Uses the Width and Height set in addToMap, so a change of ImageSize or Scale
                    // needs another addToMap to take effect.
                    Canvas.SetLeft(_image, pixel.X - _image.Width * _center.X);
                    Canvas.SetTop(_image, pixel.Y - _image.Height * _center.Y);
                }
            }
            protected override void VisibleChanged()
            {
                if (_image != null)
                {
                    _image.Visibility = this.Visible ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            internal override void DoRestore(UndoState state)
            {
                base.DoRestore(state);
                foreach (var pair in state.Properties)
                {
                    switch (pair.Key)
                    {
                        case UndoProperties.upImageSize:
                            ImageSize = (Size)pair.Value;
                            break;
                        case UndoProperties.upScale:
                            Scale = (Vector2D)pair.Value;
                            break;
                        case UndoProperties.upCenter:
                            Center = (Point2D)pair.Value;
                            break;
                    }
                }
            }
        }
}
