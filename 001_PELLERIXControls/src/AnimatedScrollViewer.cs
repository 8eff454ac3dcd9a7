/*
 * Subclasses ScrollViewer so that scroll position can be driven through dependency properties,
 * which bindings, styles or storyboards can set, instead of only through method calls. Writing
 * CurrentVerticalOffset or CurrentHorizontalOffset triggers a change callback that scrolls the
 * viewer to that value. Nothing in this class writes the viewer's actual offset back into those
 * properties. The class also keeps MaxVerticalOffset equal to content height minus viewer height,
 * recomputed when content is assigned and whenever that content resizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;



namespace PELLERIX.Controls
{
    public class AnimatedScrollViewer : ScrollViewer
    {
        /// <summary>
        /// The change callback fires only when the stored value differs, so setting the same offset
        /// twice scrolls once.
        /// </summary>
        public static DependencyProperty CurrentVerticalOffsetProperty = DependencyProperty.Register("CurrentVerticalOffset", typeof(Double), typeof(AnimatedScrollViewer), new PropertyMetadata(OnVerticalChanged));
        public static DependencyProperty CurrentHorizontalOffsetProperty = DependencyProperty.Register("CurrentHorizontalOffset", typeof(Double), typeof(AnimatedScrollViewer), new PropertyMetadata(OnHorizontalChanged));
        /// <summary>
        /// Defaults to 100.0 until a content measurement gives a positive overflow.
        /// </summary>
        public static DependencyProperty MaxVerticalOffsetProperty = DependencyProperty.Register("MaxVerticalOffset", typeof(Double), typeof(AnimatedScrollViewer), new PropertyMetadata(100.0));

        private static void OnVerticalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AnimatedScrollViewer).ScrollToVerticalOffset((Double)e.NewValue);
        }

        private static void OnHorizontalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AnimatedScrollViewer).ScrollToHorizontalOffset((Double)e.NewValue);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Moves the SizeChanged handler from the old content to the new, so only the current
        /// content can update MaxVerticalOffset. Non-FrameworkElement content gets no handler, and
        /// MaxVerticalOffset keeps its last value.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
            {
                FrameworkElement oldElement = oldContent as FrameworkElement;
                if (oldElement != null)
                {
                    oldElement.SizeChanged -= NewElement_SizeChanged;
                }
            }
            if (newContent != null)
            {
                FrameworkElement newElement = newContent as FrameworkElement;
                if (newElement != null)
                {
                    newElement.SizeChanged += NewElement_SizeChanged;
                    if (newElement.ActualHeight != Double.NaN && newElement.ActualHeight > 0)
                    {
                        // Example: content 500 high in a viewer 300 high gives 200. Content that
                        // fits (result 0 or less) leaves the previous maximum in place rather than
                        // resetting it.
                        double maxOffset = Math.Round((newElement.ActualHeight - this.ActualHeight));
                        if (this.MaxVerticalOffset != maxOffset && maxOffset > 0)
                        {
                            this.MaxVerticalOffset = maxOffset;
                        }
                    }
                }
            }
            base.OnContentChanged(oldContent, newContent);
        }

        /// <summary>
        /// Reacts only to the content's size changes. A resize of the viewer itself does not
        /// trigger this, so the maximum can lag until the content next resizes.
        /// </summary>
        private void NewElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double maxOffset = Math.Round((e.NewSize.Height - this.ActualHeight));
            if (this.MaxVerticalOffset != maxOffset && maxOffset > 0)
            {
                this.MaxVerticalOffset = maxOffset;
            }
        }

        public double MaxVerticalOffset
        {
            get { return (double)GetValue(MaxVerticalOffsetProperty); }
            set { SetValue(MaxVerticalOffsetProperty, value); }
        }

        public double CurrentHorizontalOffset
        {
            get { return (double)GetValue(CurrentHorizontalOffsetProperty); }
            set { SetValue(CurrentHorizontalOffsetProperty, value); }
        }

        public double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }
    }
}
