using System.Windows.Controls;
using System.Windows.Data;

namespace PELLERIX.Controls
{
	/// <summary>
	/// One tile of a TileListSection. It shows its data item (DataContext) as content, so an
	/// implicit DataTemplate for the item's type gives the tile its look. With its spacing margin
	/// it takes TileWidth + TileSpacing in the grid, the width the section's column count assumes.
	/// </summary>
	public class TileListItem : ContentControl
	{
		private TileListView _parent;
		private TileListSection _section;

		public TileListItem(TileListView parent, TileListSection section)
		{
			_parent = parent;
			_section = section;

			Width = _parent.TileWidth;
			Margin = new System.Windows.Thickness(0, 0, _parent.TileSpacing, _parent.TileSpacing);

			SetBinding(ContentProperty, new Binding());
		}
	}
}
