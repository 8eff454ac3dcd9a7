/*
 * Draws an LED-style light whose colour is ActiveLEDBrush, which UpdateActiveBrush picks from Mode
 * together with either IsOn and OnColor or WarningLight. Changing any of those, any colour brush
 * or Config runs that choice again. A new Value, or a direct call to an Indicate overload, records
 * the time and then, according to Config.Mode, sets IsOn or WarningLight from Limit or the
 * thresholds; that change repaints through the same callbacks. A DispatcherTimer compares the last
 * indication time with Config.Timeout and turns the light off once the timeout has passed. While
 * Config is null, no display state changes.
 */
namespace PELLERIX.Controls;

[TemplatePart (Name = Element_Canvas, Type = typeof(Canvas))]
public class Indicator : ContentControl
{
    /// <summary>
    /// These two backgrounds have no change callback, so setting them never recomputes
    /// ActiveLEDBrush.
    /// </summary>
    public static readonly DependencyProperty LEDOuterBackgroundProperty = DependencyProperty.Register("LEDOuterBackground", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.LightGray));
    public static readonly DependencyProperty LEDInnerBackgroundProperty = DependencyProperty.Register("LEDInnerBackground", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.DarkGray));

    /// <summary>
    /// It has no callback either, and unlike the colour brushes below it is never chosen as
    /// ActiveLEDBrush.
    /// </summary>
    public static readonly DependencyProperty LEDInnerBrushProperty = DependencyProperty.Register("LEDInnerBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.Lime));
    /// <summary>
    /// Each colour brush runs UpdateActiveBrush again, so replacing the brush that is currently
    /// active repaints at once.
    /// </summary>
    public static readonly DependencyProperty LEDRedBrushProperty = DependencyProperty.Register("LEDRedBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.Red, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));
    public static readonly DependencyProperty LEDGreenBrushProperty = DependencyProperty.Register("LEDGreenBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.Green, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));
    public static readonly DependencyProperty LEDOrangeBrushProperty = DependencyProperty.Register("LEDOrangeBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.Orange, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));
    public static readonly DependencyProperty LEDBlueBrushProperty = DependencyProperty.Register("LEDBlueBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.Blue, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));
    public static readonly DependencyProperty LEDOffBrushProperty = DependencyProperty.Register("LEDOffBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.DarkGreen, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));

    /// <summary>
    /// Output of UpdateActiveBrush. The constructor does not call UpdateActiveBrush, so this
    /// default, which equals the LEDOffBrush default, makes the control look off before any
    /// callback has run.
    /// </summary>
    public static readonly DependencyProperty ActiveLEDBrushProperty = DependencyProperty.Register("ActiveLEDBrush", typeof(Brush), typeof(Indicator), new PropertyMetadata(Brushes.DarkGreen));

    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(Indicator), new PropertyMetadata(false, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));
    /// <summary>
    /// Read only in OnOff mode, and only while IsOn is true.
    /// </summary>
    public static readonly DependencyProperty OnColorProperty = DependencyProperty.Register("OnColor", typeof(IndicatorColor), typeof(Indicator), new PropertyMetadata(IndicatorColor.Red, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));

    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(IndicatorMode), typeof(Indicator), new PropertyMetadata(IndicatorMode.OnOff, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));
    /// <summary>
    /// Read only in WarningLight mode; Indicate(double) sets it and the timer resets it to Off.
    /// </summary>
    public static readonly DependencyProperty WarningLightProperty = DependencyProperty.Register("WarningLight", typeof(IndicatorWarningLight), typeof(Indicator), new PropertyMetadata(IndicatorWarningLight.Off, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));

    /// <summary>
    /// The callback fires only when a different IndicatorConfig object is assigned. Editing
    /// properties of the current object does not call it, but those properties are read again on
    /// each indication and each timer tick.
    /// </summary>
    public static readonly DependencyProperty ConfigProperty = DependencyProperty.Register("Config", typeof(IndicatorConfig), typeof(Indicator), new PropertyMetadata(null, (o, e) => { (o as Indicator).UpdateActiveBrush(); }));

    /// <summary>
    /// The callback runs only when the value actually changes, so assigning the same number again
    /// does not restart the timeout; calling Indicate() or Indicate(value) directly does.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(Indicator), new PropertyMetadata(0.0, (o, e) => { (o as Indicator).Indicate((double)e.NewValue); }));

    /// <summary>
    /// Time of the last Indicate call. It is null until the first call, and the timer treats null
    /// as already timed out.
    /// </summary>
    private Nullable<DateTime> lastIndication;
    private Nullable<double> lastIndicatedValue;


    private const string Element_Canvas = "PART_Canvas";
    /// <summary>
    /// Null when the applied template has no Canvas named PART_Canvas.
    /// </summary>
    private Canvas _canvas;
    private DispatcherTimer timer;

    // DefaultStyleKey is set the first time Indicator is used.
    static Indicator()
    {
        // Lets a theme style keyed by the Indicator type supply the template.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Indicator), new FrameworkPropertyMetadata(typeof(Indicator)));
    }

    public Indicator()
    {
        // Timeouts are checked every 20 ms on the creating thread's dispatcher while the control
        // is loaded. A running timer is held by the dispatcher, so it is stopped on Unloaded to
        // let a control taken out of the visual tree go; the first tick after loading again
        // catches up on a timeout that passed in between.
        timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher.CurrentDispatcher) { Interval = TimeSpan.FromMilliseconds(20) };
        timer.Tick += timerEvent;
        Loaded += (s, e) => timer.Start();
        Unloaded += (s, e) => timer.Stop();
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The as cast leaves _canvas null if the part is missing or is not a Canvas.
        _canvas = GetTemplateChild(Element_Canvas) as Canvas;
    }

    public Brush LEDOuterBackground
    {
        get => (Brush)GetValue(LEDOuterBackgroundProperty);
        set => SetValue(LEDOuterBackgroundProperty, value);
    }

    public Brush LEDInnerBackground
    {
        get => (Brush)GetValue(LEDInnerBackgroundProperty);
        set => SetValue(LEDInnerBackgroundProperty, value);
    }

    public Brush LEDInnerBrush
    {
        get => (Brush)GetValue(LEDInnerBrushProperty);
        set => SetValue(LEDInnerBrushProperty, value);
    }


    public Brush LEDRedBrush
    {
        get => (Brush)GetValue(LEDRedBrushProperty);
        set => SetValue(LEDRedBrushProperty, value);
    }

    public Brush LEDGreenBrush
    {
        get => (Brush)GetValue(LEDGreenBrushProperty);
        set => SetValue(LEDGreenBrushProperty, value);
    }

    public Brush LEDOrangeBrush
    {
        get => (Brush)GetValue(LEDOrangeBrushProperty);
        set => SetValue(LEDOrangeBrushProperty, value);
    }

    public Brush LEDBlueBrush
    {
        get => (Brush)GetValue(LEDBlueBrushProperty);
        set => SetValue(LEDBlueBrushProperty, value);
    }

    public Brush LEDOffBrush
    {
        get => (Brush)GetValue(LEDOffBrushProperty);
        set => SetValue(LEDOffBrushProperty, value);
    }

    public Brush ActiveLEDBrush
    {
        get => (Brush)GetValue(ActiveLEDBrushProperty);
        set => SetValue(ActiveLEDBrushProperty, value);
    }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public IndicatorColor OnColor
    {
        get => (IndicatorColor)GetValue(OnColorProperty);
        set => SetValue(OnColorProperty, value);
    }

    public IndicatorMode Mode
    {
        get => (IndicatorMode)GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public IndicatorWarningLight WarningLight
    {
        get => (IndicatorWarningLight)GetValue(WarningLightProperty);
        set => SetValue(WarningLightProperty, value);
    }

    public IndicatorConfig Config
    {
        get => (IndicatorConfig)GetValue(ConfigProperty);
        set => SetValue(ConfigProperty, value);
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Chooses the brush by table. In OnOff mode, IsOn false gives LEDOffBrush whatever OnColor is,
    /// and IsOn true with OnColor Orange gives LEDOrangeBrush. In WarningLight mode, WarningLight
    /// Red gives LEDRedBrush and IsOn is ignored. A Mode, OnColor or WarningLight value outside the
    /// listed cases assigns nothing, so the previous brush stays.
    /// </summary>
    private void UpdateActiveBrush()
    {
        switch (Mode)
        {
            case IndicatorMode.OnOff:

                if (IsOn)
                    switch (OnColor)
                    {
                        case IndicatorColor.Red:
                            {
                                ActiveLEDBrush = LEDRedBrush;
                                break;
                            }

                        case IndicatorColor.Green:
                            {
                                ActiveLEDBrush = LEDGreenBrush;
                                break;
                            }

                        case IndicatorColor.Orange:
                            {
                                ActiveLEDBrush = LEDOrangeBrush;
                                break;
                            }

                        case IndicatorColor.Blue:
                            {
                                ActiveLEDBrush = LEDBlueBrush;
                                break;
                            }
                    }
                else
                {
                    ActiveLEDBrush = LEDOffBrush;
                }

                break;

            case IndicatorMode.WarningLight:
                switch (WarningLight)
                {
                    case IndicatorWarningLight.Off:
                        {
                            ActiveLEDBrush = LEDOffBrush;
                            break;
                        }

                    case IndicatorWarningLight.Green:
                        {
                            ActiveLEDBrush = LEDGreenBrush;
                            break;
                        }

                    case IndicatorWarningLight.Orange:
                        {
                            ActiveLEDBrush = LEDOrangeBrush;
                            break;
                        }

                    case IndicatorWarningLight.Red:
                        {
                            ActiveLEDBrush = LEDRedBrush;
                            break;
                        }
                }

                break;
        }
    }

    /// <summary>
    /// Runs every 20 ms while the control is loaded. Only the three timeout modes act here; every
    /// other Config.Mode leaves the light as it is.
    /// </summary>
    private void timerEvent(object sender, EventArgs e)
    {
        if (Config is null)
            return;

        // check for Timeout
        if (!(lastIndication == null) && DateTime.Now - lastIndication.Value <= Config.Timeout)
            return;

        // timeout!
        // turn off on timeout
        switch (Config.Mode)
        {
            // switch or light off on timeout
            case IndicatorConfigMode.TimeoutOnOff:
                {
                    // go off
                    IsOn = false;
                    break;
                }

            // disable light-warning and switch-warning on timeout

            case IndicatorConfigMode.WarningValueWithTimeout:
            // Both warning modes only reset WarningLight here; in OnOff mode, IsOn stays as
            // Indicate(double) last set it.
            case IndicatorConfigMode.WarningValueLowWithTimeout:
                {
                    WarningLight = IndicatorWarningLight.Off;
                    break;
                }
        }
    }

    /// <summary>
    /// Indicate with stored data
    /// </summary>
    public void Indicate()
    {
        // The time is stored before the Config check, so an indication made while Config is null
        // still counts as fresh once a Config is assigned.
        lastIndication = DateTime.Now;

        if (Config is null)
            return;

        // Only TimeoutOnOff switches the light on here; in every other mode this overload only
        // restarts the timeout window.
        if (Config.Mode == IndicatorConfigMode.TimeoutOnOff)
        {
            // if timeout config
            IsOn = true;
        }
    }

    /// <summary>
    /// Indicate via NewValue
    /// </summary>
    public void Indicate(double value)
    {
        // Also reached through the Value callback. As in Indicate(), the time is stored before the
        // Config check.
        lastIndicatedValue = value;
        lastIndication = DateTime.Now;

        if (Config is null)
            return;

        switch (Config.Mode)
        {
            // we do not know, what to do.
            case IndicatorConfigMode.Unspecific: return;

            case IndicatorConfigMode.TimeoutOnOff:
                {
                    // on
                    IsOn = true;
                    break;
                }

            // Strictly greater: with Limit 10, value 10 leaves IsOn false and 10.5 sets it true.
            // The timer takes no action in the two limit modes.
            case IndicatorConfigMode.OverLimitWarning:
                {
                    IsOn = (value > Config.Limit);
                    break;
                }

            // Strictly less: with Limit 10, value 10 gives false and 9.9 gives true.
            case IndicatorConfigMode.UnderLimitWarning:
                {
                    IsOn = (value < Config.Limit);
                    break;
                }

            // WarningValueWithTimeout differs only in that the timer resets WarningLight; plain
            // WarningValue keeps its last colour.
            case IndicatorConfigMode.WarningValue:
            case IndicatorConfigMode.WarningValueWithTimeout:
                {
                    if (Mode == IndicatorMode.WarningLight)
                    {
                        // Tested from red downwards, so the thresholds are meant to be ordered
                        // ThresholdRed > ThresholdOrange > ThresholdGreen. With 30, 20 and 10,
                        // value 25 gives Orange, 30 also gives Orange because the tests are
                        // strict, and 10 gives Off. If the thresholds are out of order, the first
                        // test that matches wins.
                        if (value > Config.ThresholdRed)
                        {
                            WarningLight = IndicatorWarningLight.Red;
                        }
                        else if (value > Config.ThresholdOrange)
                        {
                            WarningLight = IndicatorWarningLight.Orange;
                        }
                        else if (value > Config.ThresholdGreen)
                        {
                            WarningLight = IndicatorWarningLight.Green;
                        }
                        else
                        {
                            WarningLight = IndicatorWarningLight.Off;
                        }
                    }
                    else if (Mode == IndicatorMode.OnOff)
                    {
                        // In OnOff mode only ThresholdGreen is used: with a threshold of 10, value
                        // 10.1 sets IsOn true and 10 sets it false.
                        IsOn = (value > Config.ThresholdGreen);
                    }

                    break;
                }

            case IndicatorConfigMode.WarningValueLow:
            case IndicatorConfigMode.WarningValueLowWithTimeout:
                {
                    if (Mode == IndicatorMode.WarningLight)
                    {
                        // Mirror of the high case, with the thresholds meant to be ordered
                        // ThresholdRed < ThresholdOrange < ThresholdGreen. With 5, 10 and 20,
                        // value 7 gives Orange, 5 also gives Orange, and 20 gives Off.
                        if (value < Config.ThresholdRed)
                        {
                            WarningLight = IndicatorWarningLight.Red;
                        }
                        else if (value < Config.ThresholdOrange)
                        {
                            WarningLight = IndicatorWarningLight.Orange;
                        }
                        else if (value < Config.ThresholdGreen)
                        {
                            WarningLight = IndicatorWarningLight.Green;
                        }
                        else
                        {
                            WarningLight = IndicatorWarningLight.Off;
                        }
                    }
                    else if (Mode == IndicatorMode.OnOff)
                    {
                        // Only ThresholdGreen decides here, and the light is on below it.
                        IsOn = (value < Config.ThresholdGreen);
                    }

                    break;
                }
        }
    }
}
