/*
 * Builds a vertically scrolling stack of TileListSections, one for each item enumerated from
 * ItemsSource. Assigning ItemsSource, any change of a collection that implements
 * INotifyCollectionChanged, and a change of any setting except SelectedBackground all lead to
 * BuildSections, which drops every existing section before creating new ones. Sections call
 * SectionSelected so that only one of them stays selected, and they reach the shared StackPanel
 * through ContentLayout.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELLERIX.Controls
{
	/// <summary>
	/// Shows one TileListSection per group item of ItemsSource, stacked in ContentLayout. Sections
	/// read the settings in their constructor, so every change of ItemsSource, of its collection
	/// or of a setting builds the sections anew.
	/// </summary>
	public class TileListView : ContentControl
	{
		private StackPanel _contentLayout;
		/// <summary>
		/// The only list of the current sections; BuildSections relies on it to find the old
		/// sections again.
		/// </summary>
		private List<TileListSection> _sections;

		/// <summary>
		/// Shared change callback of the layout settings, so a new value rebuilds every section
		/// with it.
		/// </summary>
		private static void OnSettingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			(o as TileListView).BuildSections();
		}

		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TileListView), new PropertyMetadata(null, (o, e) =>
			{
				TileListView view = o as TileListView;

				// The old collection is unhooked before the new one is hooked, so a replaced
				// collection no longer triggers rebuilds of this view.
				if (e.OldValue is INotifyCollectionChanged)
				{
					(e.OldValue as INotifyCollectionChanged).CollectionChanged -= view.ItemsSource_CollectionChanged;
				}

				if (e.NewValue is INotifyCollectionChanged)
				{
					(e.NewValue as INotifyCollectionChanged).CollectionChanged += view.ItemsSource_CollectionChanged;
				}

				// Also runs when the new value is null, which leaves the view without sections.
				view.BuildSections();
			}));

		public static readonly DependencyProperty ExpanderSizeProperty =
			DependencyProperty.Register("ExpanderSize", typeof(double), typeof(TileListView), new PropertyMetadata(24.0, OnSettingChanged));

		public static readonly DependencyProperty SectionHeaderTemplateProperty =
			DependencyProperty.Register("SectionHeaderTemplate", typeof(DataTemplate), typeof(TileListView), new PropertyMetadata(null, OnSettingChanged));

		/// <summary>
		/// Has no change callback, so a new brush does not rebuild the sections.
		/// </summary>
		public static readonly DependencyProperty SelectedBackgroundProperty =
			DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(TileListView), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x48, 0x81))));

		public static readonly DependencyProperty ExpandedMemberProperty =
			DependencyProperty.Register("ExpandedMember", typeof(string), typeof(TileListView), new PropertyMetadata("IsExpanded", OnSettingChanged));

		public static readonly DependencyProperty ChildrenMemberProperty =
			DependencyProperty.Register("ChildrenMember", typeof(string), typeof(TileListView), new PropertyMetadata("Children", OnSettingChanged));

		public static readonly DependencyProperty TileWidthProperty =
			DependencyProperty.Register("TileWidth", typeof(double), typeof(TileListView), new PropertyMetadata(100.0, OnSettingChanged));

		public static readonly DependencyProperty TileSpacingProperty =
			DependencyProperty.Register("TileSpacing", typeof(double), typeof(TileListView), new PropertyMetadata(4.0, OnSettingChanged));

		public TileListView()
		{
			_sections = new List<TileListSection>();

			_contentLayout = new StackPanel();

			// With horizontal scrolling disabled, the StackPanel gets the viewer's width, and
			// BuildSections passes that width to each section.
			Content = new ScrollViewer() { Content = _contentLayout, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
		}

		private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			BuildSections();
		}

		private void BuildSections()
		{
			// Each old section gets Remove before the list forgets it.
			foreach (TileListSection section in _sections)
			{
				section.Remove();
			}

			_sections.Clear();

			// A null source leaves the view empty after the clearing above.
			if (ItemsSource == null)
			{
				return;
			}

			foreach (object group in ItemsSource)
			{
				// The section gets this view to read TileWidth, TileSpacing and the other settings
				// from.
				TileListSection section = new TileListSection(this);

				section.DataContext = group;

				_sections.Add(section);

				_contentLayout.Children.Add(section);

				// Skipped by the section while the view has not been laid out yet; its own arrange
				// builds it then.
				section.BuildSection(_contentLayout.ActualWidth);
			}
		}

		/// <summary>
		/// Only one section is selected at a time.
		/// </summary>
		internal void SectionSelected(TileListSection selected)
		{
			// The selected section itself is left alone. With sections A, B and C, when B is
			// selected, A and C are set to false and B keeps its state.
			foreach (TileListSection section in _sections)
			{
				if (section != selected)
				{
					section.Selected = false;
				}
			}
		}

		/// <summary>
		/// Lets the sections reach the shared StackPanel as a plain Panel.
		/// </summary>
		internal Panel ContentLayout
		{
			get { return _contentLayout; }
		}

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		public double ExpanderSize
		{
			get { return (double)GetValue(ExpanderSizeProperty); }
			set { SetValue(ExpanderSizeProperty, value); }
		}

		public DataTemplate SectionHeaderTemplate
		{
			get { return (DataTemplate)GetValue(SectionHeaderTemplateProperty); }
			set { SetValue(SectionHeaderTemplateProperty, value); }
		}

		public Brush SelectedBackground
		{
			get { return (Brush)GetValue(SelectedBackgroundProperty); }
			set { SetValue(SelectedBackgroundProperty, value); }
		}

		public string ExpandedMember
		{
			get { return (string)GetValue(ExpandedMemberProperty); }
			set { SetValue(ExpandedMemberProperty, value); }
		}

		public string ChildrenMember
		{
			get { return (string)GetValue(ChildrenMemberProperty); }
			set { SetValue(ChildrenMemberProperty, value); }
		}

		public double TileWidth
		{
			get { return (double)GetValue(TileWidthProperty); }
			set { SetValue(TileWidthProperty, value); }
		}

		public double TileSpacing
		{
			get { return (double)GetValue(TileSpacingProperty); }
			set { SetValue(TileSpacingProperty, value); }
		}
	}
}
