using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace PELLERIX.Controls
{
    /// <summary>
    /// Draws a ring track, a wedge-shaped thumb and the value text onto the template's PART_Canvas.
    /// Value runs clockwise from the top in degrees, with 0 at the top and 90 on the right.
    /// </summary>
    [System.Windows.TemplatePart(Name = ElementCanvas, Type = typeof(Canvas))]
    public class Dial : Slider
    {
        private const string ElementCanvas = "PART_Canvas";

        private Canvas canvas;

        /// <summary>
        /// True only while a drag that began on the thumb is in progress.
        /// </summary>
        private bool mouseDown = false;
        private Point startPos;
        /// <summary>
        /// Value at the start of the drag. The change is reported only if the value at release
        /// differs from it.
        /// </summary>
        private double startValue;

        public delegate void DialValueChangedHandler(object sender, double value);
        /// <summary>
        /// Raised at most once per drag, when it ends, unlike the inherited ValueChanged, which
        /// fires on every move.
        /// </summary>
        private DialValueChangedHandler _onDialValueChanged;

        /// <summary>
        /// Handler: called when the dial value changes.
        /// </summary>
        /// <param name="sender">object from which the event is called</param>
        /// <param name="value">value of the dial</param>
        public event DialValueChangedHandler OnDialValueChanged
        {
            add { _onDialValueChanged += value; }
            remove { _onDialValueChanged -= value; }
        }

        /// <summary>
        /// Path to represent the track of the slider.
        /// </summary>
        private Path trackPath;
        /// <summary>
        /// path to represent the slider.
        /// </summary>
        private Path thumbPath;
        /// <summary>
        /// TextBlock to represent the value of the slider. 
        /// </summary>
        private TextBlock valueText;

        /// <summary>
        /// Brush to represent the track of the slider.
        /// </summary>
        public static readonly DependencyProperty TrackBrushProperty;
        /// <summary>
        /// Brush to represent the track of the slider.
        /// </summary>
        public Brush TrackBrush
        {
            get { return (Brush)GetValue(TrackBrushProperty); }
            set { SetValue(TrackBrushProperty, value); }
        }        
        /// <summary>
        /// Tickness of the track.
        /// </summary>
        public static readonly DependencyProperty TrackThicknessProperty;
        /// <summary>
        /// Thickness of the border of the track.
        /// </summary>
        public double TrackThickness
        {
            get { return (double)GetValue(TrackThicknessProperty); }
            set { SetValue(TrackThicknessProperty, value); }
        }
        /// <summary>
        /// Brush to represent the border of the track.
        /// </summary>
        public static readonly DependencyProperty TrackBorderBrushProperty;
        /// <summary>
        /// Brush to represent the border of the track.
        /// </summary>
        public Brush TrackBorderBrush
        {
            get { return (Brush)GetValue(TrackBorderBrushProperty); }
            set { SetValue(TrackBorderBrushProperty, value); }
        }
        /// <summary>
        /// Brush to represent the slider.
        /// </summary>
        public static readonly DependencyProperty ThumbBrushProperty;
        /// <summary>
        /// Brush to represent the slider.
        /// </summary>
        public Brush ThumbBrush
        {
            get { return (Brush)GetValue(ThumbBrushProperty); }
            set { SetValue(ThumbBrushProperty, value); }
        }
        /// <summary>
        /// Thickness of the border of the slider.
        /// </summary>
        public static readonly DependencyProperty ThumbThicknessProperty;
        /// <summary>
        /// Thickness of the border of the slider.
        /// </summary>
        public double ThumbThickness
        {
            get { return (double)GetValue(ThumbThicknessProperty);}
            set { SetValue(ThumbThicknessProperty, value); }
        }
        /// <summary>
        /// Brush to represent the border of the slider.
        /// </summary>
        public static readonly DependencyProperty ThumbBorderBrushProperty;
        /// <summary>
        /// Brush to represent the border of the slider.
        /// </summary>
        public Brush ThumbBorderBrush
        {
            get { return (Brush)GetValue(ThumbBorderBrushProperty); }
            set { SetValue(ThumbBorderBrushProperty, value); }
        }

        static Dial()
        {
            // register dependency style:
            TrackBrushProperty = DependencyProperty.Register("TrackBrush", typeof(Brush), typeof(Dial), new PropertyMetadata(Brushes.LightGray));
            TrackThicknessProperty = DependencyProperty.Register("TrackThickness", typeof(double), typeof(Dial), new PropertyMetadata(1d));
            TrackBorderBrushProperty = DependencyProperty.Register("TrackBorderBrush", typeof(Brush), typeof(Dial), new PropertyMetadata(Brushes.Gray));
            ThumbBrushProperty = DependencyProperty.Register("ThumbBrush", typeof(Brush), typeof(Dial), new PropertyMetadata(Brushes.DarkGray));
            ThumbThicknessProperty = DependencyProperty.Register("ThumbThickness", typeof(double), typeof(Dial), new PropertyMetadata(1d));
            ThumbBorderBrushProperty = DependencyProperty.Register("ThumbBorderBrush", typeof(Brush), typeof(Dial), new PropertyMetadata(Brushes.Gray));
            // The default template is looked up from a style keyed to Dial. It must contain a
            // Canvas named PART_Canvas, since all drawing goes there.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Dial), new FrameworkPropertyMetadata(typeof(Dial)));
        }

        public Dial()
        {
            // The range covers one full turn in degrees, with the dial starting at the top.
            Minimum = 0;
            Maximum = 360;
            SmallChange = 0.1;
            LargeChange = 1;
            Value = 0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            canvas = (Canvas)GetTemplateChild(Dial.ElementCanvas);

            // A template applied again brings a new canvas, so the shapes cached on the old one
            // are made afresh on it.
            trackPath = null;
            thumbPath = null;
            valueText = null;

            // Redraw whenever the size or the value changes, so the shapes follow both. Removing
            // first keeps a repeated template from attaching the handlers twice.
            this.SizeChanged -= Dial_SizeChanged;
            this.SizeChanged += Dial_SizeChanged;
            this.ValueChanged -= Dial_ValueChanged;
            this.ValueChanged += Dial_ValueChanged;

            if (canvas != null)
            {
                UpdateCanvas();
            }
        }

        private void Dial_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateCanvas();
        }

        private void Dial_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCanvas();
        }
        
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if(!IsEnabled)
            {
                return;
            }

            Point point = e.GetPosition(canvas);
            // A drag starts only when the press lands on the thumb shape.
            if (thumbPath.IsMouseOver)
            {
                // Capture keeps move and release events coming while the pointer is outside the
                // control.
                base.CaptureMouse();
                startPos = point;
                startValue = Value;
                this.mouseDown = true;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            bool dragging = mouseDown;
            mouseDown = false;

            // Report only when a thumb drag is still running and changed the value, so a press
            // and release without movement, a click after a keyboard change, or a release after
            // OnMouseLeave already reported, raises nothing.
            if (dragging && startValue != Value)
            {
                if (_onDialValueChanged != null)
                {
                    _onDialValueChanged(this, this.Value);
                }
            }

            base.ReleaseMouseCapture();
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving during a drag ends it and reports the change as a release would. mouseDown
            // is cleared in every case.
            if (mouseDown)
            {
                if (startValue != Value)
                {
                    if (_onDialValueChanged != null)
                    {
                        _onDialValueChanged(this, this.Value);
                    }
                }
            }
            mouseDown = false;
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if(!IsEnabled)
            {
                return;
            }

            if (mouseDown)
            {
                Point point = e.GetPosition(canvas);
                // The center comes from the control's size while the point is relative to the
                // canvas, so this assumes the canvas fills the control from its top-left corner.
                Point vertex = new Point(this.ActualWidth / 2, this.ActualHeight / 2);

                // calculate the value from the point on the dial relative to the center of the dial
                double direction = Math.Atan2(point.X - vertex.X, point.Y - vertex.Y) * (180 / Math.PI);
                // Atan2 with the x difference first measures the angle from straight below the
                // center, turning toward the right, in -180..180. Here it is shifted into 0..360.
                if (direction < 0)
                {
                    direction = 360 + direction;
                }
                // Mirror so the angle grows clockwise on screen: below is 360, right 270, above
                // 180, left 90.
                direction = 360 - direction;
                // Rotate by half a turn so the top is the zero point: right 270 becomes 90, below
                // 360 becomes 180, and directly above gives 360.
                Value = (direction > 180 ? (direction - 180) : (direction + 180));
            }
        }

        private void UpdateCanvas()
        {
            // Shapes are made once, on the first redraw, and reused. The order of adding puts the
            // thumb over the track and the text over both.
            if (trackPath == null)
            {
                trackPath = new Path();
                trackPath.SetBinding(Path.FillProperty, new Binding("TrackBrush") { Source = this });
                trackPath.SetBinding(Path.StrokeProperty, new Binding("TrackBorderBrush") { Source = this });
                trackPath.SetBinding(Path.StrokeThicknessProperty, new Binding("TrackThickness") { Source = this });
                canvas.Children.Add(trackPath);
            }

            // Radii are 45% and 35% of each dimension, e.g. 90 and 70 for a width of 200. With
            // GeometryGroup's default even-odd fill the inner ellipse is left as a hole, which
            // gives a ring.
            Point vertex = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
            GeometryGroup ring = new GeometryGroup();
            ring.Children.Add(new EllipseGeometry(vertex, this.ActualWidth / 2 - this.ActualWidth * 0.05, this.ActualHeight / 2 - this.ActualHeight * 0.05));
            ring.Children.Add(new EllipseGeometry(vertex, this.ActualWidth / 2 - this.ActualWidth * 0.15, this.ActualHeight / 2 - this.ActualHeight * 0.15));
            trackPath.Data = ring;

            if (thumbPath == null)
            {
                thumbPath = new Path();
                thumbPath.SetBinding(Path.FillProperty, new Binding("ThumbBrush") { Source = this });
                thumbPath.SetBinding(Path.StrokeProperty, new Binding("ThumbBorderBrush") { Source = this });
                thumbPath.SetBinding(Path.StrokeThicknessProperty, new Binding("ThumbThickness") { Source = this });
                canvas.Children.Add(thumbPath);
            }

            StreamGeometry streamGeometry = new StreamGeometry();
            StreamGeometryContext streamGeometryContext = streamGeometry.Open();

            streamGeometryContext.BeginFigure(vertex, true /* is filled */, true /* is closed */);

            // Inverse of the mouse mapping, using sine for x and cosine for y. Value 0 gives 540°,
            // equivalent to 180°, which points up; Value 90 gives 450°, equivalent to 90°, which
            // points right.
            double thumbangle = (360 - this.Value + 180) * Math.PI / 180;
            // The radii reach the control's edge, past the track ring. Epsilon opens the wedge 10°
            // to each side, 20° in all.
            double a = this.ActualWidth / 2, b = this.ActualHeight / 2, epsilon = 10 * Math.PI / 180;

            streamGeometryContext.LineTo(new Point(vertex.X + (Math.Sin(thumbangle - epsilon) * a),
                                                   vertex.Y + (Math.Cos(thumbangle - epsilon) * b)), true, true);
            streamGeometryContext.LineTo(new Point(vertex.X + (Math.Sin(thumbangle + epsilon) * a),
                                                   vertex.Y + (Math.Cos(thumbangle + epsilon) * b)), true, true);
            // Returning to the center closes the filled wedge. The second, unfilled figure adds a
            // line along the exact angle.
            streamGeometryContext.LineTo(vertex, true, true);
            streamGeometryContext.BeginFigure(vertex, false /* is filled */, false /* is closed */);
            streamGeometryContext.LineTo(new Point(vertex.X + (Math.Sin(thumbangle) * a), vertex.Y + (Math.Cos(thumbangle) * b)), true, true);
            streamGeometryContext.Close();

            thumbPath.Data = streamGeometry;


            if (valueText == null)
            {
                valueText = new TextBlock();
                valueText.SetBinding(TextBlock.FontSizeProperty, new Binding("FontSize") { Source = this });
                valueText.SetBinding(TextBlock.FontWeightProperty, new Binding("FontWeight") { Source = this });
                valueText.SetBinding(TextBlock.FontStyleProperty, new Binding("FontStyle") { Source = this });
                valueText.SetBinding(TextBlock.ForegroundProperty, new Binding("Foreground") { Source = this });
                // F0 shows the value rounded to a whole degree, e.g. 89.6 as "90".
                valueText.SetBinding(TextBlock.TextProperty, new Binding("Value") { Source = this, StringFormat = "F0" });
                // Full control width with centered alignment keeps the text horizontally centered.
                valueText.SetBinding(TextBlock.WidthProperty, new Binding("ActualWidth") { Source = this });
                valueText.TextAlignment = TextAlignment.Center;
                canvas.Children.Add(valueText);
            }

            if (double.IsNaN(valueText.DesiredSize.Height))
            {
                valueText.Measure(new System.Windows.Size(this.ActualWidth, vertex.Y));
            }

            // When the thumb points into the lower half (90 to 270) the text goes into the upper
            // half, and otherwise into the lower half, so the thumb does not cover it.
            if (Value > 90 && Value < 270)
            {
                // Centered in the upper half, then moved 4 toward the middle. With a height of 200
                // and text 20 high this gives 44; the other branch gives 100 + 40 - 4 = 136.
                Canvas.SetTop(valueText, ((vertex.Y - valueText.DesiredSize.Height) / 2) + 4);
            }
            else
            {
                Canvas.SetTop(valueText, (vertex.Y + ((vertex.Y - valueText.DesiredSize.Height) / 2)) - 4);
            }
        }
    }
}
