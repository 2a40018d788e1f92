/*
 * Multi-binding converter that returns true when either of the first two bound booleans is true,
 * such as mouse-over or checked; it supports only one-way binding.
 */
using System;
using System.Windows.Data;

namespace MelneLor.rating
{
	public class MutipleBoolToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            // Throws if fewer than two values are bound or either value is not a bool.
            bool isMouseOver = (bool)values[0];
            bool isChecked = (bool)values[1];

            if (isMouseOver || isChecked)
                return true;
            else
                return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
