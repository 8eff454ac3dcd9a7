/*
 * Draws the selected layer's tiles on a 360×360 control whose coordinates are quadBox (the
 * -180..180 square) shifted by +180, with Y flipped. View changes go through the rotation, scaling
 * and translation render transforms. Each render, calcHandles samples the viewport given by
 * ViewPortCoords and PixelSize to pick quad tiles at a fitting level. drawHandle then fetches each
 * tile from the ImageCache and falls back to a cropped part of a coarser ancestor while the tile
 * is not loaded. The cache's TileReady callback and checkNeedUpdate request new renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;

using WMGeo;

namespace PELLERIX.Maps
{
    public class MapPanel : Control, IMap
    {
        private MapLayer _selectedMapLayer = null;
        private ImageCache imageCache = null;
        public static Box2D quadBox = new Box2D(new Point2D(-180, -180), new Point2D(180, 180));

        private TranslateTransform translation = new TranslateTransform(0, 0);

        private ScaleTransform scaling = new ScaleTransform(1, 1);
        /// <summary>
        /// Rotates about (180, 180), the centre of the 360×360 panel.
        /// </summary>
        private RotateTransform rotation = new RotateTransform(0, 180, 180);

        static MapPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapPanel), new FrameworkPropertyMetadata(typeof(MapPanel)));
        }

        /// <summary>
        /// Setting a layer empties the image cache so that tiles of the previous layer are not
        /// drawn, then requests a render. The cache must already be assigned.
        /// </summary>
        public MapLayer SelectedMapLayer
        {
            set
            {
                _selectedMapLayer = value;
                imageCache.Clear();
                this.InvalidateVisual();
            }
            get { return _selectedMapLayer; }
        }

        public Map ParentMap { get; set; }

        public bool UseSession
        {
            get { return ParentMap == null ? false : ParentMap.UseSession; }
            // The setter ignores its value; the getter defers to ParentMap and is false when there
            // is none.
            set { }
        }

        public System.Windows.Media.TranslateTransform Translation
        {
            get { return translation; }
        }

        public System.Windows.Media.ScaleTransform Scaling
        {
            get { return scaling; }
        }

        public System.Windows.Media.RotateTransform Rotation
        {
            get
            {
                return rotation;
            }
        }

        internal ImageCache Cache
        {
            get
            {
                return imageCache;
            }
            // Unhooks the old cache's TileReady before attaching onTileReady to the new cache, so
            // only the current cache triggers redraws.
            set
            {
                if (imageCache != null)imageCache.TileReady = null;
                imageCache = value;
                if (imageCache != null)imageCache.TileReady = onTileReady;
            }
        }

        public MapPanel()
        {
            TransformGroup transforms = new TransformGroup();
            transforms.Children.Add(rotation);
            transforms.Children.Add(scaling);
            transforms.Children.Add(translation);
            this.RenderTransform = transforms;
            this.Width = 360;
            this.Height = 360;

            this.Tag = 0;

            imageCache = null;
        }

        private void onTileReady(object Sender, EventArgs e)
        {
            this.InvalidateVisual();
        }

        
        /// <summary>
        /// Returns the parent tile and the pixel offset of this tile's quadrant in the parent's
        /// 256-pixel image. Child 0 is top-left, 1 is top-right (x 128), 2 is bottom-left (y 128),
        /// and 3 is bottom-right.
        /// </summary>
        private QuadTile64 getPart(QuadTile64 handle,out int x, out int y) 
        {
            QuadTile64 parent = handle.getParent();
            x = 0; y = 0;
            switch (handle.getNum())
            {
                case 0: x = 0; y = 0; break;
                case 1: x = 128; y = 0; break;
                case 2: x = 0; y = 128; break;
                case 3: x = 128; y = 128; break;
            }
            return parent;
        }

        /// <summary>
        /// Finds the ancestor n levels up, never above level 1, and the square of its 256-pixel
        /// image that covers handle. Example: a level-5 tile that is child 3 of a child-1 tile,
        /// with n=2, collects [3, 1]. Descending, child 1 halves step to 128 and sets x=128; child
        /// 3 halves it to 64, giving x=192 and y=64. The region is therefore (192, 64, 64, 64).
        /// With no level to climb, handle itself is returned with its whole 256×256 image.
        /// </summary>
        private QuadTile64 getPartN(QuadTile64 handle, int n, out int x, out int y, out int w, out int h)
        {
            QuadTile64 handlePart = handle;
            if (n == 1)
            {
                handlePart =getPart(handle, out x, out y);
                w = 128;
                h = 128;
                return handlePart;
            }
            else
            {
                x = 0; y = 0; w = 256; h = 256;
                int step=256;
                int level = handle.getLevel() - n;
                if (level < 1) level = 1;

                List<byte> handles = new List<byte>();

                while (handlePart.getLevel() > level)
                {
                    handles.Add(handlePart.getNum());
                    handlePart = handlePart.getParent();
                }

                for (int i = handles.Count-1; i >= 0; --i)
                {
                    var part = handles[i];
                    step = step >> 1;
                    switch (part)
                    {
                        case 0: 
                            break;
                        case 1: 
                            x += step;
                            break;
                        case 2: 
                            y += step;
                            break;
                        case 3:
                            x += step;
                            y += step;
                            break;
                    }
                    w = step;
                    h = step;
                }

                
            }
            return handlePart;
        }

        /// <summary>
        /// Draws one tile into its panel rectangle; nothing is drawn when the cache returns null
        /// for the tile.
        /// </summary>
        private void drawHandle(QuadTile64 hnd, DrawingContext dc)
        {
            var tile = imageCache.getImage(hnd.getUInt(), false);
            if (tile != null)
            {
                Box2D box = QuadTile64.getBBox(quadBox, hnd);
                // Maps the box into panel coordinates (x+180, top at 180-YMax) and widens it by
                // 1/256, one tile pixel, so neighbouring tiles overlap slightly. Example: a box at
                // (0,0) with size 90 gives Rect(180, 90, 90.35, 90.35).
                System.Windows.Rect rect = new System.Windows.Rect(box.XMin + 180, -box.YMin - box.Height + 180, box.Width + box.Width / 256, box.Height + box.Height / 256);

                if (tile.InQueue || tile.noTile || tile.Image == null)
                {
                    // Tries ancestors one level further up at a time until a loaded image is found
                    // or i reaches MaxZoom. Only a 256-pixel-wide image is used; it is cropped to
                    // the covering square and stretched over rect.
                    for (int i = 1; (tile == null || tile.InQueue || tile.noTile || tile.Image == null) && i < _selectedMapLayer.MaxZoom; ++i)
                    {
                        int x, y, w, h;
                        QuadTile64 hndPart = getPartN(hnd, i, out x, out y, out w, out h);
                        tile = imageCache.getImage(hndPart.getUInt(), tile == null ? true : !tile.noTile);
                        if (tile != null && !tile.InQueue && !tile.noTile && tile.Image != null)
                        {
                            var img = tile.Image;
                            if (img.PixelWidth == 256)
                            {
                                if (w > 0 && h > 0)
                                {
                                    try
                                    {
                                        var part = new CroppedBitmap(img, new Int32Rect(x, y, w, h));
                                        dc.DrawImage(part, rect);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }else
                    dc.DrawImage(tile.Image, rect);
            }
        }

        Rect _viewPortRect;
        public Rect ViewPortRect
        {
            get { return _viewPortRect; }
            set { _viewPortRect = value; }
        }

        Point[] _viewPortCoords = new Point[4];
        public Point[] ViewPortCoords
        {
            get { return _viewPortCoords; }
        }

        Size _pixelSize;

        public Size PixelSize
        {
            get { return _pixelSize; }
            set { _pixelSize = value; }
        }

        /// <summary>
        /// Requests a render only when the viewport's tile set differs from the one last drawn,
        /// either in count or by any handle not drawn before.
        /// </summary>
        public void checkNeedUpdate()
        {
            var vpHandles = calcHandles();
            if (vpHandles.Count != _renderedHandles.Count)
            {
                this.InvalidateVisual();
            }
            else
            {
                foreach (var item in vpHandles)
                {
                    if (!_renderedHandles.Contains(item))
                    {
                        this.InvalidateVisual();
                        break;
                    }
                }
            }
        }

        List<UInt64> _renderedHandles= new List<ulong>();

        private List<UInt64> calcHandles()
        {
            List<UInt64> res = new List<ulong>();

            var vpWidth = ViewPortCoords[1] - ViewPortCoords[0];
            var vpHeight = ViewPortCoords[3] - ViewPortCoords[0];
            var vpBBox = ViewPortCoords[2] - ViewPortCoords[0];

            // Tile columns and rows that fit the pixel size, plus one. Example: 1024×768 pixels
            // gives round(1280/256)=5 columns and round(1024/256)=4 rows.
            int width = (int)Math.Round((PixelSize.Width + 256) / 256);
            int height = (int)Math.Round((PixelSize.Height + 256) / 256);

            // w is the viewport diagonal, enlarged by 1.2, per tile column; the level is
            // log2(360/w), floored and kept at least 1. Example: a diagonal of 360 with 5 columns
            // gives w=86.4, level0≈2.06 and zLevel 2.
            double w = (vpBBox.Length * 1.2) / (width );
            double level0 = (Math.Log(w / 360)) / (Math.Log(0.5));
            int zLevel = (int)Math.Floor(level0);
            if (zLevel < 1) zLevel = 1;

            var leftTop = ViewPortCoords[0];

            // Samples six points per tile column and row, reaching half a column or row (3 of the
            // 6 steps) past each edge. It keeps each distinct non-zero handle of the tile
            // containing a sample, with Y flipped back to quadBox orientation.
            for (int ii = -3; ii <= width * 6 + 3; ++ii)
            {
                for (int jj = -3; jj <= height * 6 + 3; ++jj)
                {
                    double dx = 1.0 / (width * 6) * ii;
                    double dy = 1.0 / (height * 6) * jj;
                      
                    Point pt = leftTop + vpWidth * dx + vpHeight * dy;
                    var handle = QuadTile64.getSet(quadBox, new Point2D(pt.X - 180, -(pt.Y - 180)), zLevel);
                    if (handle.getUInt() != 0)
                    {
                        if (!res.Contains(handle.getUInt()))
                            res.Add(handle.getUInt());
                    }
                }
            }

            return res;
        }


        protected override void OnRender(DrawingContext dc)
        {
            // The drawn handles are stored for checkNeedUpdate. UsedImageKeys is emptied before
            // any tile is drawn, and CheckGarbage runs only after all are drawn.
            _renderedHandles = calcHandles();

            imageCache.UsedImageKeys.Clear();
            foreach (var item in _renderedHandles)
            {
                QuadTile64 handle = new QuadTile64();
                handle.setUInt(item);
                drawHandle(handle, dc);
            }
            imageCache.CheckGarbage(false);
        }
    }
}
