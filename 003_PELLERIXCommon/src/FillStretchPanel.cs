/*
 * Lays out children in one row or column. Children marked HasFixedSize keep their measured length,
 * and the others share what remains in proportion to their Weight. MeasureOverride rebuilds the
 * splitter list from the current visible children. Both layout passes then subtract the gaps:
 * Space for a plain gap, and SplitterSize plus twice SplitterSpace where a splitter sits. Drawing
 * and hit testing find splitters by adding up the children's RenderSize, so they follow the last
 * arrange. Dragging a splitter rewrites the Weight of the two flexible children it joins and
 * requests a new layout, while FillStretchPanel2 is a StackPanel that gives every child an equal
 * slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PELLERIX.Common
{
    /// <summary>
    /// A child counts as visible unless it is Collapsed or is a nested FillStretchPanel with no
    /// visible children; a Hidden child still takes its share and its gap.
    /// </summary>
    public class FillStretchPanel : Panel
    {
        #region Class member

        /// <summary>
        /// Attached to children. A fixed child is measured with the whole available size, keeps its
        /// desired length along the orientation, takes no weighted share and is never resized by a
        /// drag itself.
        /// </summary>
        public static readonly DependencyProperty HasFixedSizeProperty = DependencyProperty.RegisterAttached("HasFixedSize", typeof(bool), typeof(FillStretchPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// A flexible child gets remaining space × Weight / sum of flexible weights, so with the
        /// default 1.0 all flexible children are equal. Splitter drags overwrite this value.
        /// </summary>
        public static readonly DependencyProperty WeightProperty = DependencyProperty.RegisterAttached("Weight", typeof(double), typeof(FillStretchPanel), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Lower bound along the orientation, enforced only while dragging a splitter;
        /// MeasureOverride and ArrangeOverride do not clamp to it.
        /// </summary>
        public static readonly DependencyProperty MinSizeProperty = DependencyProperty.RegisterAttached("MinSize", typeof(double), typeof(FillStretchPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Also decides whether splitters span the full height (horizontal) or the full width
        /// (vertical), and which resize cursor is shown.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(FillStretchPanel), new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Width of the gap after a visible child when no splitter follows it.
        /// </summary>
        public static readonly DependencyProperty SpaceProperty = DependencyProperty.Register("Space", typeof(double), typeof(FillStretchPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Each splitter gap is SplitterSize + 2 × SplitterSpace wide, which is 5 with the
        /// defaults.
        /// </summary>
        public static readonly DependencyProperty SplitterSizeProperty = DependencyProperty.Register("SplitterSize", typeof(double), typeof(FillStretchPanel), new FrameworkPropertyMetadata(3.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Padding on each side of the drawn splitter inside its gap.
        /// </summary>
        public static readonly DependencyProperty SplitterSpaceProperty = DependencyProperty.Register("SplitterSpace", typeof(double), typeof(FillStretchPanel), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// A change rebuilds the splitter list at once, so drawing and hit testing follow without
        /// waiting for a measure; when false the list stays empty and every gap uses Space.
        /// </summary>
        public static readonly DependencyProperty ShowSplitterProperty = DependencyProperty.Register("ShowSplitter", typeof(bool), typeof(FillStretchPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, (o, e) => { (o as FillStretchPanel).CreateSplitters(); }));
        /// <summary>
        /// Fill for splitter rectangles; they are drawn without an outline pen.
        /// </summary>
        public static readonly DependencyProperty SplitterBrushProperty = DependencyProperty.Register("SplitterBrush", typeof(Brush), typeof(FillStretchPanel), new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender));

        public static void SetHasFixedSize(UIElement element, bool value)
        {
            element.SetValue(FillStretchPanel.HasFixedSizeProperty, value);
        }

        public static bool GetHasFixedSize(UIElement element)
        {
            return (bool)element.GetValue(FillStretchPanel.HasFixedSizeProperty);
        }

        public static void SetWeight(UIElement element, double value)
        {
            element.SetValue(FillStretchPanel.WeightProperty, value);
        }

        public static double GetWeight(UIElement element)
        {
            return (double)element.GetValue(FillStretchPanel.WeightProperty);
        }

        public static void SetMinSize(UIElement element, double value)
        {
            element.SetValue(FillStretchPanel.MinSizeProperty, value);
        }

        public static double GetMinSize(UIElement element)
        {
            return (double)element.GetValue(FillStretchPanel.MinSizeProperty);
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double Space
        {
            get { return (double)GetValue(SpaceProperty); }
            set { SetValue(SpaceProperty, value); }
        }

        public double SplitterSize
        {
            get { return (double)GetValue(SplitterSizeProperty); }
            set { SetValue(SplitterSizeProperty, value); }
        }

        public double SplitterSpace
        {
            get { return (double)GetValue(SplitterSpaceProperty); }
            set { SetValue(SplitterSpaceProperty, value); }
        }

        public bool ShowSplitter
        {
            get { return (bool)GetValue(ShowSplitterProperty); }
            set { SetValue(ShowSplitterProperty, value); }
        }

        public Brush SplitterBrush
        {
            get { return (Brush)GetValue(SplitterBrushProperty); }
            set { SetValue(SplitterBrushProperty, value); }
        }

        /// <summary>
        /// Marks the gap after the visible child at Index, which is a position in GetVisibleChilds
        /// and not in Children.
        /// </summary>
        private class Splitter
        {
            public int Index { get; set; }
        }

        /// <summary>
        /// Rebuilt in ascending Index order by CreateSplitters on each measure; read by rendering,
        /// mouse handling and arrange.
        /// </summary>
        private List<Splitter> _splitter = new List<Splitter>();
        #endregion

        public FillStretchPanel()
        {
        }

        /// <summary>
        /// The panel's own drawing lies beneath its visual children, so splitters only show in the
        /// gaps between them.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ShowSplitter)
            {
                foreach (Splitter splitter in _splitter)
                {
                    // Null when no visible child has this splitter's Index, for example after
                    // children changed since the last rebuild.
                    Rect? r = GetSplitterBounds(splitter);
                    if (r.HasValue)
                        dc.DrawRectangle(SplitterBrush, null, r.Value);
                }
            }
        }

        /// <summary>
        /// Lets arrange choose between a splitter gap and a plain Space gap after each visible
        /// child.
        /// </summary>
        private bool SplitterWithIndex(int index)
        {
            foreach (Splitter splitter in _splitter)
                if (splitter.Index == index)
                    return true;
            return false;
        }

        #region Events

        /// <summary>
        /// Subscribes each added child's visibility change and unsubscribes removed ones, then
        /// repaints so splitter positions are redrawn.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null)
                if (visualAdded is UIElement)
                {
                    (visualAdded as UIElement).IsVisibleChanged += FillStretchPanel_IsVisibleChanged;
                }

            if (visualRemoved != null)
                if (visualRemoved is UIElement)
                {
                    (visualRemoved as UIElement).IsVisibleChanged -= FillStretchPanel_IsVisibleChanged;
                }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Raised by this panel's children, but it invalidates the measure of this panel's parent,
        /// and only when that parent is itself a FillStretchPanel. That parent's layout depends on
        /// this panel through IsChildVisible, which counts this panel's visible children.
        /// </summary>
        private void FillStretchPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Parent is FillStretchPanel)
                (this.Parent as FillStretchPanel).InvalidateMeasure();
        }

        /// <summary>
        /// Splitter indices, bounds and drag targets all refer to positions in this list, which
        /// keeps Children order.
        /// </summary>
        private List<UIElement> GetVisibleChilds()
        {
            List<UIElement> visibleChilds = new List<UIElement>();
            foreach (UIElement element in this.Children)
                if (IsChildVisible(element))
                    visibleChilds.Add(element);
            return visibleChilds;
        }

        /// <summary>
        /// A splitter goes after visible child i when both neighbours are flexible, or when one
        /// fixed child sits between two flexible ones, which puts a splitter on each side of it.
        /// Example A(flex) F(fixed) B(flex): index 0 matches the second condition and index 1 the
        /// third, so both splitters resize A and B. Two adjacent fixed children, or a fixed child
        /// at either end, get no splitter beside them.
        /// </summary>
        private void CreateSplitters()
        {
            _splitter.Clear();
            List<UIElement> visibleChilds = GetVisibleChilds();
            // Stops one short of the end: no splitter follows the last child. Hidden splitters
            // are not created, so they can be neither hovered nor dragged.
            for (int index = 0; ShowSplitter && index < visibleChilds.Count - 1; index++)
            {
                if ((!GetHasFixedSize(visibleChilds[index]) && !GetHasFixedSize(visibleChilds[index + 1]))
                    || (!GetHasFixedSize(visibleChilds[index]) && GetHasFixedSize(visibleChilds[index + 1]) && index + 2 < visibleChilds.Count && !GetHasFixedSize(visibleChilds[index + 2]))
                    || (GetHasFixedSize(visibleChilds[index]) && !GetHasFixedSize(visibleChilds[index + 1]) && index > 0 && !GetHasFixedSize(visibleChilds[index - 1])))
                {
                    Splitter splitter = new Splitter();
                    splitter.Index = index;
                    _splitter.Add(splitter);
                }
            }
            // Repaints so the rebuilt set is drawn.
            InvalidateVisual();
        }

        /// <summary>
        /// Walks the visible children, adding each child's RenderSize and then its gap, until it
        /// reaches the child whose Index matches. The rectangle starts SplitterSpace into that gap
        /// and spans the panel's full cross size. Example: horizontal, child widths 100 and 200,
        /// defaults: splitter 0 is at x = 101 with width 3, and child 1 is expected at 105.
        /// </summary>
        private Rect? GetSplitterBounds(Splitter splitter)
        {
            double distance = 0.0;
            List<UIElement> visibleChilds = GetVisibleChilds();
            for (int childIndex = 0; childIndex < visibleChilds.Count; childIndex++)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    distance += visibleChilds[childIndex].RenderSize.Width;
                    bool found = false;
                    foreach (Splitter s in _splitter)
                        if (s.Index == childIndex)
                        {
                            found = true;
                            if (splitter == s)
                            {
                                return new Rect(distance + SplitterSpace, 0.0, SplitterSize, this.RenderSize.Height);
                            }
                        }

                    // Same gap rule as ArrangeOverride, so drawn splitters line up with the
                    // arranged children.
                    if (found)
                        distance += (SplitterSize + (2.0 * SplitterSpace));
                    else
                        distance += Space;
                }
                else if (Orientation == Orientation.Vertical)
                {
                    distance += visibleChilds[childIndex].RenderSize.Height;
                    bool found = false;
                    foreach (Splitter s in _splitter)
                        if (s.Index == childIndex)
                        {
                            found = true;
                            if (splitter == s)
                            {
                                return new Rect(0.0, distance + SplitterSpace, this.RenderSize.Width, SplitterSize);
                            }
                        }

                    if (found)
                        distance += (SplitterSize + (2.0 * SplitterSpace));
                    else
                        distance += Space;
                }
            }

            return null;
        }

        /// <summary>
        /// Set when a left press hits a splitter and cleared on the left release; movingSplitter
        /// names the splitter being dragged.
        /// </summary>
        private bool mouseDown = false;
        private Splitter movingSplitter = null;
        /// <summary>
        /// Pointer position at the last processed drag step.
        /// </summary>
        private Point startPos;

        /// <summary>
        /// A left press inside a splitter starts a drag and captures the mouse, so moves and the
        /// release still reach this panel after the pointer leaves it. The event is then marked
        /// handled and base is skipped; all other presses go to base.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                startPos = e.GetPosition(this);
                foreach (Splitter splitter in _splitter)
                {
                    Rect? r = GetSplitterBounds(splitter);
                    if (r.HasValue)
                    {
                        if (r.Value.Contains(startPos))
                        {
                            mouseDown = true;
                            movingSplitter = splitter;
                            CaptureMouse();
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Only the left button ends a drag; base runs in every case.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (mouseDown && e.ChangedButton == MouseButton.Left)
            {
                mouseDown = false;
                movingSplitter = null;
                ReleaseMouseCapture();
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Outside a drag it shows a resize cursor over a splitter and Arrow elsewhere. During a
        /// drag it turns pointer movement along the orientation into new weights for the two
        /// flexible children on either side of the splitter.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point currentPos = e.GetPosition(this);
            if (!mouseDown)
            {
                bool found = false;
                foreach (Splitter splitter in _splitter)
                {
                    Rect? r = GetSplitterBounds(splitter);
                    if (r.HasValue)
                    {
                        if (r.Value.Contains(currentPos))
                        {
                            found = true;
                            Cursor = (Orientation == Orientation.Horizontal ? Cursors.SizeWE : Cursors.SizeNS);
                            break;
                        }
                    }
                }

                if (!found)
                    Cursor = Cursors.Arrow;
            }

            if (mouseDown)
                if (movingSplitter != null)
                {
                    List<UIElement> visibleChilds = GetVisibleChilds();

                    double diff = 0.0;
                    if (Orientation == Orientation.Horizontal)
                    {
                        // Only the component along the orientation matters; cross-axis movement is
                        // ignored.
                        diff = currentPos.X - startPos.X;
                    }
                    else
                    {
                        diff = currentPos.Y - startPos.Y;
                    }

                    // When a neighbour is fixed, the child one step further out is used instead,
                    // matching how CreateSplitters places splitters around a single fixed child.
                    UIElement element1 = visibleChilds[movingSplitter.Index];
                    UIElement element2 = visibleChilds[movingSplitter.Index + 1];
                    if (GetHasFixedSize(element1))
                    {
                        element1 = visibleChilds[movingSplitter.Index - 1];
                    }

                    if (GetHasFixedSize(element2))
                    {
                        element2 = visibleChilds[movingSplitter.Index + 2];
                    }

                    // The pair's combined size stays equal to sum: one side is clamped to its
                    // MinSize and the other gets the rest. Example: widths 100 and 200, drag −120
                    // gives 100 − 120 = −20, below MinSize 0, so the sizes become 0 and 300. The
                    // second side's minimum is checked only when the first side passed.
                    double sum = 0;
                    double newSize1 = GetMinSize(element1);
                    double newSize2 = GetMinSize(element2);
                    if (Orientation == Orientation.Horizontal)
                    {
                        sum = element1.RenderSize.Width + element2.RenderSize.Width;
                        newSize1 = element1.RenderSize.Width + diff;
                        if (newSize1 < GetMinSize(element1))
                        {
                            newSize1 = GetMinSize(element1);
                            newSize2 = sum - newSize1;
                        }
                        else
                        {
                            newSize2 = element2.RenderSize.Width - diff;
                            if (newSize2 < GetMinSize(element2))
                            {
                                newSize2 = GetMinSize(element2);
                                newSize1 = sum - newSize2;
                            }
                        }
                    }
                    else
                    {
                        sum = element1.RenderSize.Height + element2.RenderSize.Height;
                        newSize1 = element1.RenderSize.Height + diff;
                        if (newSize1 < GetMinSize(element1))
                        {
                            newSize1 = GetMinSize(element1);
                            newSize2 = sum - newSize1;
                        }
                        else
                        {
                            newSize2 = element2.RenderSize.Height - diff;
                            if (newSize2 < GetMinSize(element2))
                            {
                                newSize2 = GetMinSize(element2);
                                newSize1 = sum - newSize2;
                            }
                        }
                    }

                    // Splits the pair's combined weight in the ratio of the new sizes, so every
                    // other child keeps its share. Example: weights 1 and 2 at widths 100 and 200,
                    // drag +50 gives sizes 150 and 150, so the weights become 1.5 and 1.5.
                    double weightSum = GetWeight(element1) + GetWeight(element2);
                    SetWeight(element1, (newSize1 / sum) * weightSum);
                    SetWeight(element2, (newSize2 / sum) * weightSum);

                    // Moving the reference point makes each move apply only the movement since the
                    // previous one.
                    startPos = currentPos;
                    // The new weights take effect through a fresh measure and arrange, and the
                    // repaint moves the splitter.
                    InvalidateMeasure();
                    InvalidateVisual();
                }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Splitters are rebuilt first because their gaps are subtracted from the space the
        /// flexible children share.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            CreateSplitters();

            //Do measure on all fixed childs
            foreach (UIElement element in this.Children)
                if (IsChildVisible(element))
                    if (GetHasFixedSize(element))
                        element.Measure(availableSize);

            double fixedSize = 0;
            double totalWeight = 0;
            int visibleCount = 0;
            Size desiredSize = new Size(0, 0);

            // Counts visible children, sums fixed lengths and flexible weights; in vertical mode
            // GetSums measures the fixed children again.
            GetSums(availableSize, out visibleCount, out fixedSize, out totalWeight);

            if (Orientation == Orientation.Vertical)
            {
                double availableHeight = availableSize.Height - fixedSize;
                // Each of the visibleCount − 1 gaps is either plain or a splitter gap, so the
                // plain ones number visibleCount − 1 minus the splitter count.
                availableHeight -= ((visibleCount - 1 - (ShowSplitter ? _splitter.Count : 0)) * Space);
                if (ShowSplitter)
                    availableHeight -= _splitter.Count * (SplitterSize + (2 * SplitterSpace));
                foreach (UIElement element in this.Children)
                    if (IsChildVisible(element))
                    {
                        double expectedSize = element.DesiredSize.Height;
                        if (!GetHasFixedSize(element))
                        {
                            // Math.Max keeps a negative remainder, when fixed children and gaps
                            // exceed the space, from reaching Measure.
                            expectedSize = Math.Max(0, availableHeight * (GetWeight(element) / totalWeight));
                            element.Measure(new Size(availableSize.Width, expectedSize));
                        }

                        // The reported size adds each child's own desired length and takes the
                        // largest cross size; gaps are not included.
                        desiredSize.Height = desiredSize.Height + element.DesiredSize.Height;
                        if (element.DesiredSize.Width > desiredSize.Width)
                        {
                            desiredSize.Width = element.DesiredSize.Width;
                        }
                    }
            }
            else
            {
                // Example: 300 wide with three flexible children weighted 1, 1 and 2 and the
                // default sizes. Two splitters take 10 and no plain gaps remain, so 290 is split
                // into 72.5, 72.5 and 145.
                double availableWidth = availableSize.Width - fixedSize;
                availableWidth -= ((visibleCount - 1 - (ShowSplitter ? _splitter.Count : 0)) * Space);
                if (ShowSplitter)
                    availableWidth -= _splitter.Count * (SplitterSize + (2 * SplitterSpace));
                foreach (UIElement element in this.Children)
                    if (IsChildVisible(element))
                    {
                        double expectedSize = element.DesiredSize.Width;
                        if (!GetHasFixedSize(element))
                        {
                            expectedSize = Math.Max(0, availableWidth * (GetWeight(element) / totalWeight));
                            element.Measure(new Size(expectedSize, availableSize.Height));
                        }

                        desiredSize.Width = desiredSize.Width + element.DesiredSize.Width;
                        if (element.DesiredSize.Height > desiredSize.Height)
                        {
                            desiredSize.Height = element.DesiredSize.Height;
                        }
                    }
            }

            return desiredSize;
        }

        /// <summary>
        /// A null availableSize skips measuring, and ArrangeOverride passes null to use DesiredSize
        /// from the last measure. The horizontal branch never measures and relies on
        /// MeasureOverride having measured the fixed children.
        /// </summary>
        private void GetSums(Size? availableSize, out int visibleCount, out double fixedSize, out double totalWeight)
        {
            fixedSize = 0;
            totalWeight = 0;
            visibleCount = 0;
            if (Orientation == Orientation.Vertical)
            {
                foreach (UIElement element in this.Children)
                    if (IsChildVisible(element))
                    {
                        visibleCount++;
                        if (GetHasFixedSize(element))
                        {
                            if (availableSize.HasValue)
                                element.Measure(availableSize.Value);
                            fixedSize += element.DesiredSize.Height;
                        }
                        else
                        {
                            totalWeight += GetWeight(element);
                        }
                    }
            }
            else
            {
                foreach (UIElement element in this.Children)
                    if (IsChildVisible(element))
                    {
                        visibleCount++;
                        if (GetHasFixedSize(element))
                        {
                            fixedSize += element.DesiredSize.Width;
                        }
                        else
                        {
                            totalWeight += GetWeight(element);
                        }
                    }
            }
        }

        /// <summary>
        /// Excluded children add no count, weight, gap or splitter; the nested-panel test recurses
        /// through panels inside panels.
        /// </summary>
        private bool IsChildVisible(UIElement child)
        {

            if (child.Visibility == Visibility.Collapsed)
                return false;

            if (child is FillStretchPanel && (child as FillStretchPanel).GetVisibleChilds().Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Recomputes the same remaining space as MeasureOverride, but against finalSize, then
        /// places the visible children end to end, each followed by its gap.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            double fixedSize = 0;
            double totalWeight = 0;
            int visibleCount = 0;
            GetSums(null, out visibleCount, out fixedSize, out totalWeight);

            if (Orientation == Orientation.Horizontal)
            {
                double availableWidth = finalSize.Width - fixedSize;
                availableWidth -= (visibleCount - 1 - (ShowSplitter ? _splitter.Count : 0)) * Space;
                if (ShowSplitter)
                    availableWidth -= _splitter.Count * (SplitterSize + (2 * SplitterSpace));

                double x = 0;
                int visibleIndex = 0;
                for (int index = 0; index < this.Children.Count; index++)
                {
                    UIElement element = this.Children[index];
                    if (IsChildVisible(element))
                    {
                        double width = element.DesiredSize.Width;
                        if (!GetHasFixedSize(element))
                        {
                            // Not clamped in this branch: a child whose width comes out 0 or
                            // negative is not arranged and adds no gap, though visibleIndex still
                            // advances so the splitter lookup stays aligned.
                            width = availableWidth * (GetWeight(element) / totalWeight);
                        }

                        if (width > 0)
                        {
                            Rect position = new Rect(x, 0, width, finalSize.Height);
                            element.Arrange(position);
                            x += position.Width + (ShowSplitter && SplitterWithIndex(visibleIndex) ? (2 * SplitterSpace) + SplitterSize : Space);
                        }
                        visibleIndex++;
                    }
                }
            }
            else
            {
                double availableHeight = finalSize.Height - fixedSize;
                availableHeight -= (visibleCount - 1 - (ShowSplitter ? _splitter.Count : 0)) * Space;
                if (ShowSplitter)
                    availableHeight -= _splitter.Count * (SplitterSize + (2 * SplitterSpace));

                double y = 0;
                int visibleIndex = 0;
                for (int index = 0; index < this.Children.Count; index++)
                {
                    UIElement element = this.Children[index];
                    if (IsChildVisible(element))
                    {
                        double height = element.DesiredSize.Height;
                        if (!GetHasFixedSize(element))
                        {
                            // This branch clamps to 0 and arranges every visible child, so even a
                            // zero-height child adds its gap.
                            height = Math.Max(0, availableHeight * (GetWeight(element) / totalWeight));
                        }

                        Rect position = new Rect(0, y, finalSize.Width, height);
                        element.Arrange(position);
                        y += position.Height + (ShowSplitter && SplitterWithIndex(visibleIndex) ? (2 * SplitterSpace) + SplitterSize : Space);
                        visibleIndex++;
                    }
                }
            }
            // Always reports the full final size as used.
            return finalSize;
        }
        #endregion
    }


    /// <summary>
    /// Measures like a StackPanel but arranges every child, visible or not, into an equal slice
    /// along the orientation.
    /// </summary>
    public class FillStretchPanel2 : StackPanel
    {
        public FillStretchPanel2()
        {
        }

        /// <summary>
        /// Each child is measured with the full available size; the result sums along the
        /// orientation and takes the largest cross size, independent of the equal slices arrange
        /// hands out.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size newSize = new Size(0, 0);
            if (this.Orientation == Orientation.Vertical)
            {
                foreach (UIElement element in this.Children)
                {
                    element.Measure(availableSize);
                    newSize.Height += element.DesiredSize.Height;
                    if (element.DesiredSize.Width > newSize.Width)
                    {
                        newSize.Width = element.DesiredSize.Width;
                    }
                }
            }
            else
            {
                foreach (UIElement element in this.Children)
                {
                    element.Measure(availableSize);
                    if (element.DesiredSize.Height > newSize.Height)
                    {
                        newSize.Height = element.DesiredSize.Height;
                    }

                    newSize.Width += element.DesiredSize.Width;
                }
            }

            return newSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Returns early because the slice size divides by the child count.
            if (this.Children.Count == 0)
            {
                return finalSize;
            }

            if (this.Orientation == Orientation.Horizontal)
            {
                // Example: 300 wide with three children gives slices of 100 at x = 0, 100 and 200,
                // whatever their desired widths.
                double width = finalSize.Width / this.Children.Count;
                double x = 0;
                for (int index = 0; index < this.Children.Count; index++)
                {
                    UIElement element = this.Children[index];
                    Rect position = new Rect(x, 0, width, finalSize.Height);
                    element.Arrange(position);
                    x += width;
                }
            }
            else
            {
                double height = finalSize.Height / this.Children.Count;

                double y = 0;
                for (int index = 0; index < this.Children.Count; index++)
                {
                    UIElement element = this.Children[index];
                    Rect position = new Rect(0, y, finalSize.Width, height);
                    element.Arrange(position);
                    y += height;
                }
            }

            return finalSize;
        }
    }
}
