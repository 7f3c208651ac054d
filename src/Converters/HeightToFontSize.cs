/*
 * Scales a font size from a control height by a ratio passed as the converter parameter, and never
 * returns less than 20.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tordavia.FCM.Converters
{
    internal class HeightToFontSize : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null height returns the same minimum of 20 as the other fallbacks.
            if (value == null)
            {
                return 20d;
            }
            if (value.GetType() != typeof(double))
            {
                throw new System.InvalidOperationException("value input must be of double type");
            }
            if (parameter == null)
            {
                throw new System.InvalidOperationException("SizeToFontSize converter parameter must be provided");
            }
            if (parameter.GetType() != typeof(double))
            {
                throw new System.InvalidOperationException("SizeToFontSize converter parameter must be of double type");
            }

            double height = (double)value;
            double ratio = (double)parameter;

            if (height == 0 || ratio == 0)
            {
                return 20d;
            }

            // Height 400 with ratio 0.1 gives 40, while height 100 with the same ratio gives 10,
            // which is raised to 20.
            double fontSize = ratio * height;
            if (fontSize < 20)
            {
                return 20d;
            }

            return fontSize;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
