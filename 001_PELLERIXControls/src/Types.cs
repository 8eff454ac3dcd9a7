/*
 * Declares enumerations for an indicator's mode, warning-light state, configuration mode and
 * color.
 */
namespace PELLERIX.Controls
{
    public enum IndicatorMode { OnOff, WarningLight }
    /// <summary>
    /// Off is listed first, so it has value zero and is the default for unset fields.
    /// </summary>
    public enum IndicatorWarningLight { Off, Green, Orange, Red }
    public enum IndicatorConfigMode { TimeoutOnOff, WarningValue, WarningValueWithTimeout, OverLimitWarning, WarningValueLow, WarningValueLowWithTimeout, UnderLimitWarning, Unspecific }
    public enum IndicatorColor { Red, Green, Orange, Blue }
}
