/*
 * Builds a Thickness from two bound sizes, width first and then height, by scaling a Thickness of
 * ratios given as the converter parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Tordavia.FCM.Converters
{
    internal class SizeToThickness : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
            {
                return null;
            }
            // Exactly two values are required, but an empty or null array returns null instead of
            // throwing.
            if (values.Length != 2)
            {
                throw new System.InvalidOperationException("Invalid number of bindings");
            }
            // Each value must be exactly a double, so other numeric types are rejected.
            if (!values.All(value => value.GetType() == typeof(double)))
            {
                throw new System.InvalidOperationException("value inputs must be of double type");
            }
            if (parameter == null)
            {
                throw new System.InvalidOperationException("sizeToThickness converter parameter must be provided");
            }
            if (parameter.GetType() != typeof(Thickness))
            {
                throw new System.InvalidOperationException("sizeToThickness converter parameter must be of Thickness type");
            }

            double width = (double)values[0];
            double height = (double)values[1];
            // Unboxing copies the struct, so the scaling below leaves the parameter object
            // unchanged for later conversions.
            var ratios = (Thickness)parameter;

            // scale the thickness ratio with the control sizes
            ratios.Left *= width;
            ratios.Top *= height;
            ratios.Right *= width;
            ratios.Bottom *= height;

            // For example, width 200, height 100 and ratios 0.1,0.2,0.1,0.2 give 20,20,20,20.
            return ratios;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
