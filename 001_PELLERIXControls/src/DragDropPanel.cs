/*
 * A stack panel whose children can be reordered by dragging within the panel or moved from another
 * panel of the same type, with an attached IsSelected flag where selecting one child clears the
 * others. Drag data carries a DragDropPanelDraggedObject. OnDragOver stores the dragged element,
 * its source panel and the pointer position in shared fields, and each layout pass reads them to
 * open a gap where the element would land, which OnRender outlines. OnDrop passes the same state
 * to EndMoving, which turns the position into a child index and moves the element. OnDragLeave and
 * failed drops clear the fields so the gap closes, and both measure and arrange walk the children
 * in order along the Orientation axis using DesiredSize.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELLERIX.Controls
{
    public class DragDropPanel : StackPanel
    {
        /// <summary>
        /// Attached flag marking a child as selected. The change callback acts only when the
        /// element is a FrameworkElement whose logical Parent is a DragDropPanel. WPF raises it
        /// only when the value actually changes, so clearing a sibling that is already false does
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(DragDropPanel),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, (o, e) =>
                {
                    var fe = o as FrameworkElement;
                    if (fe != null)
                    {
                        var panel = fe.Parent as DragDropPanel;
                        if (panel != null)
                        {
                            panel.SelectionChanged(fe, e);
                        }
                    }
                }));

        /// <summary>
        /// Element currently dragged over this panel, or null when no preview is shown; every drag
        /// check in layout, rendering and EndMoving depends on this field being non-null.
        /// </summary>
        private UIElement movingElement;
        /// <summary>
        /// Panel the dragged element came from; layout arranges the element itself only when this
        /// is that panel, since an element from elsewhere is not a child here.
        /// </summary>
        private DragDropPanel movingParent;
        /// <summary>
        /// Pointer position relative to this panel from the last DragOver, used both for the gap in
        /// layout and for the drop index in EndMoving.
        /// </summary>
        private Point movingElementPosition;
        /// <summary>
        /// Outline of the gap, computed in ArrangeOverride and drawn by OnRender, so it is only
        /// current after a layout pass.
        /// </summary>
        private Rect previewRect;

        /// <summary>
        /// Inset applied on each side of the gap, with sizes clamped at zero: a 30-high element in
        /// a 200-wide vertical panel gives a 180 by 10 outline.
        /// </summary>
        private double shrinkRect = 10;

        public DragDropPanel()
        {
            this.AllowDrop = true;
            // A transparent background, unlike a null one, makes the empty area hit-testable, so
            // drag events also arrive between and after children.
            this.Background = Brushes.Transparent;
            this.Loaded += DragDropPanel_Loaded;
        }

        private void SelectionChanged(FrameworkElement fe, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Selecting one child clears the flag on every other child; each child whose flag
                // was set re-enters this method with false, which only repaints its adorner.
                foreach (UIElement child in this.Children)
                {
                    if (child != fe)
                    {
                        DragDropPanel.SetIsSelected(child, false);
                    }
                }
            }

            // The adorner is repainted on both selection and deselection, because AffectsRender on
            // the flag invalidates only the element itself, not its adorner.
            var adorner = this.GetAdorner(fe);
            if (adorner != null)
            {
                adorner.InvalidateVisual();
            }
        }

        public static void SetIsSelected(UIElement element, bool value)
        {
            element.SetValue(IsSelectedProperty, value);
        }

        public static bool GetIsSelected(UIElement element)
        {
            return (bool)element.GetValue(IsSelectedProperty);
        }

        private DragDropPanelAdorner GetAdorner(UIElement element)
        {
            // Returns the first DragDropPanelAdorner on the element, or null when the element has
            // no adorner layer above it or none of its adorners has that type.
            var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
            {
                var adorners = layer.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (var adorner in adorners)
                    {
                        var dragDropAdorner = adorner as DragDropPanelAdorner;
                        if (dragDropAdorner != null)
                        {
                            return dragDropAdorner;
                        }
                    }
                }
            }

            return null;
        }

        private void DragDropPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Children is DragDropPanelCollection collection && collection.NeedUpdate)
            {
                collection.UpdateAdorners();
            }
        }

        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            // Supplying DragDropPanelCollection here is what lets the Children casts in the Loaded
            // handler and MeasureOverride succeed.
            return new DragDropPanelCollection(this, logicalParent);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            Point point = e.GetPosition(this);

            // Each DragOver refreshes the preview with the latest position, so the gap follows the
            // pointer. Data of any other type gets no drop effect.
            if (e.Data.GetData(typeof(DragDropPanelDraggedObject)) is DragDropPanelDraggedObject dragObject)
            {
                this.ElementMoving(dragObject.Object, dragObject.Panel, point);
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
            Point point = e.GetPosition(this);

            // This check keeps a panel from being dropped into itself. Holding the copy effect
            // keeps the element in its source, so a copy from another panel changes nothing here
            // and is answered with no effect.
            if (e.Data.GetData(typeof(DragDropPanelDraggedObject)) is DragDropPanelDraggedObject dragObject && this != dragObject.Object)
            {
                // Only an effect exactly equal to Copy counts as a copy; any other effect is
                // applied as a move.
                if (this.EndMoving(dragObject.Panel, dragObject.Object, e.Effects == DragDropEffects.Copy))
                {
                    foreach (UIElement child in this.Children)
                    {
                        // After a successful drop, the dropped element becomes the only selected
                        // child here.
                        DragDropPanel.SetIsSelected(child, child == dragObject.Object);
                    }
                }
                else
                {
                    // Reporting no effect tells the drag source that this panel changed nothing.
                    e.Effects = DragDropEffects.None;
                }

                e.Handled = true;
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            // The gap and outline belong to the pointer being over this panel. They end when it
            // leaves, when the drag is cancelled, or when the drop lands on another panel, which
            // only the panels themselves see. Passing from one child to another raises a DragOver
            // right after this leave, which shows the preview again.
            if (this.movingElement != null)
            {
                this.ElementMoving(null, null, default(Point));
            }
        }

        internal void ElementMoving(UIElement element, DragDropPanel parent, Point newPosition)
        {
            this.movingElement = element;
            this.movingParent = parent;
            this.movingElementPosition = newPosition;

            // InvalidateVisual also schedules a new layout pass, so ArrangeOverride recomputes the
            // gap and previewRect before OnRender draws them. Passing null clears the preview.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Applies a drop and ends the preview. Returns false when the children were left
        /// unchanged.
        /// </summary>
        internal bool EndMoving(DragDropPanel source, UIElement element, bool isCopy)
        {
            // A drop is applied only for the element whose preview this panel is showing; a drop
            // with no matching DragOver, or one after the preview was cleared, only clears state.
            if (this.movingElement != element)
            {
                this.ElementMoving(null, null, default(Point));
                return false;
            }

            // The index search walks the same offsets as ArrangeOverride, leaving out the dragged
            // element's own size, so the drop lands where the gap was shown. The match is the
            // first child whose span contains the pointer, and a pointer above the top matches the
            // first child. The element is then placed before that child.
            int index = -1;
            if (this.Orientation == Orientation.Vertical)
            {
                double height = 0;
                for (int i = 0; i < this.Children.Count; i++)
                {
                    UIElement child = this.Children[i];
                    if (child != this.movingElement)
                    {
                        if (index == -1)
                        {
                            if ((this.movingElementPosition.Y < 0 && height == 0) || this.movingElementPosition.Y > height)
                            {
                                if (this.movingElementPosition.Y < (height + child.DesiredSize.Height))
                                {
                                    index = i;
                                }
                            }
                        }
                        height += child.DesiredSize.Height;
                    }
                }
                // From another panel, a pointer beyond the last child appends at the end; within
                // the same panel that case stays at -1 and is handled below.
                if (source != this)
                {
                    if (this.movingElementPosition.Y > height)
                    {
                        index = this.Children.Count;
                    }
                }
            }
            else
            {
                double width = 0;
                for (int i = 0; i < this.Children.Count; i++)
                {
                    UIElement child = this.Children[i];
                    if (child != this.movingElement)
                    {
                        if (index == -1)
                        {
                            if ((this.movingElementPosition.X < 0 && width == 0) || this.movingElementPosition.X > width)
                            {
                                if (this.movingElementPosition.X < (width + child.DesiredSize.Width))
                                {
                                    index = i;
                                }
                            }
                        }
                        width += child.DesiredSize.Width;
                    }
                }
                if (source != this)
                {
                    if (this.movingElementPosition.X > width)
                    {
                        index = this.Children.Count;
                    }
                }
            }

            if (source == this)
            {
                // Removing the element first shifts every later child down by one, so a target
                // after the old position is reduced by one. Example: with children A, B, C,
                // dragging A over C gives index 2, reduced to 1, and A is reinserted between B and
                // C.
                int oldIndex = this.Children.IndexOf(this.movingElement);
                if (index < 0)
                {
                    // No child matched, so the element goes to the last position.
                    index = this.Children.Count - 1;
                }
                else
                {
                    if (oldIndex < index && index > 0)
                    {
                        index--;
                    }
                }

                if (oldIndex != index)
                {
                    this.Children.Remove(this.movingElement);
                    this.Children.Insert(index, this.movingElement);
                }
            }
            else
            {
                // An element can be the child of one panel only, so a copy, which keeps the
                // element in its source, cannot be inserted here as well, and this panel is left
                // unchanged.
                if (isCopy)
                {
                    this.ElementMoving(null, null, default(Point));
                    return false;
                }

                if (index < 0)
                {
                    // No child matched here, so the element is inserted at Count minus one,
                    // counted before the insert.
                    index = this.Children.Count - 1;
                }

                // A move takes the element out of its source panel before inserting it here.
                source.Children.Remove(this.movingElement);
                this.Children.Insert(index, this.movingElement);
            }

            // Only movingElement is reset; the other drag fields are read only while it is set, so
            // they are not used again until the next DragOver.
            this.movingElement = null;
            this.InvalidateArrange();
            return true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Fills the whole render area with the background before the outline is drawn on top.
            dc.DrawRectangle(this.Background, null, new Rect(new Point(), this.RenderSize));

            if (this.movingElement != null)
            {
                // The dashed outline marks the gap, using the previewRect from the last arrange
                // pass.
                Pen pen = new Pen(Brushes.Black, 1);
                pen.DashStyle = DashStyles.Dash;
                dc.DrawRectangle(null, pen, previewRect);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Adorners flagged by the collection are refreshed before measuring, as in the Loaded
            // handler.
            if (this.Children is DragDropPanelCollection collection && collection.NeedUpdate)
            {
                collection.UpdateAdorners();
            }

            if (this.Orientation == Orientation.Vertical)
            {
                double height = 0;
                double maxWidth = 0;
                foreach (UIElement child in this.Children)
                {
                    child.Measure(availableSize);
                    height += child.DesiredSize.Height;
                    maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
                }

                // The panel takes the full available width and the summed child heights. Children
                // are measured against the whole available size. An unbounded width, as inside a
                // horizontal scroll viewer or stack panel, cannot be taken, so the widest child's
                // width is used instead.
                return new Size(double.IsInfinity(availableSize.Width) ? maxWidth : availableSize.Width, height);
            }
            else
            {
                double width = 0;
                double maxHeight = 0;
                foreach (UIElement child in this.Children)
                {
                    // Mirror of the vertical case: widths are summed, and the height is the
                    // available height, or the tallest child's when the height is unbounded.
                    child.Measure(availableSize);
                    width += child.DesiredSize.Width;
                    maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
                }

                return new Size(width, double.IsInfinity(availableSize.Height) ? maxHeight : availableSize.Height);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Orientation == Orientation.Vertical)
            {
                {
                    double height = 0;
                    // Records whether the gap was placed before some child; if not, it goes after
                    // the last child.
                    bool previewRectSet = false;
                    foreach (UIElement child in this.Children)
                    {
                        if (this.movingElement != null)
                        {
                            // A child's span runs from the current offset to the offset plus its
                            // height, and a pointer above the top counts for the first child. Once
                            // the gap is placed, the offset grows by the dragged element's height,
                            // so later spans start beyond a pointer that already matched.
                            if ((this.movingElementPosition.Y < 0 && height == 0) || this.movingElementPosition.Y > height)
                            {
                                if (this.movingElementPosition.Y < (height + child.DesiredSize.Height))
                                {
                                    // Within its own panel, the dragged element is drawn at the
                                    // pointer's Y. Its normal slot is not used, and the gap stands
                                    // in for it.
                                    if (this.movingParent == this)
                                    {
                                        this.movingElement.Arrange(new Rect(0, this.movingElementPosition.Y, finalSize.Width, this.movingElement.DesiredSize.Height));
                                    }
                                    // Gap outline, inset by shrinkRect on every side and spanning
                                    // the full width less the insets.
                                    previewRect = new Rect(shrinkRect, height + shrinkRect,
                                        Math.Max(0, finalSize.Width - 2 * shrinkRect), Math.Max(0, this.movingElement.DesiredSize.Height - 2 * shrinkRect));
                                    height += this.movingElement.DesiredSize.Height;
                                    previewRectSet = true;
                                }
                            }

                            // The dragged element's own slot is skipped so it does not take space
                            // twice.
                            if (child != this.movingElement)
                            {
                                child.Arrange(new Rect(0, height, finalSize.Width, child.DesiredSize.Height));
                                height += child.DesiredSize.Height;
                            }
                        }
                        else
                        {
                            // With no drag in progress, the layout is a plain vertical stack at
                            // full width.
                            child.Arrange(new Rect(0, height, finalSize.Width, child.DesiredSize.Height));
                            height += child.DesiredSize.Height;
                        }
                    }

                    if (this.movingElement != null)
                    {
                        // The pointer fell past every child, so the gap goes after the last one.
                        if (!previewRectSet)
                        {
                            previewRect = new Rect(shrinkRect, height + shrinkRect,
                                        Math.Max(0, finalSize.Width - 2 * shrinkRect), Math.Max(0, this.movingElement.DesiredSize.Height - 2 * shrinkRect));

                            if (this.movingParent == this)
                            {
                                this.movingElement.Arrange(new Rect(0, this.movingElementPosition.Y, finalSize.Width, this.movingElement.DesiredSize.Height));
                            }
                        }
                    }

                    return finalSize;
                }
            }
            else
            {
                // Same layout as the vertical branch, with X and widths in place of Y and heights;
                // every child gets the full final height.
                double width = 0;
                bool previewRectSet = false;
                foreach (UIElement child in this.Children)
                {
                    if (this.movingElement != null)
                    {
                        if ((this.movingElementPosition.X < 0 && width == 0) || this.movingElementPosition.X > width)
                        {
                            if (this.movingElementPosition.X < (width + child.DesiredSize.Width))
                            {
                                if (this.movingParent == this)
                                {
                                    this.movingElement.Arrange(new Rect(this.movingElementPosition.X, 0, this.movingElement.DesiredSize.Width, finalSize.Height));
                                }
                                // Gap outline for the horizontal case, inset by shrinkRect like
                                // the vertical one.
                                previewRect = new Rect(width + shrinkRect, shrinkRect,
                                    Math.Max(0, this.movingElement.DesiredSize.Width - 2 * shrinkRect), Math.Max(0, finalSize.Height - 2 * shrinkRect));
                                width += this.movingElement.DesiredSize.Width;
                                previewRectSet = true;
                            }
                        }

                        if (child != this.movingElement)
                        {
                            child.Arrange(new Rect(width, 0, child.DesiredSize.Width, finalSize.Height));
                            width += child.DesiredSize.Width;
                        }
                    }
                    else
                    {
                        child.Arrange(new Rect(width, 0, child.DesiredSize.Width, finalSize.Height));
                        width += child.DesiredSize.Width;
                    }
                }

                if (this.movingElement != null)
                {
                    if (!previewRectSet)
                    {
                        // No child matched the pointer, so the gap follows the last child.
                        previewRect = new Rect(width + shrinkRect, shrinkRect,
                                        Math.Max(0, this.movingElement.DesiredSize.Width - 2 * shrinkRect), Math.Max(0, finalSize.Height - 2 * shrinkRect));

                        if (this.movingParent == this)
                        {
                            this.movingElement.Arrange(new Rect(this.movingElementPosition.X, 0, this.movingElement.DesiredSize.Width, finalSize.Height));
                        }
                    }
                }

                return finalSize;
            }
        }
    }
}
