/*
 * Describes one column of the virtual tree view as a set of dependency properties: header, footer,
 * content member or template, width, alignments and font weight. Header items, row cells and grid
 * column definitions read these values through bindings sourced on the column, so changing a
 * property updates every bound header and row. Any property change also raises ColumnChanged, so
 * listeners can react to edits of any kind. The column holds no reference to its tree view or
 * rows; those parts bind to it.
 */
namespace PELLERIX.Controls
{
    using System;
    using System.Windows;

    public class VirtualTreeViewColumn : FrameworkElement
    {
        #region Properties

        /// <summary>
        /// When Header is non-null at the moment a header item is built, that object becomes the
        /// header content and HeaderText is ignored for that item.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(VirtualTreeViewColumn), new PropertyMetadata(null));
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Used as the header label text only when Header is null at header-item construction;
        /// defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(VirtualTreeViewColumn), new PropertyMetadata(""));
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public static readonly DependencyProperty FooterProperty = DependencyProperty.Register("Footer", typeof(object), typeof(VirtualTreeViewColumn), new PropertyMetadata(null));
        public object Footer
        {
            get { return GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        public static readonly DependencyProperty FooterTextProperty = DependencyProperty.Register("FooterText", typeof(string), typeof(VirtualTreeViewColumn), new PropertyMetadata(""));
        public string FooterText
        {
            get { return (string)GetValue(FooterTextProperty); }
            set { SetValue(FooterTextProperty, value); }
        }


        /// <summary>
        /// Binding path resolved against each row's DataContext, the line's data item, to fill a
        /// plain text cell; it is not used when ContentTemplate is set.
        /// </summary>
        public static readonly DependencyProperty ContentMemberProperty = DependencyProperty.Register("ContentMember", typeof(string), typeof(VirtualTreeViewColumn), new PropertyMetadata(""));
        public string ContentMember
        {
            get { return (string)GetValue(ContentMemberProperty); }
            set { SetValue(ContentMemberProperty, value); }
        }

        /// <summary>
        /// Bound by the header and by every line as the width of that column's grid column, so
        /// header and rows stay aligned; the binding turns the double into a pixel width, 100 by
        /// default.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth", typeof(double), typeof(VirtualTreeViewColumn), new PropertyMetadata(100.0));
        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        /// <summary>
        /// Applied to the header label only; a custom Header object does not receive it.
        /// </summary>
        public static readonly DependencyProperty HeaderTextAlignmentProperty = DependencyProperty.Register("HeaderTextAlignment", typeof(TextAlignment), typeof(VirtualTreeViewColumn), new PropertyMetadata(TextAlignment.Left));
        public TextAlignment HeaderTextAlignment
        {
            get { return (TextAlignment)GetValue(HeaderTextAlignmentProperty); }
            set { SetValue(HeaderTextAlignmentProperty, value); }
        }

        public static readonly DependencyProperty FooterTextAlignmentProperty = DependencyProperty.Register("FooterTextAlignment", typeof(TextAlignment), typeof(VirtualTreeViewColumn), new PropertyMetadata(TextAlignment.Left));
        public TextAlignment FooterTextAlignment
        {
            get { return (TextAlignment)GetValue(FooterTextAlignmentProperty); }
            set { SetValue(FooterTextAlignmentProperty, value); }
        }

        /// <summary>
        /// Applied only to the generated text cell, not to content created from ContentTemplate.
        /// </summary>
        public static readonly DependencyProperty ContentTextAlignmentProperty = DependencyProperty.Register("ContentTextAlignment", typeof(TextAlignment), typeof(VirtualTreeViewColumn), new PropertyMetadata(TextAlignment.Left));
        public TextAlignment ContentTextAlignment
        {
            get { return (TextAlignment)GetValue(ContentTextAlignmentProperty); }
            set { SetValue(ContentTextAlignmentProperty, value); }
        }

        /// <summary>
        /// When set, each row cell calls LoadContent on it instead of building a text cell; the
        /// result is shown only if it is a UIElement.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(VirtualTreeViewColumn), new PropertyMetadata(null));
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>
        /// Bound to the generated text cell of each row in this column; header text uses the tree
        /// view's HeaderFontWeight instead.
        /// </summary>
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(VirtualTreeViewColumn), new PropertyMetadata(FontWeights.Normal));
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        #endregion

        public VirtualTreeViewColumn()
        {
            
        }

        #region Events

        /// <summary>
        /// Runs for every dependency property change on the column, including properties inherited
        /// from FrameworkElement, not just the ones declared above.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The event is raised with null event args, so handlers must not read the second
            // argument.
            if (ColumnChanged != null)
                ColumnChanged(this, null);
        }

        public event EventHandler ColumnChanged;

        #endregion


    }
}
