/*
 * Lets the tabs of a TabControl be reordered by dragging them. Setting the attached
 * EnableDragDropItems property to true on a TabItem hooks three preview handlers to it, and
 * setting it back unhooks them. A left press records the pointer position. A move with the button
 * held past the system drag distance starts a move drag that carries the TabItem itself. A drop on
 * another tab of the same TabControl moves the dragged tab to the target's index and raises
 * TabItemMoved.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PELLERIX.Controls
{
    public class DragDropHelper
    {
        /// <summary>
        /// Defaults to false, and the callback runs only when the value actually changes, so
        /// setting true twice does not hook the handlers twice.
        /// </summary>
        public static readonly DependencyProperty EnableDragDropItemsProperty =
            DependencyProperty.RegisterAttached("EnableDragDropItems", typeof(bool), typeof(DragDropHelper), new UIPropertyMetadata(false, EnableDragDropItemsChanged));

        public delegate void TabItemMovedHandler(TabControl tc, TabItem ti);
        /// <summary>
        /// Static, so a subscriber hears about moves in every TabControl whose tabs have the
        /// property enabled.
        /// </summary>
        private static TabItemMovedHandler _TabItemMoved;

        public static bool GetEnableDragDropItems(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableDragDropItemsProperty);
        }

        public static void SetEnableDragDropItems(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableDragDropItemsProperty, value);
        }
        
        /// <summary>
        /// Objects that are not TabItems are ignored; for a TabItem, any new value other than true
        /// unhooks all three handlers and turns AllowDrop off.
        /// </summary>
        private static void EnableDragDropItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var dragSource = obj as TabItem;
            if(dragSource != null)
            {
                if (object.Equals(e.NewValue, true))
                {
                    dragSource.AllowDrop = true;
                    dragSource.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                    dragSource.PreviewDrop += DragSource_PreviewDrop;
                    dragSource.PreviewMouseMove += DragSource_PreviewMouseMove;
                }
                else
                {
                    dragSource.AllowDrop = false;
                    dragSource.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
                    dragSource.PreviewDrop -= DragSource_PreviewDrop;
                    dragSource.PreviewMouseMove -= DragSource_PreviewMouseMove;
                }
            }
        }

        /// <summary>
        /// One static position shared by all hooked tabs; it holds the press point of whichever tab
        /// was pressed last, relative to that tab.
        /// </summary>
        private static System.Windows.Point tabControlStartPos;
        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var dragging = e.Source as TabItem;
            if (dragging == null)
            {
                return;
            }

            System.Windows.Point currentPosition = e.GetPosition(dragging);
            System.Windows.Vector diff = tabControlStartPos - currentPosition;

            // Reads the device's button state, so plain hovering never starts a drag.
            if(Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
            {
                if(System.Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    System.Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Blocks until the drop or cancel; the TabItem itself is the drag data, which
                    // PreviewDrop reads back with GetData(typeof(TabItem)).
                    DragDrop.DoDragDrop(dragging, dragging, DragDropEffects.Move);
                }
            }
        }

        private static void DragSource_PreviewDrop(object sender, DragEventArgs e)
        {
            var dropTarget = e.Source as TabItem;
            if(dropTarget != null)
            {
                var dragging = e.Data.GetData(typeof(TabItem)) as TabItem;
                if(dragging != null && !dropTarget.Equals(dragging))
                {
                    // Only tabs whose logical parent is a TabControl are moved, and only within
                    // that control: a tab from another TabControl is still that control's logical
                    // child, so it could not be inserted here and the drop is left alone.
                    var tabcontrol = dropTarget.Parent as TabControl;
                    if (tabcontrol != null && dragging.Parent == tabcontrol)
                    {
                        // The index is read before removal, e.g. with A, B, C and A dropped on C,
                        // index 2 remains after removing A and gives B, C, A; C dropped on A gives
                        // C, A, B.
                        var targetIndex = tabcontrol.Items.IndexOf(dropTarget);
                        tabcontrol.Items.Remove(dragging);
                        tabcontrol.Items.Insert(targetIndex, dragging);
                        dragging.IsSelected = true;

                        if(_TabItemMoved != null)
                        {
                            _TabItemMoved(tabcontrol, dragging);
                        }
                    }
                }
            }
        }

        public static event TabItemMovedHandler TabItemMoved
        {
            add { _TabItemMoved += value; }
            remove{ _TabItemMoved -= value; }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.Source as TabItem;
            if(source != null)
            {
                tabControlStartPos = e.GetPosition(source);
            }
        }
    }
}
