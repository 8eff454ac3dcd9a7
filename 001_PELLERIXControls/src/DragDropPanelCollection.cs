/*
 * Keeps a DragDropPanelAdorner on each child of a DragDropPanel by overriding every add, insert,
 * replace and remove of the UIElementCollection. Adding a child before it has an adorner layer
 * sets NeedUpdate, and UpdateAdorners later attaches the missing adorners. The adorner selects its
 * element on a left press and starts a move drag when the 16 by 16 square at the element's top
 * right is dragged past the system distance. The drag carries a DragDropPanelDraggedObject pairing
 * the panel with the element. OnRender paints transparent areas that decide where the adorner
 * catches the mouse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;

namespace PELLERIX.Controls
{
    public class DragDropPanelCollection : UIElementCollection
    {
        /// <summary>
        /// Starts true because children added before the panel has an adorner layer get no adorner.
        /// </summary>
        public bool NeedUpdate { get; set; } = true;

        private DragDropPanel _panel;

        public DragDropPanelCollection(UIElement visualParent, FrameworkElement logicalParent)
            : base(visualParent, logicalParent)
        {
            // Null when the visual parent is not a DragDropPanel, and the adorners then get a null
            // panel.
            _panel = visualParent as DragDropPanel;
        }

        private void addAdorner(UIElement element)
        {
            // Null while the element has no adorner layer above it, in which case the adorner is
            // deferred through NeedUpdate.
            AdornerLayer adl = AdornerLayer.GetAdornerLayer(element);
            if (adl != null)
            {
                bool found = false;
                Adorner[] adorners = adl.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (Adorner a in adorners)
                    {
                        if (a is DragDropPanelAdorner)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                // Checking for an existing adorner lets UpdateAdorners be called repeatedly
                // without stacking adorners on one element.
                if (!found)
                {
                    adl.Add(new DragDropPanelAdorner(element, _panel));
                }
            }
            else
            {
                NeedUpdate = true;
            }
        }

        private void removeAdorner(UIElement element)
        {
            AdornerLayer adl = AdornerLayer.GetAdornerLayer(element);
            if (adl != null)
            {
                Adorner[] adorners = adl.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (Adorner a in adorners)
                    {
                        if (a is DragDropPanelAdorner)
                        {
                            adl.Remove(a);
                            // Only the first DragDropPanelAdorner found is removed.
                            return;
                        }
                    }
                }
            }
        }

        public override int Add(UIElement element)
        {
            this.addAdorner(element);
            return base.Add(element);
        }

        public override UIElement this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                // The replaced element leaves the panel, so its adorner goes with it.
                this.removeAdorner(base[index]);
                this.addAdorner(value);
                base[index] = value;
            }
        }

        public override void Clear()
        {
            foreach (UIElement element in this)
            {
                this.removeAdorner(element);
            }
            base.Clear();
        }

        public override void Insert(int index, UIElement element)
        {
            this.addAdorner(element);
            base.Insert(index, element);
        }

        public override void Remove(UIElement element)
        {
            this.removeAdorner(element);
            base.Remove(element);
        }

        public override void RemoveAt(int index)
        {
            this.removeAdorner(this[index]);
            base.RemoveAt(index);
        }

        public override void RemoveRange(int index, int count)
        {
            // Each index is read before base.RemoveRange, so the elements are still in place when
            // their adorners are removed.
            for (int i = index; i < index + count; i++)
            {
                this.removeAdorner(this[i]);
            }
            base.RemoveRange(index, count);
        }

        public void UpdateAdorners()
        {
            // Cleared first, so any child whose layer is still missing sets it back to true in
            // addAdorner.
            this.NeedUpdate = false;
            foreach (UIElement e in this)
            {
                this.addAdorner(e);
            }
        }
    }

    public class DragDropPanelDraggedObject
    {
        public UIElement Object { get; set; }
        public DragDropPanel Panel { get; set; }
        public DragDropPanelDraggedObject(DragDropPanel panel, UIElement obj)
        {
            this.Panel = panel;
            this.Object = obj;
        }
    }

    public class DragDropPanelAdorner : System.Windows.Documents.Adorner
    {
        private DragDropPanel _panel;

        private Point startPos;

        bool showMoverIcon = false;

        public DragDropPanelAdorner(UIElement element, DragDropPanel panel)
            : base(element)
        {
            this._panel = panel;
            this.IsHitTestVisible = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Any press on the adorner's hit area marks the element selected, which OnRender shows
            // as a red frame.
            DragDropPanel.SetIsSelected(this.AdornedElement, true);
            this.startPos = e.GetPosition(_panel);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ShowMoverIcon = false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ShowMoverIcon = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point pos = e.GetPosition(AdornedElement);
                double right = AdornedElement.RenderSize.Width;
                // The same top right square that OnRender paints as the mover icon; drags starting
                // elsewhere are ignored.
                Rect rect = new Rect(right - 16, 0, 16, 16);
                if (rect.Contains(pos))
                {
                    Point currentPosition = e.GetPosition(_panel);
                    Vector diff = startPos - currentPosition;

                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Turned off for the drag so the adorner does not catch the pointer itself
                        // while it moves over the panel. DoDragDrop blocks until the drop or
                        // cancel, and the adorner is turned back on after ElementMoving.
                        this.IsHitTestVisible = false;
                        DragDrop.DoDragDrop(_panel, new DragDropPanelDraggedObject(_panel, this.AdornedElement), DragDropEffects.Move);
                        _panel.ElementMoving(null, null, default(Point));
                        this.IsHitTestVisible = true;
                    }
                }
            }
        }

        
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
        }

        private bool ShowMoverIcon
        {
            get { return showMoverIcon; }
            set
            {
                // Repaints only on an actual change, since enter and leave events can repeat.
                if (showMoverIcon != value)
                {
                    showMoverIcon = value;
                    this.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Areas filled with a Transparent brush still take mouse input, whereas parts left
        /// unpainted let input through to the element below.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double right = AdornedElement.RenderSize.Width;
            double bottom = AdornedElement.RenderSize.Height;
            Pen _pen = null;
            if (DragDropPanel.GetIsSelected(AdornedElement))
            {
                _pen = new Pen(Brushes.Red, 1);
                dc.DrawRectangle(null, _pen, new Rect(-2, -2, right + 4, bottom + 4));
            }
            GroupBox box = AdornedElement as GroupBox;
            if (box != null)
            {
                // For a GroupBox only a 5 unit border and the header strip catch input, e.g. a 12
                // point header gives a 17 unit top strip, so its content stays clickable.
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, right, box.Header == null ? 5 : 5 + box.FontSize));
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 5, bottom));
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(right - 5, 0, 5, bottom));
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, bottom - 5, right, 5));
            }else if(AdornedElement is DragDropPanel)
            {
                // A nested DragDropPanel catches input only in a 64 by 16 strip at its top right.
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(right - 64, 0, 64, 16));
            }
            else
            {
                // Any other element is covered fully, plus 2 units on each side.
                dc.DrawRectangle(Brushes.Transparent, _pen, new Rect(-2, -2, right + 4, bottom + 4));
            }
            if (showMoverIcon)
            {
                dc.DrawRectangle(Brushes.Red, new Pen(Brushes.Black, 1), new Rect(right - 16, 0, 16, 16));
            }
        }
    }

}
