/*
 * Negates a bool in both directions, so a binding shows the opposite of a flag and writes the
 * opposite back. A value that is not a bool makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LayoutManager
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = (bool)value;
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = (bool)value;
            return !val;
        }
    }
}
