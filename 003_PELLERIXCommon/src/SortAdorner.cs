/*
 * Draws a small filled triangle near the right edge of an adorned control, in that control's
 * foreground brush, to show a sort direction fixed at construction.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

#nullable enable
namespace PELLERIX.Common;

public class SortAdorner : Adorner
{
  private static readonly Geometry _AscGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
  private static readonly Geometry _DescGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

  public ListSortDirection Direction { get; private set; }

  public SortAdorner(UIElement element, ListSortDirection dir)
    : base(element)
  {
    this.Direction = dir;
  }

  protected override void OnRender(DrawingContext drawingContext)
  {
    base.OnRender(drawingContext);
    // Elements narrower than 20 units get no arrow.
    if (this.AdornedElement.RenderSize.Width < 20.0)
      return;
    // Places the 10-by-5 triangle 15 units in from the right edge, centred vertically; a 100x25
    // element puts it at (85,10).
    drawingContext.PushTransform(new TranslateTransform(this.AdornedElement.RenderSize.Width - 15.0, (this.AdornedElement.RenderSize.Height - 5.0) / 2.0));
    drawingContext.DrawGeometry((this.AdornedElement as Control).Foreground, null, this.Direction == ListSortDirection.Ascending ? SortAdorner._AscGeometry : SortAdorner._DescGeometry);
    drawingContext.Pop();
  }
}
