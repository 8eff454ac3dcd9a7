/*
 * Builds one cell of a tree row for a given line and column. The first column's cell gets a
 * 24-pixel side area holding a plus and a minus image, whose visibility follows ShowExpander and
 * ShowImploder; clicking them sets the line's Expanded flag, which the line passes to the tree
 * view to refresh content. The cell content is either loaded from the column's ContentTemplate or
 * a text block bound to the line's data item through ContentMember. Text color follows the line's
 * CurrentForeground, so selection and hover colors set on the line reach every cell.
 */
namespace PELLERIX.Controls
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;

    public class VirtualTreeViewItem : ContentControl
    {
        VirtualTreeViewLine _line;
        VirtualTreeViewColumn _column;

        TextBlock _content;

        Grid _viewGrid;

        Image _expanderImage;
        Image _imploderImage;

        /// <summary>
        /// Shared by all cells and loaded lazily the first time a cell with an expander is built,
        /// so every expander reuses one bitmap.
        /// </summary>
        static ImageSource _expanderImageSource = null;
        static ImageSource _imploderImageSource = null;

        /// <summary>
        /// Set by the line's UpdateExpandedState; false maps to Collapsed through
        /// BooleanToVisibilityConverter, so the image takes no space.
        /// </summary>
        public static readonly DependencyProperty ShowExpanderProperty = DependencyProperty.Register("ShowExpander", typeof(bool), typeof(VirtualTreeViewItem), new PropertyMetadata(false));
        public bool ShowExpander
        {
            get { return (bool)GetValue(ShowExpanderProperty); }
            set { SetValue(ShowExpanderProperty, value); }
        }

        public static readonly DependencyProperty ShowImploderProperty = DependencyProperty.Register("ShowImploder", typeof(bool), typeof(VirtualTreeViewItem), new PropertyMetadata(false));
        public bool ShowImploder
        {
            get { return (bool)GetValue(ShowImploderProperty); }
            set { SetValue(ShowImploderProperty, value); }
        }



        /// <summary>
        /// hasExpander is true only for the first column's cell in BuildLine; other cells get their
        /// content directly with no side area.
        /// </summary>
        public VirtualTreeViewItem(VirtualTreeViewLine line, VirtualTreeViewColumn column, bool hasExpander)
        {
            _line = line;
            _column = column;

            if (hasExpander)
            {
                _viewGrid = new Grid();
                // Column 0 is fixed at 24 pixels for the images, and column 1 takes the remaining
                // width for the actual content.
                _viewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(24) });
                _viewGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                _expanderImage = new Image();
                _expanderImage.Height = 24;
                _expanderImage.Width = 24;
                if (_expanderImageSource == null)
                {
                    _expanderImageSource = new BitmapImage(new Uri("/PELLERIX.Controls;component/res/plus.png", UriKind.Relative));
                }
                // Both images sit in grid column 0 on top of each other; at most one is visible
                // when set through UpdateExpandedState, because it sets the two flags to opposite
                // values or both to false.
                _expanderImage.Source = _expanderImageSource;
                _expanderImage.MouseDown += _expanderImage_MouseDown;
                _expanderImage.SetBinding(UIElement.VisibilityProperty, new Binding("ShowExpander") { Source = this, Converter = new BooleanToVisibilityConverter() });
                _viewGrid.Children.Add(_expanderImage);

                _imploderImage = new Image();
                _imploderImage.Height = 24;
                _imploderImage.Width = 24;
                if (_imploderImageSource == null)
                {
                    _imploderImageSource = new BitmapImage(new Uri("/PELLERIX.Controls;component/res/minus.png", UriKind.Relative));
                }
                _imploderImage.Source = _imploderImageSource;
                _imploderImage.SetBinding(UIElement.VisibilityProperty, new Binding("ShowImploder") { Source = this, Converter = new BooleanToVisibilityConverter() });
                _imploderImage.MouseDown += _imploderImage_MouseDown;
                _viewGrid.Children.Add(_imploderImage);

                Content = _viewGrid;
            }

            object content = null;
            if (_column.ContentTemplate != null)
            {
                // If LoadContent throws, content stays null and the cell shows no data, while the
                // expander grid, if any, is still in place.
                try
                {
                    content = _column.ContentTemplate.LoadContent();
                }
                catch (Exception)
                {

                }
                
            }
            else
            {
                _content = new TextBlock();
                _content.SetBinding(TextBlock.TextAlignmentProperty, new Binding("ContentTextAlignment") { Source = column });
                // The binding has no Source, so it resolves against the inherited DataContext,
                // which is the line's Item.
                _content.SetBinding(TextBlock.TextProperty, new Binding(column.ContentMember));

                // Sourced on the line, so a change to CurrentForeground from selection or hover
                // recolors this text immediately.
                _content.SetBinding(TextBlock.ForegroundProperty, new Binding("CurrentForeground") { Source = _line });

                _content.SetBinding(TextBlock.FontSizeProperty, new Binding("ContentFontSize") { Source = _line.TreeView });
                _content.SetBinding(TextBlock.FontWeightProperty, new Binding("FontWeight") { Source = column });

                _content.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                content = _content;
            }

            // Template content that is not a UIElement is not displayed at all.
            if (content != null && content is UIElement)
            {
                if (hasExpander)
                {
                    // With an expander, Content is already the view grid, so the data goes into
                    // its star-sized column 1.
                    _viewGrid.Children.Add((UIElement)content);
                    Grid.SetColumn((UIElement)content, 1);
                }
                else
                {
                    Content = content;
                }
            }
        }

        private void _imploderImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Collapsing goes through the line's Expanded property, whose change callback makes
            // the tree view rebuild its visible content.
            Line.Expanded = false;
        }

        private void _expanderImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Line.Expanded = true;
        }

        public VirtualTreeViewLine Line { get { return _line; } }
        public VirtualTreeViewColumn Column { get { return _column; } }

        /// <summary>
        /// Reads the line's DataContext on each access, so it reflects the item the line currently
        /// shows.
        /// </summary>
        public object Item { get { return _line.DataContext; } }
        
    }
}
