/*
 * Lays out visible children in one row with equal gaps before, between and after them, each as
 * tall as the tallest visible child. When the gaps would exceed the child count, arrange keeps
 * widening the narrowest children to spread the slack into widths. Collapsed children are never
 * arranged.
 */
using System.Windows;
using System.Windows.Controls;

#nullable enable
namespace PELLERIX.Common;

public class StretchPanel : Panel
{
  private int VisibleChildCount()
  {
    int count = 0;
    foreach (object child in this.Children)
    {
      if (((UIElement) child).Visibility != Visibility.Collapsed)
        ++count;
    }
    return count;
  }

  /// <summary>
  /// Width is the full available width, or the children's total width when the available width
  /// is infinite; height is the tallest child, collapsed ones included.
  /// </summary>
  protected override Size MeasureOverride(Size availableSize)
  {
    double height = 0.0;
    double width = 0.0;
    foreach (UIElement child in this.Children)
    {
      child.Measure(availableSize);
      width += child.DesiredSize.Width;
      if (child.DesiredSize.Height > height)
        height = child.DesiredSize.Height;
    }
    return new Size(double.IsInfinity(availableSize.Width) ? width : availableSize.Width, height);
  }

  /// <summary>
  /// Sums visible children's desired widths, each raised to at least newMinWidth, and reports their
  /// count, tallest height and narrowest and widest raised widths; -1 raises nothing.
  /// </summary>
  private void calcSizes(
    double newMinWidth,
    out double neededSpace,
    out int count,
    out double maxHeight,
    out double minWidth,
    out double maxWidth)
  {
    neededSpace = 0.0;
    count = 0;
    maxHeight = 0.0;
    minWidth = double.MaxValue;
    maxWidth = 0.0;
    foreach (UIElement child in this.Children)
    {
      if (child.Visibility != Visibility.Collapsed)
      {
        double width = child.DesiredSize.Width;
        if (width < newMinWidth)
          width = newMinWidth;
        neededSpace += width;
        ++count;
        if (child.DesiredSize.Height > maxHeight)
          maxHeight = child.DesiredSize.Height;
        if (width < minWidth)
          minWidth = width;
        if (width > maxWidth)
          maxWidth = width;
      }
    }
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    double neededSpace;
    int count;
    double maxHeight;
    double minWidth;
    double maxWidth;
    this.calcSizes(-1.0, out neededSpace, out count, out maxHeight, out minWidth, out maxWidth);
    double gap;
    do
    {
      // Spare width is split into count+1 gaps; when children overflow, the gap is 0 and they
      // touch.
      gap = (finalSize.Width - neededSpace) / (count + 1.0);
      if (gap < 0.0)
        gap = 0.0;
      // Each pass lifts the floor one unit above the narrowest width. It ends once the gap is at
      // most count or all widths are equal; at 300 wide with children of 50 and 100, both end at
      // 100 with gaps of about 33.
      if (gap > count)
        this.calcSizes(minWidth + 1.0, out neededSpace, out count, out maxHeight, out minWidth, out maxWidth);
    }
    while (gap > count && minWidth < maxWidth);
    double x = gap;
    foreach (UIElement child in this.Children)
    {
      if (child.Visibility != Visibility.Collapsed)
      {
        // Children below the floor are widened to it; none is narrowed.
        Rect finalRect = new Rect(x, 0.0, child.DesiredSize.Width < minWidth ? minWidth : child.DesiredSize.Width, maxHeight);
        child.Arrange(finalRect);
        x += finalRect.Width + gap;
      }
    }
    return finalSize;
  }
}
