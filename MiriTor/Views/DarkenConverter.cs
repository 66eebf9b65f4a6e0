/*
 * Returns a darker copy of a solid brush by scaling its red, green and blue channels by one factor
 * while keeping alpha. Null or non-solid input gives UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MiriTor.Views;

public class DarkenConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!(value is SolidColorBrush brush))
            return DependencyProperty.UnsetValue;

        // The default factor is 0.6 unless the parameter parses as a double in the current
        // culture. Example: channel 200 becomes 120, and 201 becomes 120.6, which the byte cast
        // truncates to 120.
        double factor = 0.6;
        if (parameter != null && double.TryParse(parameter.ToString(), out double f))
        {
            factor = f;
        }

        Color c = brush.Color;
        byte R = (byte)(c.R * factor);
        byte G = (byte)(c.G * factor);
        byte B = (byte)(c.B * factor);

        return new SolidColorBrush(Color.FromArgb(c.A, R, G, B));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
