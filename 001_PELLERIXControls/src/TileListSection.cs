/*
 * Shows one collapsible section of a tile list: a header row with expand and collapse icons, and
 * page arrows with a page label, above a grid of TileListItem tiles built from the DataContext's
 * children. Names of data members come from the owning TileListView (ExpanderSize, ChildrenMember,
 * ExpandedMember, tile sizes). The DataContext's children, ItemPageNum and ItemPageCount members
 * are read by reflection. Each arrange pass, and each DataContext change, calls BuildSection,
 * which reuses tile controls, wraps them into as many columns as the width allows, and refreshes
 * the page label. Clicks on the icons change Expanded, Selected or the page number, and the
 * section rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PELLERIX.Controls
{
	public class TileListSection : ContentControl
	{
		/// <summary>
		/// Icon bitmaps are static, so they are loaded once by the first section built and shared
		/// by every later one.
		/// </summary>
		private static ImageSource _expanderImageSource = null;
		private static ImageSource _imploderImageSource = null;
		private static ImageSource _pageLeftImageSource = null;
		private static ImageSource _pageRightImageSource = null;

		/// <summary>
		/// The owning view; every layout size, template and member path is read from it, so it must
		/// not be null.
		/// </summary>
		private TileListView _parent;
		private Grid _contentGrid;
		private Grid _itemsGrid;
		private Label _headerLabel;
		private Rectangle _headerSeparator;

		public static readonly DependencyProperty ShowExpanderProperty = 
			DependencyProperty.Register("ShowExpander", typeof(bool), typeof(TileListSection), new PropertyMetadata(false));
		
		public static readonly DependencyProperty ShowImploderProperty = 
			DependencyProperty.Register("ShowImploder", typeof(bool), typeof(TileListSection), new PropertyMetadata(true));

		public static readonly DependencyProperty ExpandedProperty = 
			DependencyProperty.Register("Expanded", typeof(bool), typeof(TileListSection), new PropertyMetadata(true, (o, e) =>
			{
				(o as TileListSection).UpdateExpandedState();
			}));

		/// <summary>
		/// The callback runs only when the value changes, so setting Selected to true again does
		/// not call the parent's SectionSelected a second time.
		/// </summary>
		public static readonly DependencyProperty SelectedProperty =
			DependencyProperty.Register("Selected", typeof(bool), typeof(TileListSection), new PropertyMetadata(false, (o, e) =>
			{
				bool nselected = (bool)e.NewValue;

				TileListSection section = o as TileListSection;

				if(nselected)
				{
					// Runs before the header is painted, so the parent learns of the selection
					// first.
					section._parent.SectionSelected(section);

					// Control, Panel, Border and TextBlock share Panel.BackgroundProperty, so any header root takes it.
					section._sectionHeader.SetValue(Panel.BackgroundProperty, section._parent.SelectedBackground);
				}
				else
				{
					section._sectionHeader.SetValue(Panel.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
				}
			}));

		private Image _expanderImage;
		private Image _imploderImage;
		private Image _pageLeftImage;
		private Image _pageRightImage;
		private Label _pageLabel;
		
		private StackPanel _pageLayout;
		private UIElement _sectionHeader;

		/// <summary>
		/// Tile controls in display order, kept in step with _itemsGrid's children by BuildSection.
		/// </summary>
		private List<TileListItem> _items;

		public TileListSection(TileListView parent)
		{
			_items = new List<TileListItem>();
			_parent = parent;

			_contentGrid = new Grid();

			// Row 0 holds the header parts, row 1 the tiles; column 0 is as wide as one icon and
			// holds the expander and imploder images, which stay in the default cell.
			_contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			_contentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			_contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(_parent.ExpanderSize) });
			_contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

			if (_parent.SectionHeaderTemplate != null)
			{
				// A template that fails to load is ignored, and the default label below is used
				// instead.
				try
				{
					_sectionHeader = (UIElement)_parent.SectionHeaderTemplate.LoadContent();
				}
				catch (Exception)
				{

				}
			}

			if (_sectionHeader != null)
			{
				_contentGrid.Children.Add(_sectionHeader);

				Grid.SetColumn(_sectionHeader, 1);
			}
			else
			{
				_headerLabel = new Label();
				// The default header shows the DataContext's Name member.
				_headerLabel.SetBinding(ContentControl.ContentProperty, new Binding("Name"));

				_contentGrid.Children.Add(_headerLabel);

				Grid.SetColumn(_headerLabel, 1);

				_sectionHeader = _headerLabel;
			}

			if (_expanderImageSource == null)
			{
				_expanderImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PELLERIX.Controls;component/res/plus.png", UriKind.Relative));
			}

			if(_imploderImageSource == null)
			{
				_imploderImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PELLERIX.Controls;component/res/minus.png", UriKind.Relative));
			}

			_expanderImage = new Image();
			_expanderImage.SetBinding(Image.WidthProperty, new Binding("ExpanderSize") { Source = _parent });
			_expanderImage.SetBinding(Image.HeightProperty, new Binding("ExpanderSize") { Source = _parent });
			_expanderImage.Source = _expanderImageSource;
			_expanderImage.MouseLeftButtonUp += _expanderImage_MouseLeftButtonUp;
			// Expander and imploder share one cell; UpdateExpandedState keeps exactly one of them
			// visible.
			_expanderImage.SetBinding(UIElement.VisibilityProperty, new Binding("ShowExpander") { Source = this, Converter = new BooleanToVisibilityConverter() });
			_expanderImage.VerticalAlignment = VerticalAlignment.Stretch;

			_contentGrid.Children.Add(_expanderImage);

			_imploderImage = new Image();
			_imploderImage.SetBinding(Image.WidthProperty, new Binding("ExpanderSize") { Source = _parent });
			_imploderImage.SetBinding(Image.HeightProperty, new Binding("ExpanderSize") { Source = _parent });
			_imploderImage.Source = _imploderImageSource;
			_imploderImage.MouseLeftButtonUp += _imploderImage_MouseLeftButtonUp;
			_imploderImage.SetBinding(UIElement.VisibilityProperty, new Binding("ShowImploder") { Source = this, Converter = new BooleanToVisibilityConverter() });
			_imploderImage.VerticalAlignment = VerticalAlignment.Stretch;

			_contentGrid.Children.Add(_imploderImage);

			_pageLayout = new StackPanel();
			_pageLayout.Visibility = Visibility.Hidden;
			_pageLayout.Orientation = Orientation.Horizontal;
			_pageLayout.HorizontalAlignment = HorizontalAlignment.Right;

			_contentGrid.Children.Add(_pageLayout);

			Grid.SetColumn(_pageLayout, 1);

			if (_pageLeftImageSource == null)
			{
				_pageLeftImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PELLERIX.Controls;component/res/left.png", UriKind.Relative));
			}

			_pageLeftImage = new Image();
			_pageLeftImage.SetBinding(Image.WidthProperty, new Binding("ExpanderSize") { Source = _parent });
			_pageLeftImage.SetBinding(Image.HeightProperty, new Binding("ExpanderSize") { Source = _parent });
			_pageLeftImage.Source = _pageLeftImageSource;
			_pageLeftImage.MouseLeftButtonUp += _pageLeftImage_MouseLeftButtonUp;
			_pageLeftImage.VerticalAlignment = VerticalAlignment.Stretch;

			_pageLayout.Children.Add(_pageLeftImage);

			_pageLabel = new Label();

			_pageLayout.Children.Add(_pageLabel);

			if (_pageRightImageSource == null)
			{
				_pageRightImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/PELLERIX.Controls;component/res/right.png", UriKind.Relative));
			}

			_pageRightImage = new Image();
			_pageRightImage.SetBinding(Image.WidthProperty, new Binding("ExpanderSize") { Source = _parent });
			_pageRightImage.SetBinding(Image.HeightProperty, new Binding("ExpanderSize") { Source = _parent });
			_pageRightImage.Source = _pageRightImageSource;
			_pageRightImage.MouseLeftButtonUp += _pageRightImage_MouseLeftButtonUp;
			_pageRightImage.VerticalAlignment = VerticalAlignment.Stretch;

			_pageLayout.Children.Add(_pageRightImage);

			_headerSeparator = new Rectangle();
			_headerSeparator.VerticalAlignment = VerticalAlignment.Bottom;
			_headerSeparator.Fill = System.Windows.Media.Brushes.White;
			_headerSeparator.Height = 1;
			_headerSeparator.HorizontalAlignment = HorizontalAlignment.Stretch;

			_contentGrid.Children.Add(_headerSeparator);

			Grid.SetColumn(_headerSeparator, 1);

			_itemsGrid = new Grid();
			_itemsGrid.HorizontalAlignment = HorizontalAlignment.Left;
			// Collapsing the section hides the tile grid; the tiles remain in the grid and in
			// _items.
			_itemsGrid.SetBinding(UIElement.VisibilityProperty, new Binding("Expanded") { Source = this, Converter = new BooleanToVisibilityConverter() });

			_contentGrid.Children.Add(_itemsGrid);

			Grid.SetRow(_itemsGrid, 1);
			Grid.SetColumn(_itemsGrid, 1);

			Content = _contentGrid;

			MouseLeftButtonUp += TileListSection_MouseLeftButtonUp;
			DataContextChanged += TileListSection_DataContextChanged;

			// OneWayToSource pushes each Expanded change into the data item's member named by the
			// parent, but never reads that member back into the control.
			SetBinding(TileListSection.ExpandedProperty, new Binding(_parent.ExpandedMember) { Mode = BindingMode.OneWayToSource });
		}

		/// <summary>
		/// MouseLeftButtonUp bubbles, so a click on any icon inside the section also reaches here
		/// and selects the section.
		/// </summary>
		private void TileListSection_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Selected = true;
		}

		private void TileListSection_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Before the first layout ActualWidth is 0 and BuildSection returns at once; the tiles
			// then appear on the next arrange pass.
			BuildSection(ActualWidth);
		}

		private void _pageRightImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (DataContext == null)
			{
				return;
			}

			try
			{
                Type type = DataContext.GetType();

                int pageCount = 0;

                // Without an ItemPageCount member, pageCount stays 0 and the page never advances.
                var prop = type.GetRuntimeProperty("ItemPageCount");

                if (prop != null)
				{
					pageCount = (int)prop.GetValue(DataContext);
				}

				prop = type.GetRuntimeProperty("ItemPageNum");

				if (prop != null)
				{
					int pageNum = (int)prop.GetValue(DataContext);

					// The last page index is pageCount - 1; with 3 pages, page 2 stays at 2.
					if (pageNum < pageCount - 1)
					{
						prop.SetValue(DataContext, pageNum + 1);

						BuildSection(ActualWidth);
					}
				}
			}
			catch (Exception)
			{

			}
		}

		private void _pageLeftImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (DataContext == null)
			{
				return;
			}

			try
			{
				var prop = DataContext.GetType().GetRuntimeProperty("ItemPageNum");

				if (prop != null)
				{
					int pageNum = (int)prop.GetValue(DataContext);

					if (pageNum > 0)
					{
						prop.SetValue(DataContext, pageNum - 1);

						BuildSection(ActualWidth);
					}
				}
			}
			catch (Exception)
			{

			}
		}

		private void _imploderImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Expanded = false;
		}

		private void _expanderImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Expanded = true;
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<TileListItem> Items
		{
			get
			{
				return _items;
			}
		}

		public bool ShowExpander
		{
			get { return (bool)GetValue(ShowExpanderProperty); }
			set { SetValue(ShowExpanderProperty, value); }
		}

		public bool ShowImploder
		{
			get { return (bool)GetValue(ShowImploderProperty); }
			set { SetValue(ShowImploderProperty, value); }
		}

		public bool Expanded
		{
			get { return (bool)GetValue(ExpandedProperty); }
			set { SetValue(ExpandedProperty, value); }
		}

		/// <summary>
		/// Called from the Expanded change callback; since the defaults are Expanded true,
		/// ShowImploder true and ShowExpander false, the icons already match before the first
		/// change.
		/// </summary>
		private void UpdateExpandedState()
		{
			ShowExpander = !Expanded;
			ShowImploder = Expanded;
		}

		/// <summary>
		/// Number of tile rows after the last BuildSection; it is at least 1, even when there are
		/// no tiles.
		/// </summary>
		internal int RowCount
		{
			get;
			set;
		}

		/// <summary>
		/// Does nothing without data or a positive width; any failure inside is dropped and leaves
		/// the layout as the last successful pass left it.
		/// </summary>
		internal void BuildSection(double nwidth)
		{

			if(DataContext == null || nwidth <= 0)
			{
				return;
			}

			try
			{
				RowCount = 0;

				var type = DataContext.GetType();

				var prop = type.GetRuntimeProperty(_parent.ChildrenMember);

				if(prop != null)
				{
					object children = prop.GetValue(DataContext);

					if(children is IEnumerable)
					{
						var childrenAsArray = (IEnumerable)children;

						//first create all new items

						int childCounter = 0;

						// Existing tile controls get the new child as DataContext, so a rebuild
						// creates controls only for children beyond the current count.
						foreach(var child in childrenAsArray)
						{
							if(childCounter < _items.Count)
							{
								_items[childCounter].DataContext = child;
							}
							else
							{
								var newItem = new TileListItem(_parent, this);

								newItem.DataContext = child;

								_items.Add(newItem);

								_itemsGrid.Children.Add(newItem);
							}
							
							childCounter++;
						}

						//remove extra items
						for(int i = _items.Count - 1; i >= childCounter; i--)
						{
							// Removes from the end back to childCounter, so the indices still to
							// be removed do not shift.
							_itemsGrid.Children.Remove(_items[i]);

							_items.RemoveAt(i);
						}

						//determine visible columns and rows
						int columns = (int)Math.Floor((nwidth - _parent.ExpanderSize) / (_parent.TileWidth + _parent.TileSpacing));

						childCounter = 0;

						_itemsGrid.ColumnDefinitions.Clear();

						for(int i = 0; i < columns; i++)
						{
							_itemsGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
						}

						_itemsGrid.RowDefinitions.Clear();

						// Adds Count / columns + 1 auto rows; 10 tiles in 4 columns give rows 0 to
						// 2.
						for (int i = 0; i <= _items.Count / columns; i++)
						{
							_itemsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
						}

						//now arrange children
						for(int i = 0; i < _items.Count; i++)
						{
							// Tiles fill rows left to right; with 4 columns, tile 9 lands at row
							// 2, column 1.
							int row = i / columns;
							int column = i % columns;

							Grid.SetRow(_items[i], row);
							Grid.SetColumn(_items[i], column);

							// Tracks the highest row index used, so 10 tiles in 4 columns leave
							// RowCount at 2 before the increment below makes it 3.
							if(row > RowCount)
							{
								RowCount = row;
							}
						}
					}
				}

				//row count is based on 0 here
				RowCount++;


				//update page
				int pageNum = 0;
				int pageCount = 0;

				prop = type.GetRuntimeProperty("ItemPageNum");

				if(prop != null)
				{
					pageNum = (int)prop.GetValue(DataContext);
				}

				prop = type.GetRuntimeProperty("ItemPageCount");

				if(prop != null)
				{
					pageCount = (int)prop.GetValue(DataContext);
				}

				// Shows a 1-based page number, e.g. ItemPageNum 0 and ItemPageCount 3 give "1 /
				// 3"; missing members count as 0.
				_pageLabel.Content = string.Format("{0} / {1}", pageNum + 1, pageCount);
			}
			catch(Exception)
			{
			}
			
		}


		/// <summary>
		/// Each arrange pass rebuilds the tiles for the width just arranged, so resizing the
		/// section rewraps the columns.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Size retval = base.ArrangeOverride(arrangeBounds);

			BuildSection(retval.Width);

			return retval;
		}

		internal void Remove()
		{
			// Detaches this section from the parent's layout panel; its tiles and data stay in
			// this object.
			_parent.ContentLayout.Children.Remove(this);
		}

		/// <summary>
		/// Reads the Grid row and column set on the tile by the last BuildSection.
		/// </summary>
		internal void GetItemPosition(TileListItem item, out int row, out int column)
		{
			row = Grid.GetRow(item);
			column = Grid.GetColumn(item);
		}


		public bool Selected
		{
			get { return (bool)GetValue(SelectedProperty); }
			set { SetValue(SelectedProperty, value); }
		}
	}
}
