/*
 * Lays out the tree view's header row as a grid with one column per header item. The grid is
 * rebuilt from scratch whenever the Items collection changes, and each grid column's width is
 * bound to its item's column ColumnWidth, the same binding each line uses, so header cells line up
 * with the row cells below.
 */
namespace PELLERIX.Controls
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class VirtualTreeViewHeader : ContentControl
    {
        Grid _headerGrid;
        ObservableCollection<VirtualTreeViewHeaderItem> _items = new ObservableCollection<VirtualTreeViewHeaderItem>();
        VirtualTreeView _parent;

        /// <summary>
        /// The parent is stored so header items can bind their label styling to the tree view
        /// through TreeView.
        /// </summary>
        public VirtualTreeViewHeader(VirtualTreeView parent)
        {
            _parent = parent;

            _headerGrid = new Grid();
            Content = _headerGrid;

            Items.CollectionChanged += this.Items_CollectionChanged;
        }

        public VirtualTreeView TreeView { get { return _parent; } }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            updateHeader();
        }

        /// <summary>
        /// Clearing Children first detaches every item from the grid, which lets the same item
        /// instances be added again, since a UIElement can belong to only one panel.
        /// </summary>
        void updateHeader()
        {
            _headerGrid.ColumnDefinitions.Clear();
            _headerGrid.Children.Clear();

            // The grid column index equals the item's position in Items, so reordering the
            // collection reorders the header.
            for (int i = 0; i < _items.Count; i++)
            {
                ColumnDefinition column = new ColumnDefinition();
                column.SetBinding(ColumnDefinition.WidthProperty, new Binding("ColumnWidth") { Source = _items[i].Column });
                _headerGrid.ColumnDefinitions.Add(column);

                _headerGrid.Children.Add(_items[i]);
                Grid.SetColumn(_items[i], i);
            }
        }

        public ObservableCollection<VirtualTreeViewHeaderItem> Items { get { return _items; } }
    }
}
