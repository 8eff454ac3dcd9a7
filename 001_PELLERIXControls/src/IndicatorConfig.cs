/*
 * Holds the settings an Indicator reads on every indication and every timer tick: the mode, the
 * timeout, three warning thresholds and a single limit. Each setter stores the value and raises a
 * change notification through NotifyBase, even when the value is unchanged. The property name is
 * passed as a literal string, so that string must match the property name for bindings to update.
 */
namespace PELLERIX.Controls;

public class IndicatorConfig:NotifyBase
{
    private IndicatorConfigMode _mode;
    public IndicatorConfigMode Mode
    {
        get
        {
            return _mode;
        }

        set
        {
            _mode = value;
            OnPropertyChanged("Mode");
        }
    }
    private TimeSpan _Timeout;
    public TimeSpan Timeout
    {
        get
        {
            return _Timeout;
        }

        set
        {
            _Timeout = value;
            OnPropertyChanged("Timeout");
        }
    }
    /// <summary>
    /// The order the three thresholds need depends on the mode; Indicator.Indicate(double) tests
    /// them from red downwards.
    /// </summary>
    private double _ThresholdRed;
    public double ThresholdRed
    {
        get
        {
            return _ThresholdRed;
        }

        set
        {
            _ThresholdRed = value;
            OnPropertyChanged("ThresholdRed");
        }
    }
    private double _ThresholdOrange;
    public double ThresholdOrange
    {
        get
        {
            return _ThresholdOrange;
        }

        set
        {
            _ThresholdOrange = value;
            OnPropertyChanged("ThresholdOrange");
        }
    }
    private double _ThresholdGreen;
    public double ThresholdGreen
    {
        get
        {
            return _ThresholdGreen;
        }

        set
        {
            _ThresholdGreen = value;
            OnPropertyChanged("ThresholdGreen");
        }
    }
    private double _Limit;
    public double Limit
    {
        get
        {
            return _Limit;
        }

        set
        {
            _Limit = value;
            OnPropertyChanged("Limit");
        }
    }

    public IndicatorConfig() { }
}
