/*
 * Represents one visible row of the virtual tree view: a grid holding a background border, one
 * cell per column and a bottom separator. Selection and expansion are dependency properties bound
 * two-way to members of the data item, named by the tree view's SelectedMember and ExpandedMember,
 * so the data and the row stay in step. Selection, hover and mouse clicks set the row background
 * and the CurrentForeground brush that every cell's text binds to. BuildLine must run after the
 * tree view's columns are known, and UpdateExpandedState after that, since both work on the cells
 * it creates. Changing Expanded asks the tree view to recompute its content.
 */
namespace PELLERIX.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    public class VirtualTreeViewLine : ContentControl
    {
        VirtualTreeView _parent;
        Grid _contentGrid;
        Border _separator;
        Border _lineBackground;

        List<VirtualTreeViewItem> _items;

        /// <summary>
        /// Selecting writes this line's item to the tree view's SelectedItem and applies the
        /// selected colors; deselecting restores a transparent background and the tree view's
        /// Foreground.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(VirtualTreeViewLine), new PropertyMetadata(false, (o, e) =>
        {
            bool value = (bool)e.NewValue;
            VirtualTreeViewLine line = (VirtualTreeViewLine)o;

            if (value)
            {
                
                line._parent.SelectedItem = line.Item;

                line._lineBackground.Background = line._parent.SelectedBackground;
                line.CurrentForeground = line._parent.SelectedForeground;
            }
            else
            {
                line._lineBackground.Background = Brushes.Transparent;
                line.CurrentForeground = line._parent.Foreground;
            }
        }));
        
        public bool Selected 
        { 
            get { return (bool)GetValue(SelectedProperty); } 
            set { SetValue(SelectedProperty, value); } 
        }

        /// <summary>
        /// Defaults to true, so a line whose data lacks the ExpandedMember path treats its item as
        /// expanded.
        /// </summary>
        public static readonly DependencyProperty ExpandedProperty = DependencyProperty.Register("Expanded", typeof(bool), typeof(VirtualTreeViewLine), new PropertyMetadata(true, (o, e) =>
        {
            VirtualTreeViewLine line = (VirtualTreeViewLine)o;

            if (e.NewValue != e.OldValue)
            {
                // Delegates the refresh to the tree view, which decides which rows become visible
                // after the change.
                line._parent.UpdateContent();
            }


        }));

        public bool Expanded
        {
            get { return (bool)GetValue(ExpandedProperty); }
            set { SetValue(ExpandedProperty, value); }
        }

        /// <summary>
        /// Defaults to white until selection, hover or deselection sets it from the tree view's
        /// brushes.
        /// </summary>
        internal static readonly DependencyProperty CurrentForegroundProperty = DependencyProperty.Register("CurrentForeground", typeof(Brush), typeof(VirtualTreeViewLine), new PropertyMetadata(Brushes.White));
        public Brush CurrentForeground
        {
            get { return (Brush)GetValue(CurrentForegroundProperty); }
            set { SetValue(CurrentForegroundProperty, value); }
        }      

        /// <summary>
        /// Left indent in pixels. The callback applies it only when cells exist, since BuildLine
        /// reads Intend itself; for example a value of 20 gives the first cell and the background a
        /// left margin of 20, so the highlight starts at the indent.
        /// </summary>
        internal static readonly DependencyProperty IntendProperty = DependencyProperty.Register("Intend", typeof(double), typeof(VirtualTreeViewLine), new PropertyMetadata(0.0, (o, e) =>
        {
            VirtualTreeViewLine line = o as VirtualTreeViewLine;
            if (line != null && line._items.Count > 0)
            {
                line._items[0].Margin = new Thickness((double)e.NewValue, 0, 0, 0);

                line._lineBackground.Margin = new Thickness((double)e.NewValue, 0, 0, 0);
            }
            
        }));
        internal double Intend
        {
            get { return (double)GetValue(IntendProperty); }
            set { SetValue(IntendProperty, value); }
        }

        /// <summary>
        /// The Selected and Expanded bindings use the tree view's member names as they are when the
        /// line is constructed; later changes to those names do not rebind this line.
        /// </summary>
        public VirtualTreeViewLine(VirtualTreeView parent)
        {
            _items = new List<VirtualTreeViewItem>();

            _parent = parent;
            _contentGrid = new Grid();
            Content = _contentGrid;

            _separator = new Border();
            _separator.SetBinding(Border.BorderBrushProperty, new Binding(nameof(VirtualTreeView.RowSeparatorBrush)) { Source = _parent });
            _separator.SetBinding(VisibilityProperty, new Binding(nameof(VirtualTreeView.RowSeparator)) { Source = _parent, Converter = new BooleanToVisibilityConverter() });
            // Only the bottom edge is drawn, one pixel thick, giving a line under each row.
            _separator.BorderThickness = new Thickness(0, 0, 0, 1);

            _lineBackground = new Border();
            _lineBackground.Background = Brushes.Transparent;
            
            // Selected Binding
            SetBinding(SelectedProperty, new Binding(_parent.SelectedMember) { Mode = BindingMode.TwoWay });
            SetBinding(ExpandedProperty, new Binding(_parent.ExpandedMember) { Mode = BindingMode.TwoWay });

        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Hover coloring applies only while the line is not selected, so it never overwrites
            // the selection colors.
            if (e.Property == IsMouseOverProperty)
            {
                if (!Selected)
                {
                    if (IsMouseOver)
                    {
                        _lineBackground.Background = _parent.MouseOverBackground;
                        CurrentForeground = _parent.MouseOverForeground;
                    }
                    else
                    {
                        _lineBackground.Background = Brushes.Transparent;
                        CurrentForeground = _parent.Foreground;
                    }
                }
            }
        }

        /// <summary>
        /// Tracks a press inside the line so that selection happens only when press and release
        /// both occur over it; leaving in between cancels.
        /// </summary>
        bool mouseDown;
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            mouseDown = true;
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            mouseDown = false;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (mouseDown)
                Selected = true;

            mouseDown = false;
        }

        internal VirtualTreeView TreeView { get { return _parent; } }

        public object Item 
        { 
            get { return DataContext; } 
            set { DataContext = value; } 
        }


        /// <summary>
        /// Rebuilds the row from the tree view's current columns; calling it again discards the
        /// previous cells.
        /// </summary>
        public void BuildLine()
        {
            _contentGrid.ColumnDefinitions.Clear();
            _contentGrid.Children.Clear();

            // Added first so it sits below the cells in drawing order and shows as their
            // background.
            _contentGrid.Children.Add(_lineBackground);

            _items.Clear();

            if (_parent.Columns != null)
            {
                for (int i = 0; i < _parent.Columns.Count; i++)
                {
                    ColumnDefinition column = new ColumnDefinition();
                    // Same width binding as the header uses, so each row column matches its header
                    // column.
                    column.SetBinding(ColumnDefinition.WidthProperty, new Binding("ColumnWidth") { Source = _parent.Columns[i] });
                    _contentGrid.ColumnDefinitions.Add(column);

                    VirtualTreeViewItem item = new VirtualTreeViewItem(this, _parent.Columns[i], i == 0);
                    if (i == 0)
                    {
                        item.Margin = new System.Windows.Thickness(Intend, 0, 0, 0);
                    }
                    else
                    {
                        // Later cells get a fixed 3-pixel left gap instead of the indent.
                        item.Margin = new System.Windows.Thickness(3, 0, 0, 0);
                    }
                    
                    _contentGrid.Children.Add(item);
                    Grid.SetColumn(item, i);

                    _items.Add(item);
                }

                _lineBackground.Margin = new Thickness(Intend, 0, 0, 0);


                // Added last so the separator draws above the cells; it and the background span
                // every column, and with no columns they stay in the single default column.
                _contentGrid.Children.Add(_separator);
                if (_contentGrid.ColumnDefinitions.Count > 0)
                {
                    Grid.SetColumnSpan(_separator, _contentGrid.ColumnDefinitions.Count);
                    Grid.SetColumnSpan(_lineBackground, _contentGrid.ColumnDefinitions.Count);
                }
                
            }
        }

        /// <summary>
        /// Only the first cell has expander images. With children, a collapsed item shows plus and
        /// an expanded one shows minus, for example state true gives ShowExpander false and
        /// ShowImploder true; with no children or no item both are hidden.
        /// </summary>
        internal void UpdateExpandedState()
        {
            if (Item != null && _items.Count > 0)
            {
                if (_parent.GetHasChildren(Item))
                {
                    bool state = _parent.GetExpandedState(Item);

                    _items[0].ShowExpander = !state;
                    _items[0].ShowImploder = state;
                }
                else
                {
                    _items[0].ShowExpander = false;
                    _items[0].ShowImploder = false;
                }
            }
            else
            {
                if (_items.Count > 0)
                {
                    _items[0].ShowExpander = false;
                    _items[0].ShowImploder = false;
                }
            } 
        }
    }
}
