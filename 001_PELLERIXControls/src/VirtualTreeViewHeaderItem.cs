/*
 * Renders one header cell for a column. The content style is chosen once in the constructor: a
 * non-null column Header is shown directly, otherwise a text label bound to the column's
 * HeaderText and alignment, with foreground, size and weight taken from the owning tree view.
 */
namespace PELLERIX.Controls
{
    using System.Windows.Controls;
    using System.Windows.Data;

    public class VirtualTreeViewHeaderItem : ContentControl
    {
        VirtualTreeViewColumn _column;
        TextBlock _label;
        VirtualTreeViewHeader _parent;

        /// <summary>
        /// Because the choice is made here, a Header set on the column after this item exists does
        /// not replace the label, and clearing it does not bring the label back.
        /// </summary>
        public VirtualTreeViewHeaderItem(VirtualTreeViewColumn column, VirtualTreeViewHeader parent)
        {
            _parent = parent;
            _column = column;

            if (column.Header != null)
            {
                SetBinding(ContentProperty, new Binding("Header") { Source = column });
            }
            else
            {
                _label = new TextBlock();
                _label.SetBinding(TextBlock.TextAlignmentProperty, new Binding("HeaderTextAlignment") { Source = column });
                _label.SetBinding(TextBlock.TextProperty, new Binding("HeaderText") { Source = column });

                // Styling comes from the tree view through the header's TreeView, so the header
                // must have been built with its parent before items are created.
                _label.SetBinding(TextBlock.ForegroundProperty, new Binding("HeaderForeground") { Source = _parent.TreeView });
                _label.SetBinding(TextBlock.FontSizeProperty, new Binding("HeaderFontSize") { Source = _parent.TreeView });
                _label.SetBinding(TextBlock.FontWeightProperty, new Binding("HeaderFontWeight") { Source = _parent.TreeView });

                _label.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                Content = _label;
            }
        }

        public VirtualTreeViewColumn Column { get { return _column; } }
    }
}
