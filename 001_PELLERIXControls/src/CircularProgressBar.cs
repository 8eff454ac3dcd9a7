/*
 * Circular progress bar that takes its range and value from ProgressBar and adds a bar thickness
 * and a bar brush for the default style keyed to this type to use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELLERIX.Controls;

/// <summary>
/// 圆形进度条控件
/// </summary>
public class CircularProgressBar : ProgressBar
{
    /// <summary>
    /// Default of 15; the change callback is empty, so a change has an effect only through template
    /// bindings.
    /// </summary>
    public static readonly DependencyProperty BarThicknessProperty = DependencyProperty.Register(
        "BarThickness", typeof(double), typeof(CircularProgressBar), new PropertyMetadata(15.0, (o, e) =>
        {
        })
    );

    /// <summary>
    /// Default is the shared, frozen LightBlue brush.
    /// </summary>
    public static readonly DependencyProperty BarBrushProperty = DependencyProperty.Register(
        "BarBrush", typeof(Brush), typeof(CircularProgressBar), new PropertyMetadata(Brushes.LightBlue, (o, e) =>
        {
        })
    );

    static CircularProgressBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressBar), new FrameworkPropertyMetadata(typeof(CircularProgressBar)));
    }

    public double BarThickness
    {
        get => (double)GetValue(BarThicknessProperty);
        set => SetValue(BarThicknessProperty, value);
    }
    public Brush BarBrush
    {
        get => (Brush)GetValue(BarBrushProperty);
        set => SetValue(BarBrushProperty, value);
    }
}
