/*
 * Displays a hierarchical item source as a flat, scrollable list of rows under a column header,
 * and creates row controls only for the items that fall inside the visible area. UpdateContent is
 * the central step. It walks ItemsSource depth first, descending only into expanded items, and
 * caches the resulting items with their measured heights and top offsets. It then lays out the
 * rows that intersect the scrollbar's window and collapses the rest. Item state (expanded,
 * selected, indent level, parent, children) is read and written by reflection, using property
 * names held in string dependency properties. Scrolling, touch, keys, column changes and
 * collection changes all end in UpdateContent, and the internalChange flag stops it, and the
 * SelectedItem callback, from re-entering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PELLERIX.Controls
{
	public class VirtualTreeView : ContentControl
	{
		/// <summary>
		/// Signature of SelectedItemChanged; item is the newly selected object, which is null when
		/// the selection is cleared.
		/// </summary>
		public delegate void SelectedItemChangedHandler(object sender, object item);

		/// <summary>
		/// Per-finger drag state, matched to touch events by the touch device id.
		/// </summary>
		private class TouchPointTracking
		{
			/// <summary>
			/// Touch device id; OnTouchDown reuses an existing entry with the same id, so each id
			/// appears at most once in _touchPoints.
			/// </summary>
			public int ID { get; set; }
			public Point StartPosition { get; set; }
			public Point LastPosition { get; set; }
			/// <summary>
			/// Offset from the start point to the latest point, as start minus last. The start point
			/// is reset to the latest point each time the drag scrolls the list.
			/// </summary>
			public Point PositionDiff { get { return new Point(StartPosition.X - LastPosition.X, StartPosition.Y - LastPosition.Y); } }
		}

		/// <summary>
		/// Pool of row controls, in the same order as contentPanel's children. After UpdateContent,
		/// entry k shows the k-th item that intersects the viewport, and entries past that count
		/// are collapsed. The pool only grows; it is emptied when columns change or the visible
		/// list is empty.
		/// </summary>
		private List<VirtualTreeViewLine> _contentLines = new List<VirtualTreeViewLine>();
		/// <summary>
		/// Fingers in the order they touched down; only the entry at index 0 scrolls the list in
		/// OnTouchMove.
		/// </summary>
		private List<TouchPointTracking> _touchPoints = new List<TouchPointTracking>();
		private Grid contentGrid;
		private ScrollBar vScroller;
		private StackPanel contentPanel;
		private VirtualTreeViewHeader header;
		private Border _headerSeparator;

		/// <summary>
		/// Horizontal indent per IntendLevel step in device-independent pixels; an item at level 3
		/// is indented 3 * 16 = 48.
		/// </summary>
		public const double IntendWidth = 16;

		/// <summary>
		/// Builds the visual tree in code and hooks the scrollbar. It then assigns an empty Columns
		/// collection, whose property callback subscribes to it and runs the first UpdateContent.
		/// </summary>
		public VirtualTreeView()
		{
			// Focusable so that the Focus call in OnMouseDown succeeds and the control receives
			// the key events handled in OnKeyDown.
			Focusable = true;

			// A non-null transparent background lets mouse and touch input hit the empty areas of
			// the control, not only its rows.
			Background = Brushes.Transparent;

			contentGrid = new Grid();
			// Column 0 takes the remaining width for header and rows; column 1 sizes itself to the
			// scrollbar.
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			// Row 0 holds the header and is at least 25 high; row 1 gets the remaining height for
			// the rows and the scrollbar.
			contentGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto, MinHeight = 25 });
			contentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

			header = new VirtualTreeViewHeader(this);
			header.SetBinding(Control.BackgroundProperty, new Binding("HeaderBackground") { Source = this });
			contentGrid.Children.Add(header);
			// The separator shares row 0 and column 0 with the header and draws only a 1-pixel
			// bottom border, so it appears as a line under the header.
			_headerSeparator = new Border();
			_headerSeparator.SetBinding(Border.BorderBrushProperty, new Binding("HeaderSeparatorBrush") { Source = this });
			_headerSeparator.SetBinding(Border.VisibilityProperty, new Binding("HeaderSeparator") { Source = this, Converter = new BooleanToVisibilityConverter() });
			_headerSeparator.VerticalAlignment = VerticalAlignment.Bottom;
			_headerSeparator.BorderThickness = new Thickness(0, 0, 0, 1);
			contentGrid.Children.Add(_headerSeparator);

			contentPanel = new StackPanel();
			contentPanel.Orientation = Orientation.Vertical;
			contentGrid.Children.Add(contentPanel);
			Grid.SetRow(contentPanel, 1);

			// The scrollbar's Value is a pixel offset into the total height of all listed items,
			// measured from the top of the first one. These step sizes are only initial values;
			// UpdateContent replaces them once it has drawn rows.
			vScroller = new ScrollBar();
			vScroller.SmallChange = 25;
			vScroller.LargeChange = 100;

			contentGrid.Children.Add(vScroller);
			Grid.SetColumn(vScroller, 1);
			Grid.SetRow(vScroller, 1);

			Content = contentGrid;

			// Marks the header and rows for a full rebuild on the next UpdateContent.
			_columnsChanged = true;

			Columns = new ObservableCollection<VirtualTreeViewColumn>();

			// Each scrollbar drag or click redraws the rows at the new offset.
			vScroller.Scroll += vScroller_Scroll;
		}

		private void vScroller_Scroll(object sender, ScrollEventArgs e)
		{
			UpdateContent();
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// Moves the offset by the wheel delta in pixels: a delta of +120 (wheel turned away
			// from the user) lowers Value by 120, which shows rows nearer the top. The scrollbar
			// keeps Value within Minimum and Maximum.
			vScroller.Value -= e.Delta;

			UpdateContent();
		}

		protected override void OnTouchDown(TouchEventArgs e)
		{
			base.OnTouchDown(e);

			// Positions are taken relative to this control, so all drag offsets share one
			// coordinate space.
			TouchPoint touchPoint = e.GetTouchPoint(this);
			TouchPointTracking tp = null;

			bool foundPoint = false;
			// A touch device id that is already tracked reuses its entry instead of adding a
			// duplicate.
			for (int i = 0; i < _touchPoints.Count; i++)
			{
				if (_touchPoints[i].ID == touchPoint.TouchDevice.Id)
				{
					foundPoint = true;

					tp = _touchPoints[i];
					break;
				}
			}

			if (!foundPoint)
			{
				tp = new TouchPointTracking();
				_touchPoints.Add(tp);
			}

			// Start and last positions are both set to the touch point, so the first move scrolls
			// only by the distance travelled after touch down.
			tp.ID = touchPoint.TouchDevice.Id;
			tp.StartPosition = touchPoint.Position;
			tp.LastPosition = touchPoint.Position;

			e.Handled = true;

			// Capturing the device keeps its move and up events coming to this control after the
			// finger leaves its bounds.
			CaptureTouch(e.TouchDevice);
		}

		protected override void OnTouchMove(TouchEventArgs e)
		{
			base.OnTouchMove(e);

			TouchPoint touchPoint = e.GetTouchPoint(this);
			// Only the moving finger's latest position is updated; other fingers keep their last
			// known positions.
			for (int i = 0; i < _touchPoints.Count; i++)
			{
				if (_touchPoints[i].ID == touchPoint.TouchDevice.Id)
				{
					_touchPoints[i].LastPosition = touchPoint.Position;
				}
			}

			// Only the first tracked finger scrolls the list. Each move scrolls by its vertical drag
			// since the previous move.
			if (_touchPoints.Count >= 1)
			{
				TouchPointTracking touchPointTracking = _touchPoints[0];
				// Example: the first finger started at Y=200 and is now at Y=180, so
				// PositionDiff.Y is 20 and Value falls by 20. Moving the start point to the last
				// point makes each move scroll only by its own delta.
				vScroller.Value -= touchPointTracking.PositionDiff.Y;
				touchPointTracking.StartPosition = touchPointTracking.LastPosition;

				UpdateContent();
			}

			e.Handled = true;
		}

		protected override void OnTouchUp(TouchEventArgs e)
		{
			base.OnTouchUp(e);

			TouchPoint touchPoint = e.GetTouchPoint(this);

			// Releases this finger's capture before its entry is removed.
			ReleaseTouchCapture(e.TouchDevice);

			// Removing the first entry hands scrolling to the next tracked finger, which is now at
			// index 0.
			for (int i = 0; i < _touchPoints.Count; i++)
			{
				if (_touchPoints[i].ID == touchPoint.TouchDevice.Id)
				{
					_touchPoints.RemoveAt(i);

					break;
				}

			}

			// Once no finger is tracked, any touch capture this control still holds is dropped.
			if (_touchPoints.Count == 0)
			{
				ReleaseAllTouchCaptures();
			}

			e.Handled = true;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			// Takes keyboard focus on any mouse button, so arrow, page, Home and End keys reach
			// OnKeyDown.
			Focus();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Navigation runs only when at least one item is listed; with an empty cache every key
			// goes to the base handler.
			if (itemsCache.Count > 0)
			{
				if (e.Key == Key.Up)
				{
					// With nothing selected, Up and Down both select the first listed item and
					// scroll to the top.
					if (SelectedItem == null)
					{
						SelectedItem = itemsCache[0].Item;
						vScroller.Value = 0;

						UpdateContent();
					}
					else
					{
						// pos is -1 when the selected item is not in the listed items, for example
						// when it sits under a collapsed parent; Up then does nothing.
						int pos = IndexOfCachedItem(SelectedItem);

						if (pos > 0)
						{
							SelectedItem = itemsCache[pos - 1].Item;
							// Brings the newly selected row into view. A row that starts above the
							// viewport is aligned to its top; a row that ends below it is aligned
							// to its bottom. Example: Top 480, Bottom 500, Value 200 and
							// ViewportSize 250 give 500 > 450, so Value becomes 250.
							if (itemsCache[pos - 1].Top < vScroller.Value)
							{
								vScroller.Value = itemsCache[pos - 1].Top;
								UpdateContent();
							}
							else if (itemsCache[pos - 1].Bottom > vScroller.Value + vScroller.ViewportSize)
							{
								vScroller.Value = itemsCache[pos - 1].Bottom - vScroller.ViewportSize;
								UpdateContent();
							}
						}
					}

					e.Handled = true;
				}	
				else if (e.Key == Key.Down)
				{
					if (SelectedItem == null)
					{
						SelectedItem = itemsCache[0].Item;
						vScroller.Value = 0;

						UpdateContent();
					}
					else
					{
						int pos = IndexOfCachedItem(SelectedItem);

						// The bounds check stops Down at the last item and ignores a selection
						// that is not in the listed items.
						if (pos < itemsCache.Count - 1 && pos >= 0)
						{
							SelectedItem = itemsCache[pos + 1].Item;
							if (itemsCache[pos + 1].Bottom > vScroller.Value + vScroller.ViewportSize)
							{
								vScroller.Value = itemsCache[pos + 1].Bottom - vScroller.ViewportSize;
								UpdateContent();
							}
							else if (itemsCache[pos + 1].Top < vScroller.Value)
							{
								vScroller.Value = itemsCache[pos + 1].Top;
								UpdateContent();
							}
						}
					}

					e.Handled = true;
				}
				else if (e.Key == Key.End)
				{
					// End jumps to the scrollbar's Maximum, which UpdateContent sets so that 30
					// pixels of empty space remain below the last row.
					vScroller.Value = vScroller.Maximum;
					UpdateContent();

					e.Handled = true;
				}
				else if (e.Key == Key.PageDown)
				{
					// Page Down moves by one viewport height. Example: Value 600, ViewportSize 300
					// and Maximum 730 give 900 > 730, so Value becomes 730.
					if (vScroller.Value + vScroller.ViewportSize > vScroller.Maximum)
					{
						vScroller.Value = vScroller.Maximum;
					}
					else
					{
						vScroller.Value = vScroller.Value + vScroller.ViewportSize;
					}
					UpdateContent();

					e.Handled = true;
				}
				else if (e.Key == Key.PageUp)
				{
					// Page Up mirrors Page Down and stops at 0.
					if (vScroller.Value - vScroller.ViewportSize < 0)
					{
						vScroller.Value = 0;
					}
					else
					{
						vScroller.Value = vScroller.Value - vScroller.ViewportSize;
					}
					UpdateContent();

					e.Handled = true;
				}
				else if (e.Key == Key.Home)
				{
					vScroller.Value = 0;
					UpdateContent();

					e.Handled = true;
				}
				else if (e.Key == Key.Left)
				{
					// Left first collapses an expanded parent. On a leaf or a collapsed item, it
					// moves the selection to the parent returned through ParentMember.
					if (GetHasChildren(SelectedItem) && GetExpandedState(SelectedItem))
					{
						SetExpandedState(SelectedItem, false);
						UpdateContent();
					}
					else
					{
						// A null parent leaves the selection unchanged; this happens for a
						// top-level item or when the ParentMember property is missing.
						object parentNode = GetParentNode(SelectedItem);
						if (parentNode != null)
						{
							SelectedItem = parentNode;
							int pos = IndexOfCachedItem(SelectedItem);

							if (pos > 0)
							{
								if (itemsCache[pos].Top < vScroller.Value ||
									itemsCache[pos].Bottom > vScroller.Value + vScroller.ViewportSize)
								{
									vScroller.Value = itemsCache[pos - 1].Top;
									UpdateContent();
								}
							}
						}
					}

					e.Handled = true;
				}
				else if (e.Key == Key.Right)
				{
					// Right only expands the item and does not move the selection into its
					// children; items whose HasChildren is false stay as they are.
					if (GetHasChildren(SelectedItem) && !GetExpandedState(SelectedItem))
					{
						SetExpandedState(SelectedItem, true);
						UpdateContent();
					}

					e.Handled = true;
				}
				else
				{
					// Any other key goes to ContentControl's default handling and is not marked
					// handled here.
					base.OnKeyDown(e);
				}
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// A new size changes the viewport height, so the visible rows and the scrollbar range
			// are recomputed.
			UpdateContent();
		}

		/// <summary>
		/// A change inside one column rebuilds the header and every row, not just the affected
		/// cells.
		/// </summary>
		private void c_ColumnChanged(object sender, EventArgs e)
		{
			_columnsChanged = true;
			UpdateContent();
		}

		/// <summary>
		/// Keeps ColumnChanged subscriptions matched to the collection's members: removed columns
		/// are unhooked and added ones hooked before the rebuild.
		/// </summary>
		private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (VirtualTreeViewColumn c in e.OldItems)
				{
					c.ColumnChanged -= c_ColumnChanged;
				}
			}

			if (e.NewItems != null)
			{
				foreach (VirtualTreeViewColumn c in e.NewItems)
				{
					c.ColumnChanged += c_ColumnChanged;
				}
			}

			_columnsChanged = true;

			UpdateContent();
		}

		/// <summary>
		/// Replacing the Columns collection moves both the collection subscription and each
		/// column's ColumnChanged subscription from the old collection to the new one, then
		/// rebuilds header and rows. A null collection leaves no columns, so the header becomes
		/// empty.
		/// </summary>
		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register("Columns", typeof(ObservableCollection<VirtualTreeViewColumn>), typeof(VirtualTreeView), new PropertyMetadata(null, new PropertyChangedCallback(delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
																																					  {
																																						  VirtualTreeView treeView = o as VirtualTreeView;

																																						  if (e.OldValue != null)
																																						  {
																																							  foreach (VirtualTreeViewColumn c in e.OldValue as IEnumerable)
																																							  {
																																								  c.ColumnChanged -= treeView.c_ColumnChanged;
																																							  }

																																							  (e.OldValue as INotifyCollectionChanged).CollectionChanged -= treeView.Columns_CollectionChanged;
																																						  }

																																						  if (treeView.Columns != null)
																																						  {
																																							  treeView.Columns.CollectionChanged += treeView.Columns_CollectionChanged;

																																							  foreach (VirtualTreeViewColumn c in treeView.Columns)
																																							  {
																																								  c.ColumnChanged += treeView.c_ColumnChanged;
																																							  }
																																						  }

																																						  treeView._columnsChanged = true;
																																						  treeView.UpdateContent();
																																					  })));

		public ObservableCollection<VirtualTreeViewColumn> Columns
		{
			get { return (ObservableCollection<VirtualTreeViewColumn>)GetValue(ColumnsProperty); }
			set { SetValue(ColumnsProperty, value); }
		}

		/// <summary>
		/// Replacing ItemsSource moves the change subscription to the new source when it raises
		/// collection notifications. A plain IEnumerable is read again only when UpdateContent runs
		/// for another reason.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(VirtualTreeView), new PropertyMetadata(null, new PropertyChangedCallback(delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
																																				  {
																																					  VirtualTreeView treeView = o as VirtualTreeView;

																																					  if (e.OldValue != null && e.OldValue is INotifyCollectionChanged)
																																					  {
																																						  (e.OldValue as INotifyCollectionChanged).CollectionChanged -= treeView.TreeView_CollectionChanged;
																																					  }

																																					  if (treeView.ItemsSource is INotifyCollectionChanged)
																																					  {
																																						  (treeView.ItemsSource as INotifyCollectionChanged).CollectionChanged += treeView.TreeView_CollectionChanged;
																																					  }

																																					  // Clearing the cache forces a full remeasure,
																																					  // because a non-empty new source then differs in
																																					  // count. If the new source is empty, both counts are
																																					  // 0, and UpdateContent's empty-cache branch removes
																																					  // the old rows.
																																					  treeView.itemsCache.Clear();

																																					  treeView.UpdateContent();
																																				  })));

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Each reflection helper looks up the named property on the item's runtime type on every
		/// call. A null item, a missing property, or any exception while reading (for example a
		/// value that is not a bool) yields the default value instead of an error.
		/// </summary>
		internal bool GetExpandedState(object item)
		{
			if (item == null) return false;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(ExpandedMember);

				if (pi != null)
				{
					return (bool)pi.GetValue(item, null);
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Writes through the same reflection lookup. A missing or read-only property, or any
		/// exception while setting, leaves the item unchanged without reporting anything.
		/// </summary>
		internal void SetSelectedState(object item, bool state)
		{
			if (item == null) return;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(SelectedMember);

				if (pi != null)
				{
					pi.SetValue(item, state, null);
				}
			}
			catch (Exception)
			{
			}
		}

		internal bool GetSelectedState(object item)
		{
			if (item == null) return false;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(SelectedMember);

				if (pi != null)
				{
					return (bool)pi.GetValue(item, null);
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		internal void SetExpandedState(object item, bool state)
		{
			if (item == null) return;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(ExpandedMember);

				if (pi != null)
				{
					pi.SetValue(item, state, null);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Callers multiply the level by IntendWidth; a value that does not unbox as an int yields
		/// 0.
		/// </summary>
		internal int GetIntendLevel(object item)
		{
			if (item == null) return 0;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(IntendLevelMember);

				if (pi != null)
				{
					return (int)pi.GetValue(item, null);
				}
			}
			catch (Exception)
			{
			}

			return 0;
		}

		/// <summary>
		/// The Left and Right keys use this flag, not the children collection, to decide whether an
		/// item can expand or collapse.
		/// </summary>
		internal bool GetHasChildren(object item)
		{
			if (item == null) return false;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(HasChildrenMember);

				if (pi != null)
				{
					return (bool)pi.GetValue(item, null);
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Used by the Left key to move the selection upward.
		/// </summary>
		internal object GetParentNode(object item)
		{
			if (item == null) return null;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(ParentMember);

				if (pi != null)
				{
					return pi.GetValue(item, null);
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// A null result makes the callers treat the item as a leaf, even when it is marked
		/// expanded.
		/// </summary>
		private IEnumerable GetChildren(object item)
		{
			if (item == null) return null;

			try
			{
				PropertyInfo pi = item.GetType().GetProperty(ChildrenMember);

				if (pi != null)
				{
					return (IEnumerable)pi.GetValue(item, null);
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Appends items in depth-first preorder: each item, then its expanded descendants, then
		/// its next sibling. Example: top-level A (expanded, with children A1 and A2) and B give A,
		/// A1, A2, B. A null root means the top level of ItemsSource.
		/// </summary>
		private void GetVisibleItems(ref List<CachedItem> items, object root)
		{
			if (ItemsSource == null) return;

			if (root == null)
			{
				foreach (object item in ItemsSource)
				{
					items.Add(CachedItem.Create(item));

					// The children of a collapsed item are never enumerated.
					if (GetExpandedState(item)) GetVisibleItems(ref items, item);
				}
			}
			else
			{
				foreach (object item in GetChildren(root) ?? Array.Empty<object>())
				{
					items.Add(CachedItem.Create(item));

					if (GetExpandedState(item)) GetVisibleItems(ref items, item);
				}
			}
		}

		/// <summary>
		/// Counts the same items GetVisibleItems would list, without building the list; for the A,
		/// A1, A2, B example it returns 4.
		/// </summary>
		internal int CountVisibleItems(object root)
		{
			int ret = 0;

			if (ItemsSource == null) return 0;

			if (root == null)
			{
				foreach (object item in ItemsSource)
				{
					if (GetExpandedState(item)) ret += CountVisibleItems(item);

					ret++;
				}
			}
			else
			{
				foreach (object item in GetChildren(root) ?? Array.Empty<object>())
				{
					if (GetExpandedState(item)) ret += CountVisibleItems(item);

					ret++;
				}
			}

			return ret;
		}

		/// <summary>
		/// Recreates one header item per column in collection order; UpdateContent calls it only
		/// when _columnsChanged is set.
		/// </summary>
		private void BuildHeader()
		{
			header.Items.Clear();

			if (Columns != null)
			{
				foreach (VirtualTreeViewColumn c in Columns)
				{
					// Each column receives the tree's DataContext as it is at rebuild time; this
					// copy is made again only when the header is rebuilt.
					c.DataContext = DataContext;
					header.Items.Add(new VirtualTreeViewHeaderItem(c, header));
				}
			}
		}

		/// <summary>
		/// Only the top-level ItemsSource collection is subscribed to this handler; child
		/// collections are not.
		/// </summary>
		private void TreeView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateContent();
		}

		/// <summary>
		/// One entry of the flat list of listed items. It is a struct, so list elements are copies:
		/// code that changes Height or Top must write the copy back with itemsCache[i] = value.
		/// </summary>
		struct CachedItem
		{
			public object Item { get; set; }
			public double Height { get; set; }
			public double Top { get; set; }
			public double Bottom { get { return Top + Height; } }

			public static CachedItem Create(object item)
			{
				// NaN marks height and top as not yet measured; when the list changes,
				// UpdateContent fills both fields before placing any row.
				return new CachedItem() { Item = item, Height = double.NaN, Top = double.NaN };
			}
		}

		/// <summary>
		/// Re-entrancy guard shared with the SelectedItem callback: while it is set, UpdateContent
		/// returns at once and the callback skips all its work.
		/// </summary>
		internal bool internalChange = false;
		/// <summary>
		/// Flat list of the items currently listed, in display order, with each item's measured
		/// height and top offset.
		/// </summary>
		private List<CachedItem> itemsCache = new List<CachedItem>();
		/// <summary>
		/// Set by column changes. The next UpdateContent then drops all rows, rebuilds the header,
		/// remeasures every item and clears the flag.
		/// </summary>
		private bool _columnsChanged;

		/// <summary>
		/// Linear search using object ==, which compares references; returns -1 when the item is
		/// not listed.
		/// </summary>
		private int IndexOfCachedItem(object item)
		{
			for (int i = 0; i < itemsCache.Count; i++)
			{
				if (itemsCache[i].Item == item)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Works in three phases. First, it rebuilds the flat list and measures every item when the
		/// list or the columns changed. Next, it realizes and remeasures the rows that intersect
		/// the viewport. Last, it recomputes all top offsets and the scrollbar range.
		/// </summary>
		public void UpdateContent()
		{
			// Returns at once while another UpdateContent or the SelectedItem callback is in
			// progress.
			if (internalChange) return;
			internalChange = true;

			List<CachedItem> newItems = new List<CachedItem>();

			GetVisibleItems(ref newItems, null);

			bool itemsChanged = false;

			// The list counts as changed when the columns changed, the count differs, or any
			// position holds a different object. An identical list keeps the old cache with its
			// measured heights.
			if (newItems.Count != itemsCache.Count || _columnsChanged)
			{
				itemsChanged = true;
			}
			else
			{
				for (int i = 0; i < itemsCache.Count; i++)
				{
					if (itemsCache[i].Item != newItems[i].Item)
					{
						itemsChanged = true;
						break;
					}
				}
			}

			if (itemsChanged)
			{
				itemsCache = newItems;
			}

			// A column change throws away every row control, so the rows created below are built
			// against the new columns, and rebuilds the header. An empty list also drops the rows.
			if (_columnsChanged)
			{
				contentPanel.Children.Clear();
				_contentLines.Clear();
				BuildHeader();
			}
			else if (itemsCache.Count == 0)
			{
				contentPanel.Children.Clear();
				_contentLines.Clear();
			}

			_columnsChanged = false;

			if (!double.IsNaN(ActualHeight))
			{
				double newHeight = 0;

				// A single scratch row, never added to the panel, measures every item with
				// unlimited space. Example: heights 20, 20 and 30 give tops 0, 20 and 40 and a
				// total height of 70.
				if (itemsChanged)
				{
					VirtualTreeViewLine lineMeasure = new VirtualTreeViewLine(this);
					lineMeasure.BuildLine();

					for (int i = 0; i < itemsCache.Count; i++)
					{
						CachedItem item = itemsCache[i];

						lineMeasure.Item = item.Item;

						lineMeasure.UpdateExpandedState();
						lineMeasure.Intend = GetIntendLevel(itemsCache[i].Item) * IntendWidth;
						lineMeasure.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						item.Height = lineMeasure.DesiredSize.Height;
						item.Top = newHeight;
						newHeight += item.Height;

						// Writes the updated struct copy back into the list.
						itemsCache[i] = item;
					}
				}
				else if (itemsCache.Count > 0)
				{
					// With an unchanged list, the total height is the bottom of the last item from
					// the previous pass.
					newHeight = itemsCache[itemsCache.Count - 1].Bottom;
				}

				// offset is the top edge of the viewport in content pixels.
				double offset = vScroller.Value;
				int lineCount = 0;

				if (itemsCache.Count > 0)
				{
					for (int i = 0; i < itemsCache.Count; i++)
					{
						// An item is drawn when any part of it overlaps the window from offset to
						// offset + ViewportSize. Example: with offset 25 and ViewportSize 30, the
						// item spanning 0 to 20 is skipped, while the items spanning 20 to 40 and
						// 40 to 70 are drawn.
						if (itemsCache[i].Bottom > offset && itemsCache[i].Top < offset + vScroller.ViewportSize)
						{
							// The pool grows only when this pass needs more rows than it holds;
							// existing rows are reused for whatever items are visible now.
							if (lineCount >= _contentLines.Count)
							{
								VirtualTreeViewLine newLine = new VirtualTreeViewLine(this);
								newLine.Item = itemsCache[i].Item;
								newLine.BuildLine();
								_contentLines.Add(newLine);
								contentPanel.Children.Add(newLine);
							}

							// A reused row is made visible, given its new item, refreshed with
							// UpdateExpandedState and indented before it is remeasured.
							_contentLines[lineCount].Visibility = Visibility.Visible;
							_contentLines[lineCount].Item = itemsCache[i].Item;
							_contentLines[lineCount].UpdateExpandedState();
							_contentLines[lineCount].Intend = GetIntendLevel(itemsCache[i].Item) * IntendWidth;
							_contentLines[lineCount].Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
							CachedItem t = itemsCache[i];
							// The row's real height replaces the cached one, and every later item
							// is shifted by the difference, so the next overlap tests use current
							// positions. Example: if a row at top 20 measures 35 instead of 20,
							// the next item's top moves from 40 to 55.
							t.Height = _contentLines[lineCount].DesiredSize.Height;
							itemsCache[i] = t;
							double yOffset = t.Top + t.Height;
							for (int j = i + 1; j < itemsCache.Count; j++)
							{
								CachedItem tn = itemsCache[j];
								tn.Top = yOffset;
								itemsCache[j] = tn;
								yOffset += tn.Height;
							}
							lineCount++;
						}
					}

					// Recomputes every top from zero in one pass and leaves newHeight as the total
					// content height used for the scrollbar range.
					newHeight = 0;
					for (int i = 0; i < itemsCache.Count; i++)
					{
						CachedItem t = itemsCache[i];
						t.Top = newHeight;
						newHeight += t.Height;
						itemsCache[i] = t;
					}
				}

				// Rows beyond those used in this pass stay in the pool but are collapsed, so they
				// take no space in the stack panel.
				for (int i = lineCount; i < _contentLines.Count; i++)
				{
					_contentLines[i].Visibility = Visibility.Collapsed;
				}

				if (!double.IsNaN(ActualHeight) && !double.IsNaN(header.ActualHeight))
				{
					// The viewport is the control's height minus the header and one pixel, never
					// less than 1. Example: 400 - 25 - 1 = 374.
					vScroller.ViewportSize = Math.Max(ActualHeight - header.ActualHeight - 1, 1);
					if (lineCount > 0)
					{
						// A small step equals the average height of the drawn rows, and a large
						// step is five of them. Example: ViewportSize 300 with 12 drawn rows gives
						// 25 and 125. With no drawn rows, the previous values stay.
						vScroller.SmallChange = vScroller.ViewportSize / lineCount;
						vScroller.LargeChange = vScroller.SmallChange * 5;

					}
					// Example: content 1000 high with ViewportSize 300 gives Maximum 730. Content
					// shorter than the viewport gives a negative value, which the scrollbar raises
					// to its Minimum.
					vScroller.Maximum = newHeight + 30 - vScroller.ViewportSize;
				}
			}

			internalChange = false;
		}

		// SelectedBackground

		public static readonly DependencyProperty SelectedBackgroundProperty =
			DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x48, 0x81))));

		public Brush SelectedBackground
		{
			get { return (Brush)GetValue(SelectedBackgroundProperty); }
			set { SetValue(SelectedBackgroundProperty, value); }
		}

		// SelectedForegroundProperty

		public static readonly DependencyProperty SelectedForegroundProperty =
			DependencyProperty.Register("SelectedForeground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		public Brush SelectedForeground
		{
			get { return (Brush)GetValue(SelectedForegroundProperty); }
			set { SetValue(SelectedForegroundProperty, value); }
		}

		// MouseOverBackground

		public static readonly DependencyProperty MouseOverBackgroundProperty =
			DependencyProperty.Register("MouseOverBackground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xC8, 0x00, 0x48, 0x81))));

		public Brush MouseOverBackground
		{
			get { return (Brush)GetValue(MouseOverBackgroundProperty); }
			set { SetValue(MouseOverBackgroundProperty, value); }
		}

		// MouseOverForeground

		public static readonly DependencyProperty MouseOverForegroundProperty =
			DependencyProperty.Register("MouseOverForeground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		public Brush MouseOverForeground
		{
			get { return (Brush)GetValue(MouseOverForegroundProperty); }
			set { SetValue(MouseOverForegroundProperty, value); }
		}

		// HeaderBackground

		public static readonly DependencyProperty HeaderBackgroundProperty =
			DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.Transparent));

		/// <summary>
		/// Bound to the header's Background in the constructor, so a change shows without an
		/// UpdateContent.
		/// </summary>
		public Brush HeaderBackground
		{
			get { return (Brush)GetValue(HeaderBackgroundProperty); }
			set { SetValue(HeaderBackgroundProperty, value); }
		}


		// HeaderForeground

		public static readonly DependencyProperty HeaderForegroundProperty =
			DependencyProperty.Register("HeaderForeground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		public Brush HeaderForeground
		{
			get { return (Brush)GetValue(HeaderForegroundProperty); }
			set { SetValue(HeaderForegroundProperty, value); }
		}

		// HeaderSeparator

		public static readonly DependencyProperty HeaderSeparatorProperty =
			DependencyProperty.Register("HeaderSeparator", typeof(bool), typeof(VirtualTreeView), new PropertyMetadata(true));

		/// <summary>
		/// Drives the separator's Visibility through BooleanToVisibilityConverter; false collapses
		/// the line under the header.
		/// </summary>
		public bool HeaderSeparator
		{
			get { return (bool)GetValue(HeaderSeparatorProperty); }
			set { SetValue(HeaderSeparatorProperty, value); }
		}

		// HeaderSeparatorBrush

		public static readonly DependencyProperty HeaderSeparatorBrushProperty =
			DependencyProperty.Register("HeaderSeparatorBrush", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		/// <summary>
		/// Bound to the separator's border brush in the constructor.
		/// </summary>
		public Brush HeaderSeparatorBrush
		{
			get { return (Brush)GetValue(HeaderSeparatorBrushProperty); }
			set { SetValue(HeaderSeparatorBrushProperty, value); }
		}


		// FooterBackground

		public static readonly DependencyProperty FooterBackgroundProperty =
			DependencyProperty.Register("FooterBackground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.Transparent));

		public Brush FooterBackground
		{
			get { return (Brush)GetValue(FooterBackgroundProperty); }
			set { SetValue(FooterBackgroundProperty, value); }
		}


		// FooterForeground

		public static readonly DependencyProperty FooterForegroundProperty =
			DependencyProperty.Register("FooterForeground", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		public Brush FooterForeground
		{
			get { return (Brush)GetValue(FooterForegroundProperty); }
			set { SetValue(FooterForegroundProperty, value); }
		}

		// FooterSeparator

		public static readonly DependencyProperty FooterSeparatorProperty =
			DependencyProperty.Register("FooterSeparator", typeof(bool), typeof(VirtualTreeView), new PropertyMetadata(true));

		public bool FooterSeparator
		{
			get { return (bool)GetValue(FooterSeparatorProperty); }
			set { SetValue(FooterSeparatorProperty, value); }
		}

		// FooterSeparatorBrush

		public static readonly DependencyProperty FooterSeparatorBrushProperty =
			DependencyProperty.Register("FooterSeparatorBrush", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		public Brush FooterSeparatorBrush
		{
			get { return (Brush)GetValue(FooterSeparatorBrushProperty); }
			set { SetValue(FooterSeparatorBrushProperty, value); }
		}

		// FooterFontSize

		public static readonly DependencyProperty FooterFontSizeProperty =
			DependencyProperty.Register("FooterFontSize", typeof(double), typeof(VirtualTreeView), new PropertyMetadata((double)20));

		public double FooterFontSize
		{
			get { return (double)GetValue(FooterFontSizeProperty); }
			set { SetValue(FooterFontSizeProperty, value); }
		}

		// HeaderFontSize

		public static readonly DependencyProperty HeaderFontSizeProperty =
			DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(VirtualTreeView), new PropertyMetadata((double)20));

		public double HeaderFontSize
		{
			get { return (double)GetValue(HeaderFontSizeProperty); }
			set { SetValue(HeaderFontSizeProperty, value); }
		}

		// ContentFontSize

		public static readonly DependencyProperty ContentFontSizeProperty =
			DependencyProperty.Register("ContentFontSize", typeof(double), typeof(VirtualTreeView), new PropertyMetadata((double)15));

		public double ContentFontSize
		{
			get { return (double)GetValue(ContentFontSizeProperty); }
			set { SetValue(ContentFontSizeProperty, value); }
		}

		// HeaderFontWeight

		public static readonly DependencyProperty HeaderFontWeightProperty =
			DependencyProperty.Register("HeaderFontWeight", typeof(FontWeight), typeof(VirtualTreeView), new PropertyMetadata(FontWeights.Normal));

		public FontWeight HeaderFontWeight
		{
			get { return (FontWeight)GetValue(HeaderFontWeightProperty); }
			set { SetValue(HeaderFontWeightProperty, value); }
		}

		// FooterFontWeight

		public static readonly DependencyProperty FooterFontWeightProperty =
			DependencyProperty.Register("FooterFontWeight", typeof(FontWeight), typeof(VirtualTreeView), new PropertyMetadata(FontWeights.Normal));

		public FontWeight FooterFontWeight
		{
			get { return (FontWeight)GetValue(FooterFontWeightProperty); }
			set { SetValue(FooterFontWeightProperty, value); }
		}

		// RowSeparator

		public static readonly DependencyProperty RowSeparatorProperty =
			DependencyProperty.Register("RowSeparator", typeof(bool), typeof(VirtualTreeView), new PropertyMetadata(false));

		public bool RowSeparator
		{
			get { return (bool)GetValue(RowSeparatorProperty); }
			set { SetValue(RowSeparatorProperty, value); }
		}

		// RowSeparatorBrush

		public static readonly DependencyProperty RowSeparatorBrushProperty =
			DependencyProperty.Register("RowSeparatorBrush", typeof(Brush), typeof(VirtualTreeView), new PropertyMetadata(Brushes.White));

		public Brush RowSeparatorBrush
		{
			get { return (Brush)GetValue(RowSeparatorBrushProperty); }
			set { SetValue(RowSeparatorBrushProperty, value); }
		}

		// RowSpacing

		public static readonly DependencyProperty RowSpacingProperty =
			DependencyProperty.Register("RowSpacing", typeof(double), typeof(VirtualTreeView), new PropertyMetadata((double)0));

		public double RowSpacing
		{
			get { return (double)GetValue(RowSpacingProperty); }
			set { SetValue(RowSpacingProperty, value); }
		}

		// ChildrenMember

		public static readonly DependencyProperty ChildrenMemberProperty =
			DependencyProperty.Register("ChildrenMember", typeof(string), typeof(VirtualTreeView), new PropertyMetadata("Children"));

		/// <summary>
		/// Name of the property that returns an item's children as an IEnumerable. Like the other
		/// member-name properties, it has no change callback, so a new name is used only from the
		/// next UpdateContent.
		/// </summary>
		public string ChildrenMember
		{
			get { return (string)GetValue(ChildrenMemberProperty); }
			set { SetValue(ChildrenMemberProperty, value); }
		}

		// SelectedItem

		public static readonly DependencyProperty SelectedItemProperty =
			DependencyProperty.Register("SelectedItem", typeof(object), typeof(VirtualTreeView), new PropertyMetadata(null, new PropertyChangedCallback(delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
																																					   {
																																						   VirtualTreeView treeView = o as VirtualTreeView;

																																						   if (treeView != null)
																																						   {
																																							   // A change made while UpdateContent or this callback
																																							   // is running still stores the new value, but skips
																																							   // highlighting, scrolling and the event.
																																							   if (treeView.internalChange)
																																							   {
																																								   return;
																																							   }

																																							   treeView.internalChange = true;
																																							   bool foundItem = false;

																																							   // Only realized row controls can show the highlight.
																																							   // The old item's flag is always cleared. The new
																																							   // item's flag is written only when it has no drawn row.
																																							   foreach (VirtualTreeViewLine l in treeView._contentLines)
																																							   {
																																								   l.Selected = e.NewValue == l.Item;
																																								   if (e.NewValue == l.Item) foundItem = true;
																																							   }

																																							   treeView.SetSelectedState(e.OldValue, false);
																																							   if (!foundItem)
																																							   {
																																								   treeView.SetSelectedState(e.NewValue, true);
																																							   }

																																							   // Lowered while scrolling, so the UpdateContent calls
																																							   // below redraw the rows.
																																							   treeView.internalChange = false;
																																							   if (treeView.SelectedItem != null)
																																							   {
																																								   // Scrolls the new selection into view with the same
																																								   // rule as the Up and Down keys; a selection that is
																																								   // not listed (pos -1) causes no scroll.
																																								   int pos = treeView.IndexOfCachedItem(treeView.SelectedItem);
																																								   if (pos < treeView.itemsCache.Count && pos >= 0)
																																								   {
																																									   if (treeView.itemsCache[pos].Bottom > treeView.vScroller.Value + treeView.vScroller.ViewportSize)
																																									   {
																																										   treeView.vScroller.Value = treeView.itemsCache[pos].Bottom - treeView.vScroller.ViewportSize;
																																										   treeView.UpdateContent();
																																									   }
																																									   else if (treeView.itemsCache[pos].Top < treeView.vScroller.Value)
																																									   {
																																										   treeView.vScroller.Value = treeView.itemsCache[pos].Top;
																																										   treeView.UpdateContent();
																																									   }
																																								   }
																																							   }
																																							   treeView.internalChange = true;

																																							   // Raised while internalChange is set again, so
																																							   // UpdateContent calls made by handlers return
																																							   // without doing anything.
																																							   if (treeView.SelectedItemChanged != null)
																																							   {
																																								   treeView.SelectedItemChanged(treeView, e.NewValue);
																																							   }

																																							   treeView.internalChange = false;
																																						   }
																																					   })));

		/// <summary>
		/// Setting this from code, by binding or from the keys runs the callback above. The
		/// callback updates row highlights and the item's selected flag, scrolls, and raises
		/// SelectedItemChanged.
		/// </summary>
		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		/// <summary>
		/// Returns the item of the first pooled row that reports IsMouseOver, or null when the
		/// pointer is over no row.
		/// </summary>
		public object MouseOverItem
		{
			get
			{
				for (int i = 0; i < _contentLines.Count; i++)
				{
					if (_contentLines[i].IsMouseOver)
					{
						return _contentLines[i].Item;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Raised after each SelectedItem change that was not made during UpdateContent or another
		/// selection change, with the new item as its argument.
		/// </summary>
		public event SelectedItemChangedHandler SelectedItemChanged;

		// SelectedMember

		public static readonly DependencyProperty SelectedMemberProperty =
			DependencyProperty.Register("SelectedMember", typeof(string), typeof(VirtualTreeView), new PropertyMetadata("IsSelected"));

		/// <summary>
		/// Names the bool property that SetSelectedState writes when the selection changes, for
		/// items without a drawn row.
		/// </summary>
		public string SelectedMember
		{
			get { return (string)GetValue(SelectedMemberProperty); }
			set { SetValue(SelectedMemberProperty, value); }
		}

		// ExpandedMember

		public static readonly DependencyProperty ExpandedMemberProperty =
			DependencyProperty.Register("ExpandedMember", typeof(string), typeof(VirtualTreeView), new PropertyMetadata("IsExpanded"));

		/// <summary>
		/// Names the bool property that is read to decide whose children are listed and written by
		/// the Left and Right keys.
		/// </summary>
		public string ExpandedMember
		{
			get { return (string)GetValue(ExpandedMemberProperty); }
			set { SetValue(ExpandedMemberProperty, value); }
		}

		// IntendLevelMember

		public static readonly DependencyProperty IntendLevelMemberProperty =
			DependencyProperty.Register("IntendLevelMember", typeof(string), typeof(VirtualTreeView), new PropertyMetadata("IntendLevel"));

		/// <summary>
		/// Names the int property that gives an item's depth; it sets only the indent and does not
		/// affect which items are listed.
		/// </summary>
		public string IntendLevelMember
		{
			get { return (string)GetValue(IntendLevelMemberProperty); }
			set { SetValue(IntendLevelMemberProperty, value); }
		}

		// HasChildrenMember

		public static readonly DependencyProperty HasChildrenMemberProperty =
			DependencyProperty.Register("HasChildrenMember", typeof(string), typeof(VirtualTreeView), new PropertyMetadata("HasChildren"));

		/// <summary>
		/// Names the bool property that decides whether the keyboard may expand or collapse an
		/// item.
		/// </summary>
		public string HasChildrenMember
		{
			get { return (string)GetValue(HasChildrenMemberProperty); }
			set { SetValue(HasChildrenMemberProperty, value); }
		}

		// ParentMember

		public static readonly DependencyProperty ParentMemberProperty =
			DependencyProperty.Register("ParentMember", typeof(string), typeof(VirtualTreeView), new PropertyMetadata("ParentNode"));

		/// <summary>
		/// Names the property that returns an item's parent object, used by the Left key.
		/// </summary>
		public string ParentMember
		{
			get { return (string)GetValue(ParentMemberProperty); }
			set { SetValue(ParentMemberProperty, value); }
		}
	}
}
