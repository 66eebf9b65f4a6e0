/*
 * Maps a bound value to a brush by its exact runtime type, with colours taken from
 * AppDataStorage.colors keyed by ColorSettingsEnum. Entry sides, order statuses, strings, doubles,
 * decimals and profit/loss flags each follow their own rule. Null, unmatched values and unknown
 * types all yield Transparent. Each coloured result is a new SolidColorBrush, and converting back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Shared.Models;
using MiriTor.Common;
using MiriTor.Settings;

namespace MiriTor.Views;

public class CustomColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return Brushes.Transparent;
        }

        // Types are compared exactly, so a boxed int or float, for example, matches no branch and
        // ends as Transparent.
        if (value.GetType() == typeof(EntryType))
        {
            if (value is EntryType entryType)
            {
                switch (entryType)
                {
                    case EntryType.None:
                        return Brushes.Transparent;
                    case EntryType.Bid:
                        return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.Bids]);
                    case EntryType.Ask:
                        return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.Asks]);
                }
            }
            return Brushes.Transparent;
        }

        if (value.GetType() == typeof(OrderStatus))
        {
            if (value is OrderStatus os)
            {
                // Only New and PendingNew get the new-order label colour; every other status is
                // Transparent.
                if (os == OrderStatus.New || os == OrderStatus.PendingNew)
                {
                    return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.NewOrderLabel]);
                }
            }
            return Brushes.Transparent;
        }

        // Any non-empty string, whatever its text, gets the new-order label colour.
        if (value.GetType() == typeof(string))
        {
            if (string.IsNullOrEmpty(value.ToString()))
            {
                return Brushes.Transparent;
            }

            return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.NewOrderLabel]);
        }

        // A double is read as profit or loss: -1.5 gives the loss colour and 2.0 the profit
        // colour, while 0 and NaN fail both tests and stay Transparent.
        if (value.GetType() == typeof(double))
        {
            double v = (double)value;
            if (v < 0.0)
            {
                return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.PositionLoss]);
            }

            if (v > 0.0)
            {
                return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.PositionProfit]);
            }

            return Brushes.Transparent;
        }

        // A decimal is read as position direction: negative means short, and zero counts as long,
        // unlike the double branch where zero is Transparent.
        if (value.GetType() == typeof(decimal))
        {
            if ((decimal)value < 0m)
            {
                return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.PositionShort]);
            }

            return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.PositionLong]);
        }

        // ProfitEnum values other than Profit and Loss fall through to Transparent.
        if (value.GetType() == typeof(ProfitEnum))
        {
            if (value is ProfitEnum pe)
            {
                switch (pe)
                {
                    case ProfitEnum.Profit:
                        return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.OrderBookProfit]);
                    case ProfitEnum.Loss:
                        return new SolidColorBrush(AppDataStorage.colors[ColorSettingsEnum.OrderBookLoss]);
                }
            }
            return Brushes.Transparent;
        }

        return Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
