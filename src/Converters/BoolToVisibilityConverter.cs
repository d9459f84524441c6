/*
 * WPF converters between bool and Visibility or a negated bool; the two Visibility converters
 * treat null or non-bool input as false, and neither produces Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalsaNex.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool counts as false, giving Collapsed unless the parameter is "Inverse" in
            // any letter case.
            bool displayVisible = (value is bool b && b);
            if (parameter is string param && param.Equals("Inverse", StringComparison.OrdinalIgnoreCase))
            {
                displayVisible = !displayVisible;
            }
            return displayVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true; the parameter is not read here.
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }

    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always inverted: true gives Collapsed, while false, null or a non-bool gives
            // Visible.
            bool isVisible = (value is bool b && b);
            return isVisible ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility != Visibility.Visible;
        }
    }

    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool yields false rather than true, in both directions.
            return value is bool b && !b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && !b;
        }
    }
}
