/*
 * Converts a bool to Visibility in inverted form: true becomes Collapsed, and false or any
 * non-bool value becomes Visible. Converting back gives true only for Collapsed, while Hidden,
 * Visible and non-Visibility values give false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiriTor.Views;

public class BooleanToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool isTrue && isTrue ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Visibility visibility)
        {
            return visibility == Visibility.Collapsed;
        }
        return false;
    }
}
