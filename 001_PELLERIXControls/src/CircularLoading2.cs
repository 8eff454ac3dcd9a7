/*
 * Loading indicator with no code of its own; its look comes entirely from the default style keyed
 * to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace PELLERIX.Controls;

/// <summary>
/// 数据加载进度条控件
/// </summary>
public class CircularLoading2 : Control
{
    static CircularLoading2()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularLoading2), new FrameworkPropertyMetadata(typeof(CircularLoading2)));
    }
}
