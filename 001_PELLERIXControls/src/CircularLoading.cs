/*
 * A spinning loading indicator. Each time the control is loaded, it puts a fresh RotateTransform
 * on the templated grid part and runs a storyboard that turns it from 0 to 360 degrees once per
 * second, without end. Unloading the control, or loading it again, stops the running storyboard
 * through StopAnimation. The animation only runs if OnApplyTemplate has already found the part
 * when Loaded fires. Setting Thickness pushes a uniform InnerMargin, which outside code cannot
 * set, for the template to bind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PELLERIX.Controls;

/// <summary>
/// 数据加载进度条控件
/// </summary>
[TemplatePart(Name = ElementRootGrid, Type = typeof(Grid))]
public class CircularLoading : Control
{
    #region Constants
    /// <summary>
    /// Name the template must give to the Grid that gets rotated.
    /// </summary>
    private const string ElementRootGrid = "PART_rootGrid";
    #endregion

    #region Fields
    private Grid rootGrid;
    /// <summary>
    /// Storyboard that is currently running. It is null when nothing runs, and it is shared by the
    /// Loaded handler and StopAnimation.
    /// </summary>
    private Storyboard storyboard;

    /// <summary>
    /// The default of 10 matches InnerMargin's default Thickness(10), because the callback fires
    /// only on a change; for example, setting Thickness to 4 gives an InnerMargin of 4,4,4,4.
    /// </summary>
    public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(
        "Thickness", typeof(double), typeof(CircularLoading), new PropertyMetadata(10.0, (o, e) =>
        {
            var d = o as CircularLoading;
            d.InnerMargin = new Thickness((double)e.NewValue);
        })
    );
    /// <summary>
    /// Set only from the Thickness callback; its own change callback does nothing.
    /// </summary>
    public static readonly DependencyProperty InnerMarginProperty = DependencyProperty.Register(
        "InnerMargin", typeof(Thickness), typeof(CircularLoading), new PropertyMetadata(new Thickness(10), (o, e) =>
        { })
    );

    /// <summary>
    /// Registered without a default, so it is null unless it is set or styled.
    /// </summary>
    public static readonly DependencyProperty LoadingBrushProperty = DependencyProperty.Register(
        "LoadingBrush", typeof(Brush), typeof(CircularLoading));
    #endregion

    #region Constructor
    static CircularLoading()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularLoading), new FrameworkPropertyMetadata(typeof(CircularLoading)));
    }
    public CircularLoading()
    {
        Loaded += CircularLoading_Loaded;
        Unloaded += CircularLoading_Unloaded;
    }
    #endregion

    #region Overrides
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Null if the template has no such part; a part with that name that is not a Grid makes
        // the cast throw.
        rootGrid = (Grid)GetTemplateChild(ElementRootGrid);
    }
    #endregion

    #region Methods
    private void CircularLoading_Loaded(object sender, RoutedEventArgs e)
    {
        // Without the part the control stays still. Each Loaded event builds a new transform and
        // storyboard; the one from an earlier load is stopped first.
        StopAnimation();
        if (rootGrid != null)
        {
            // Replaces any RenderTransform the template gave the grid.
            var rotateTransform = new RotateTransform(0);  
            rootGrid.RenderTransform = rotateTransform;
            storyboard = new Storyboard
            {
                RepeatBehavior = RepeatBehavior.Forever
            };
            // 0到360度的旋转动画
            var doubleAnimation = new DoubleAnimationUsingKeyFrames { BeginTime = TimeSpan.FromSeconds(0) };  
            // With no earlier key frame, the animation starts from the base angle 0; the default
            // KeySpline is linear, so the spin is one even turn per second, and each repeat
            // restarts at 0, which looks the same as 360.
            doubleAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(360, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));

            // Targets the transform object directly, so no name scope is needed.
            Storyboard.SetTarget(doubleAnimation, rotateTransform);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(RotateTransform.AngleProperty));
            storyboard.Children.Add(doubleAnimation);
            // Begun controllable on this control so that StopAnimation can stop it again.
            storyboard.Begin(this, true);
        }
    }

    private void CircularLoading_Unloaded(object sender, RoutedEventArgs e)
    {
        // The storyboard repeats forever, so it is stopped when the control leaves the tree.
        StopAnimation();
    }

    private void StopAnimation()
    {
        if (storyboard != null)
        {
            // Must use the same containing object that Begin was given.
            storyboard.Stop(this);
            // Cleared so that a second call does nothing.
            storyboard = null;
        }
    }
    #endregion

    #region Events

    #endregion

    #region Properties
    public double Thickness
    {
        get => (double)GetValue(ThicknessProperty);
        set => SetValue(ThicknessProperty, value);
    }
    public Thickness InnerMargin
    {
        get => (Thickness)GetValue(InnerMarginProperty);
        private set => SetValue(InnerMarginProperty, value);
    }
    public Brush LoadingBrush
    {
        get => (Brush)GetValue(LoadingBrushProperty);
        set => SetValue(LoadingBrushProperty, value);
    }
    #endregion
}
