/*
 * Converts between a ScrollBar's Value and ViewportSize and the thumb's center and length, both
 * measured in value units. This lets a caller place or size the thumb directly. Each setter
 * inverts its getter wherever no clamping applies, and both center methods depend on the current
 * thumb length.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PELLERIX.Common
{
    public static class ScrollBarExtensions
    {
        /// <summary>
        /// The center moves linearly from Minimum + L/2 at Value = Minimum to Maximum - L/2 at
        /// Value = Maximum. For example, with range 0..100 and thumb length 50, Value 0 gives 25
        /// and Value 100 gives 75.
        /// </summary>
        public static double GetThumbCenter(this ScrollBar s)
        {
            var thumbLength = GetThumbLength(s);
            var valueRange = s.Maximum - s.Minimum;
            // A zero range leaves the thumb no travel, and would divide zero by zero below; the
            // thumb then sits at its start, as for Value = Minimum.
            if (valueRange == 0)
                return thumbLength/2 + s.Minimum;
            return thumbLength/2 + s.Minimum + (s.Value - s.Minimum) * (valueRange - thumbLength) / valueRange;
        }

        public static void SetThumbCenter(this ScrollBar s, double thumbCenter)
        {
            var thumbLength = GetThumbLength(s);
            var valueRange = s.Maximum - s.Minimum;
            // A center at or beyond either end of the thumb's travel sets Value to that end.
            if (thumbCenter >= s.Maximum - thumbLength/2)
            {
                s.Value = s.Maximum;
                return;
            }
            if (thumbCenter <= s.Minimum + thumbLength/2)
            {
                s.Value = s.Minimum;
                return;
            }
            // A thumb at least as long as the range has no travel, and the formula below would
            // divide by zero or by a negative number.
            if (thumbLength >= valueRange)
            {
                s.Value = s.Minimum;
                return;
            }
            // This inverts GetThumbCenter: a center of 50 in range 0..100 with thumb length 50
            // gives 0 + 100*((50-0-25)/50) = 50.
            s.Value = s.Minimum + valueRange*((thumbCenter - s.Minimum - thumbLength/2)/(valueRange - thumbLength));
        }

        /// <summary>
        /// The length is the range scaled by the viewport's share of range plus viewport. For
        /// example, a range of 100 with ViewportSize 100 gives 100*100/200 = 50.
        /// </summary>
        public static double GetThumbLength(this ScrollBar s)
        {
            var valueRange = s.Maximum - s.Minimum;
            return valueRange * s.ViewportSize / (valueRange + s.ViewportSize);
        }

        public static void SetThumbLength(this ScrollBar s, double thumbLength)
        {
            var valueRange = s.Maximum - s.Minimum;
            if (thumbLength < 0)
            {
                s.ViewportSize = 0;
                return;
            }
            if (thumbLength < valueRange)
            {
                // This inverts GetThumbLength: a length of 50 in a range of 100 gives 100*50/50 =
                // 100.
                s.ViewportSize = valueRange * thumbLength / (valueRange - thumbLength);
                return;
            }
            // A length that reaches the whole range is only approached as ViewportSize grows
            // without bound, so the largest double is used.
            s.ViewportSize = double.MaxValue;
        }
    }
}
