/*
 * Extends the WPF TreeView with two dependency properties, a column collection and a
 * column-reorder flag, and points its default style key at its own type so a theme style can
 * supply its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace PELLERIX.Controls {
    public class TreeListView : TreeView {
        public static readonly DependencyProperty AllowsColumnReorderProperty;
        public static readonly DependencyProperty ColumnsProperty;

        static TreeListView() {
            AllowsColumnReorderProperty = DependencyProperty.Register(
                "AllowsColumnReorder",
                typeof(bool),
                typeof(TreeListView),
                new UIPropertyMetadata(false)
            );

            // The registered default is null; the instance constructor assigns each control its
            // own collection rather than relying on a shared metadata default.
            ColumnsProperty = DependencyProperty.Register(
                "Columns",
                typeof(GridViewColumnCollection),
                typeof(TreeListView),
                new UIPropertyMetadata(null)
            );

            // Without this override the control would keep using TreeView's default style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TreeListView),
                new FrameworkPropertyMetadata(typeof(TreeListView))
            );
        }

        public TreeListView() {
            // The collection expression builds a fresh, empty GridViewColumnCollection for this
            // instance.
            Columns = [];
        }

        public GridViewColumnCollection Columns {
            get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// Reads false unless set, per the registered metadata.
        /// </summary>
        public bool AllowsColumnReorder {
            get { return (bool)GetValue(AllowsColumnReorderProperty); }
            set { SetValue(AllowsColumnReorderProperty, value); }
        }
    }
}
