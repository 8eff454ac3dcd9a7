/*
 * Converts between Point2D and two forms: "Y,X" text and System.Windows.Point. Text is parsed and
 * written with the invariant culture, so ConvertTo output parses back to the same point at six
 * decimals. The TypeConverter overrides ignore context and culture and forward to the public
 * helpers of the same names.
 */
using System;

using System.ComponentModel;
using System.Globalization;

using WMGeo;
using System.Windows;
namespace PELLERIX.Maps
{
    public class Point2DConverter : TypeConverter
    {
        /// <summary>
        /// The string "48.5,11.25" becomes Point2D(11.25, 48.5), and a Point copies X and Y. A
        /// parse failure, such as a missing comma or a bad number, and any other input type end in
        /// NotSupportedException.
        /// </summary>
        public object ConvertFrom(object value)
        {
            try
            {
                if (value is String)
                {
                    string str = (string)value;
                    var ss = str.Split(new char[] { ',' });
                    //longitude, latitude
                    return new Point2D(Convert.ToDouble(ss[1], NumberFormatInfo.InvariantInfo),Convert.ToDouble(ss[0], NumberFormatInfo.InvariantInfo));
                }else if(value is System.Windows.Point)
                {
                    var pt = (System.Windows.Point)value;
                    return new Point2D(pt.X, pt.Y);
                }
            }
            catch (Exception ex)
            {
            }
            throw new NotSupportedException();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return ConvertFrom(value);
        }

        public object ConvertFromString(string text)
        {
            return ConvertFrom(text);
        }

        /// <summary>
        /// value must be a Point2D, or the cast throws. Example: Point2D(11.25, 48.5) converted to
        /// string gives "48.500000,11.250000". Targets other than string and Point throw
        /// NotSupportedException.
        /// </summary>
        public object ConvertTo(object value, Type destinationType)
        {
            Point2D pt = (Point2D)value;
            if (destinationType == typeof(string))
            {
                return string.Format(
                    NumberFormatInfo.InvariantInfo,
                    "{0:F6},{1:F6}", pt.Y, pt.X
                    );
            }
            else if (destinationType == typeof(Point))
            {
                return new Point(pt.X, pt.Y);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return ConvertTo(value,destinationType);
        }

        public string ConvertToString(object value)
        {
            return (string)ConvertTo(value, typeof(string));
        }

        /// <summary>
        /// string and Point are the only accepted sources, matching ConvertFrom.
        /// </summary>
        public bool CanConvertFrom(Type sourceType)
        {
            if (sourceType == typeof(string) ||
                sourceType == typeof(System.Windows.Point))
            {
                return true;
            }
            return false;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return CanConvertFrom(sourceType);
        }

        /// <summary>
        /// The same two types are the only accepted targets, matching ConvertTo.
        /// </summary>
        public bool CanConvertTo(Type destinationType)
        {
            if (destinationType == typeof(string) ||
                destinationType == typeof(System.Windows.Point))
            {
                return true;
            }
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return CanConvertTo(destinationType);
        }

    }
}
