/*
 * Draws a round compass dial in WPF with a fixed ring of tick marks, a rose with N/S/E/W arms and
 * eight labels that turns with Heading, an optional wind arrow, and a Beaufort figure in the
 * lower-right corner. Every dependency property registered here except HeadingAnimated uses
 * AffectsRender, so changing one makes WPF call OnRender, which redraws the whole picture from the
 * current values. Setting HeadingAnimated goes through its coerce callback, which starts a 300 ms
 * animation of Heading toward the new value. When the animation ends, the completion handler
 * copies the target into Heading so the dial keeps that angle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PELLERIX.Controls
{
    /// <summary>
    /// The dial's radius is half of RenderSize.Width alone. The height only sets the vertical
    /// centre and where the Beaufort text sits.
    /// </summary>
    public class CompassControl : Control
    {
        /// <summary>
        /// Heading is the angle the rose is drawn at, and it is also the property the animation
        /// runs on. During an animation its effective value is the animated one, while the value
        /// set by code stays underneath as the base value.
        /// </summary>
        public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register("Heading", typeof(double), typeof(CompassControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Setting HeadingAnimated does not redraw by itself. Its coerce callback hands the new
        /// value to animatedHeading and returns it unchanged, so the property stores the target
        /// while Heading moves toward it. The change callback is empty.
        /// </summary>
        public static readonly DependencyProperty HeadingAnimatedProperty = DependencyProperty.Register("HeadingAnimated", typeof(double), typeof(CompassControl), new PropertyMetadata(0.0, (o, e) =>
        {
        }, (o, v) =>
        {
            (o as CompassControl).animatedHeading((double)v);
            return v;
        }));

        public double Heading
        {
            get { return (double)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        public double HeadingAnimated
        {
            get { return (double)GetValue(HeadingAnimatedProperty); }
            set { SetValue(HeadingAnimatedProperty, value); }
        }

        /// <summary>
        /// Created on the first animated change and reused after that, so the Completed handler is
        /// attached only once.
        /// </summary>
        private DoubleAnimation headingAnimation;
        private void animatedHeading(double target)
        {
            if (headingAnimation == null)
            {

                headingAnimation = new DoubleAnimation();
                headingAnimation.AutoReverse = false;
                headingAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(300.0));
                headingAnimation.FillBehavior = FillBehavior.Stop;
                headingAnimation.Completed += HeadingAnimation_Completed;
            }
            // From reads the current effective Heading, so a new target given mid-animation starts
            // from the angle on screen, not from the last stored one. The numbers are interpolated
            // as they are: going from 350 to 10, the value passes through 180 on its way down.
            headingAnimation.From = Heading;
            headingAnimation.To = target;
            // Calling BeginAnimation on a property that is already animating replaces the running
            // animation, since the default handoff is SnapshotAndReplace.
            BeginAnimation(HeadingProperty, headingAnimation);
        }

        /// <summary>
        /// FillBehavior.Stop drops the animated value once the 300 ms are over, and Heading would
        /// then fall back to its earlier base value. Writing HeadingAnimated into Heading here
        /// makes the final angle the base value. Example: with Heading at 0, setting
        /// HeadingAnimated to 90 runs 0 to 90, then stores 90 in Heading.
        /// </summary>
        private void HeadingAnimation_Completed(object sender, EventArgs e)
        {
            Heading = HeadingAnimated;
        }

        /// <summary>
        /// Angle in degrees of the wind arrow. It is added on top of the rose's own rotation, so it
        /// is measured from the rose's north, not from the top of the control.
        /// </summary>
        public static readonly DependencyProperty WindDirectionProperty = DependencyProperty.Register("WindDirection", typeof(double), typeof(CompassControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double WindDirection
        {
            get { return (double)GetValue(WindDirectionProperty); }
            set { SetValue(WindDirectionProperty, value); }
        }

        /// <summary>
        /// When false, neither the corner Beaufort box nor the wind arrow is drawn.
        /// </summary>
        public static readonly DependencyProperty WindVisibleProperty = DependencyProperty.Register("WindVisible", typeof(bool), typeof(CompassControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool WindVisible
        {
            get { return (bool)GetValue(WindVisibleProperty); }
            set { SetValue(WindVisibleProperty, value); }
        }

        /// <summary>
        /// Only read through getBFT; the speed itself is never drawn as a number.
        /// </summary>
        public static readonly DependencyProperty WindSpeedProperty = DependencyProperty.Register("WindSpeed", typeof(double), typeof(CompassControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double WindSpeed
        {
            get { return (double)GetValue(WindSpeedProperty); }
            set { SetValue(WindSpeedProperty, value); }
        }

        public CompassControl()
        {
            // Foreground colours the direction letters, the "Bft" caption and Beaufort numbers
            // below 6. Because it is set here as a local value, a style setter or an inherited
            // Foreground does not apply unless the instance sets it again.
            Foreground = Brushes.White;
        }

        Point CirclePoint(double a, double r, Point center)
        {
            // Converts a compass angle in degrees to a point on a circle of radius r. Subtracting
            // 90 makes 0 the top, and because screen y grows downward the angle runs clockwise.
            // Example: a = 0 gives radians −π/2, so (center.X, center.Y − r); a = 90 gives
            // (center.X + r, center.Y).
            double radians = (System.Math.PI * (a - 90.0)) / 180.0;
            var x = (r * System.Math.Cos(radians) + center.X);
            var y = (r * System.Math.Sin(radians) + center.Y);
            return new Point(x, y);

        }
        /// <summary>
        /// Beaufort number (0 to 12) for the current wind speed
        /// </summary>
        int getBFT()
        {
            // The checks run from the lowest band up, so each test only needs the band's upper
            // bound; these bounds are the km/h limits of the Beaufort scale. Example: 30 fails ≤
            // 28 and passes ≤ 38, giving 5. A value of 5.5 falls between bands and gets 2.
            // Anything below 1, negatives included, gives 0, and anything over 117 gives 12.
            if (WindSpeed < 1)
                return 0;

            if (WindSpeed <= 5)
                return 1;

            if (WindSpeed <= 11)
                return 2;

            if (WindSpeed <= 19)
                return 3;

            if (WindSpeed <= 28)
                return 4;

            if (WindSpeed <= 38)
                return 5;

            if (WindSpeed <= 49)
                return 6;

            if (WindSpeed <= 61)
                return 7;

            if (WindSpeed <= 74)
                return 8;

            if (WindSpeed <= 88)
                return 9;

            if (WindSpeed <= 102)
                return 10;

            if (WindSpeed <= 117)
                return 11;

            return 12;

        }

        /// <summary>
        /// Each call paints over what was drawn before it, so the order of steps sets what ends up
        /// on top. Every PushTransform needs a matching Pop.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // inner is the ring where the tick marks end and the cardinal letters start.
            var center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
            var radius = RenderSize.Width / 2;
            var inner = (RenderSize.Width / 2) * 0.875;


            if (WindVisible)
            {
                // The square spans from the centre to the lower-right corner of a square control.
                // The dial circles drawn next cover its inner part, leaving only the corner
                // visible as the Beaufort box.
                dc.DrawRectangle(Brushes.Black, new Pen(Brushes.White, 1.5), new Rect(center, new Size(radius, radius)));
                var bft = getBFT();
                var bftBrush = Foreground;
                // Force 8 and above shows red, 6 and 7 orange, and lower forces use the Foreground
                // brush.
                if (bft >= 8)
                    bftBrush = Brushes.Red;
                else if (bft >= 6)
                    bftBrush = Brushes.Orange;

                var format = GetFormatted(bft.ToString(), radius * 0.2, bftBrush);

                // The number is right-aligned with a margin of 3 % of the radius and rests on the
                // bottom edge. The caption below sits directly above it because the number's
                // height is also subtracted.
                dc.DrawText(format, new Point(RenderSize.Width - format.Width - radius * 0.03, RenderSize.Height - format.Height));

                var format2 = GetFormatted("Bft", radius * 0.1, Foreground);
                dc.DrawText(format2, new Point(RenderSize.Width - format2.Width - radius * 0.03, RenderSize.Height - format2.Height - format.Height));

            }

            // An outer black disc, then a darker inner disc; the ticks fill the band between
            // radius and inner.
            dc.DrawEllipse(Brushes.Black, new Pen(Brushes.White, 1.5), center, radius, radius);
            dc.DrawEllipse(new SolidColorBrush(Color.FromRgb(20, 20, 20)), new Pen(Brushes.White, 1.5), center, inner, inner);


            // The ticks are drawn before the rose transform is pushed, so they stay fixed to the
            // control and do not turn with Heading.
            int step = 5;
            {


                var p0 = CirclePoint(0, radius, center);
                var p1 = CirclePoint(step, radius, center);
                // The distance between the 0° and 5° points is about 0.087 × radius. It drops
                // below 5 once the radius is under about 57, that is a width under about 115, and
                // such smaller dials switch to 15° ticks.
                if ((p0 - p1).Length < 5)
                    step = 15;
            }


            for (int i = 0; i < 360; i = i + step)
            {

                // The 0° tick is red and multiples of 45° are 2 wide. Since 45 divides by both 5
                // and 15, these thick ticks appear at either step.
                dc.DrawLine(new Pen(i == 0 ? Brushes.Red : Brushes.White, i % 45 == 0 ? 2 : 1), CirclePoint(i, radius, center), CirclePoint(i, inner, center));
            }


            // h is the half-width of the arms and the hub radius, and hn is the arm length. hdsn
            // is the reach of the diagonal star, while hds and nsOuter are the wind arrow's
            // half-width and half-length.
            var h = radius * 0.1;
            var hn = radius * 0.7;
            var nsOuter = radius * 0.825;
            var hds = h * 1.5;
            var hdsn = hn * 0.66;
            // Both branches give 180 − Heading modulo 360. Example: Heading 180 gives 0, so the
            // red north arm and "N" point up. Heading 90 gives 90, turning them to the right, and
            // Heading 0 gives 180, so north points down.
            var rotate = new RotateTransform(360 - (Heading > 180.0 ? Heading - 180 : Heading + 180), center.X, center.Y);
            // Everything up to the matching Pop near the end is drawn in this rotated frame: the
            // arms, the wind arrow and the letters.
            dc.PushTransform(rotate);

            // A four-pointed white star on the diagonals, with points at 45°, 135°, 225° and 315°
            // at radius hdsn, joined through points h/2 from the centre on the axes. The cardinal
            // arms drawn next lie on top of it.
            var geo = new PathGeometry();
            var fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = CirclePoint(45, hdsn, center);
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X + h / 2, center.Y), true));
            fig.Segments.Add(new LineSegment(CirclePoint(135, hdsn, center), true));
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y + h / 2), true));
            fig.Segments.Add(new LineSegment(CirclePoint(225, hdsn, center), true));
            fig.Segments.Add(new LineSegment(new Point(center.X - h / 2, center.Y), true));
            fig.Segments.Add(new LineSegment(CirclePoint(315, hdsn, center), true));
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y - h / 2), true));
            fig.Segments.Add(new LineSegment(CirclePoint(45, hdsn, center), true));
            dc.DrawGeometry(Brushes.White, new Pen(Brushes.White, 1), geo);

            // Each cardinal arm is two triangles from the centre, one on each side of its axis,
            // coloured white and gray (or red) so the arm looks shaded. This pair is the east arm,
            // white above and gray below.
            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X + hn, center.Y), true));
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y - h), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.White, new Pen(Brushes.Black, 1), geo);

            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X + hn, center.Y), true));
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y + h), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.Gray, new Pen(Brushes.Black, 1), geo);

            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X - hn, center.Y), true));
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y + h), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.White, new Pen(Brushes.Black, 1), geo);

            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X - hn, center.Y), true));
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y - h), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.Gray, new Pen(Brushes.Black, 1), geo);


            // The north arm is the only arm with a red half, which marks north on the rose.
            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y - hn), true));
            fig.Segments.Add(new LineSegment(new Point(center.X + h, center.Y), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.Red, new Pen(Brushes.Black, 1), geo);

            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y - hn), true));
            fig.Segments.Add(new LineSegment(new Point(center.X - h, center.Y), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.White, new Pen(Brushes.Black, 1), geo);


            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y + hn), true));
            fig.Segments.Add(new LineSegment(new Point(center.X + h, center.Y), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.White, new Pen(Brushes.Black, 1), geo);

            geo = new PathGeometry();
            fig = new PathFigure();
            geo.Figures.Add(fig);
            fig.StartPoint = center;
            fig.Segments.Clear();
            fig.Segments.Add(new LineSegment(new Point(center.X, center.Y + hn), true));
            fig.Segments.Add(new LineSegment(new Point(center.X - h, center.Y), true));
            fig.Segments.Add(new LineSegment(center, true));
            dc.DrawGeometry(Brushes.Gray, new Pen(Brushes.Black, 1), geo);

            // The arrow is pushed inside the rose rotation, so its on-screen angle is the rose
            // angle plus WindDirection.
            if (WindVisible)
            {
                rotate = new RotateTransform(WindDirection, center.X, center.Y);
                dc.PushTransform(rotate);
                geo = new PathGeometry();
                fig = new PathFigure();
                geo.Figures.Add(fig);
                // The arrowhead is at the bottom and the tail, notched down to 0.4 × nsOuter, is
                // at the top. With WindDirection 0 the arrow therefore points from the rose's N
                // toward its S.
                fig.StartPoint = new Point(center.X, center.Y + nsOuter);
                fig.Segments.Add(new LineSegment(new Point(center.X + hds, center.Y), true));
                fig.Segments.Add(new LineSegment(new Point(center.X + hds / 2, center.Y), true));
                fig.Segments.Add(new LineSegment(new Point(center.X + hds / 2, center.Y - nsOuter), true));
                fig.Segments.Add(new LineSegment(new Point(center.X, center.Y - nsOuter * 0.4), true));
                fig.Segments.Add(new LineSegment(new Point(center.X - hds / 2, center.Y - nsOuter), true));
                fig.Segments.Add(new LineSegment(new Point(center.X - hds / 2, center.Y), true));
                fig.Segments.Add(new LineSegment(new Point(center.X - hds, center.Y), true));
                fig.Segments.Add(new LineSegment(new Point(center.X, center.Y + nsOuter), true));
                dc.DrawGeometry(Brushes.Red, new Pen(Brushes.Black, 1), geo);

                // Pops only the wind rotation; the rose rotation stays in place for the labels.
                dc.Pop();
            }

            var textSize = radius * 0.2;
            // DrawText places the text's top-left corner at the given point. Shifting by half the
            // width centres each letter on its axis, so it hangs just inside the inner ring.
            var textFormat = GetFormatted("N", textSize, Foreground);

            var pTextpos = CirclePoint(0, inner, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);

            // Each remaining label is drawn at the top of a frame turned by its bearing and then
            // popped. The letters are rotated along with their position, and the rotations do not
            // add up.
            rotate = new RotateTransform(45, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("NE", textSize, Foreground);
            // The intercardinal labels sit at radius hdsn + 1.4 × textSize, closer to the centre
            // than the cardinal letters on the inner ring.
            pTextpos = CirclePoint(0, hdsn + textSize * 1.4, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();

            rotate = new RotateTransform(90, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("E", textSize, Foreground);
            pTextpos = CirclePoint(0, inner, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();

            rotate = new RotateTransform(135, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("SE", textSize, Foreground);
            pTextpos = CirclePoint(0, hdsn + textSize * 1.4, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();

            rotate = new RotateTransform(180, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("S", textSize, Foreground);
            pTextpos = CirclePoint(0, inner, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();

            rotate = new RotateTransform(225, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("SW", textSize, Foreground);
            pTextpos = CirclePoint(0, hdsn + textSize * 1.4, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();

            rotate = new RotateTransform(270, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("W", textSize, Foreground);
            pTextpos = CirclePoint(0, inner, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();

            rotate = new RotateTransform(315, center.X, center.Y);
            dc.PushTransform(rotate);
            textFormat = GetFormatted("NW", textSize, Foreground);
            pTextpos = CirclePoint(0, hdsn + textSize * 1.4, center);
            pTextpos.X = pTextpos.X - (textFormat.Width / 2);
            dc.DrawText(textFormat, pTextpos);
            dc.Pop();


            // Pops the rose rotation pushed before the arms, so the pushes and pops balance and
            // the hub is drawn unrotated.
            dc.Pop();
            //indicator

            var brush = new RadialGradientBrush(Colors.White, Colors.Black);

            // A hub disc of radius h covers the centre where all the arms meet, shaded by a radial
            // gradient from white in the middle to black at the edge.
            dc.DrawEllipse(brush, new Pen(Brushes.Black, 1), center, h, h);

        }

        FormattedText GetFormatted(string text, double size, Brush foreground)
        {

            // Text uses the control's font settings. The last argument is pixels per
            // device-independent unit (1.0 at 96 DPI), taken from the screen the control is on.
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), size, foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
