/*
 * Colours a cell with CustomColorConverter from the first binding value. When the second value is
 * true, it darkens that brush with DarkenConverter and passes the converter parameter through as
 * the factor.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace MiriTor.Views;

public class VisitedDarkenConverter : IMultiValueConverter
{
    private readonly CustomColorConverter cellConverter = new CustomColorConverter();
    private readonly DarkenConverter darkenConverter = new DarkenConverter();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Fewer than two values gives UnsetValue; a second value that is not a bool counts as not
        // visited.
        if (values == null || values.Length < 2)
            return System.Windows.DependencyProperty.UnsetValue;

        object valueObj = values[0];
        bool isVisited = false;

        if (values[1] is bool visited)
        {
            isVisited = visited;
        }

        // Transparent results are SolidColorBrushes with zero alpha, so darkening them keeps them
        // invisible rather than returning UnsetValue.
        var rawBrush = cellConverter.Convert(valueObj, typeof(Brush), null, culture) as Brush;
        if (!isVisited) return rawBrush;

        return darkenConverter.Convert(rawBrush, typeof(Brush), parameter, culture);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
