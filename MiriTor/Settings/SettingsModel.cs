/*
 * Holds the three serialized settings sections; the constructor gives each a non-null starting
 * value, with every HotKeys value present as an inactive hot key without a key and an eight-digit
 * hex color string for each listed color setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiriTor.Common;

namespace MiriTor.Settings
{
    public class SettingsModel
    {
        /// <summary>
        /// Property names are lowercase and are used as-is as the JSON keys of appsettings.json
        /// when AppDataStorage serializes this model.
        /// </summary>
        public Dictionary<string, string> appSettings { get; set; }
        public Dictionary<HotKeys, HotKey> hotKeys { get; set; }
        public Dictionary<ColorSettingsEnum, string> colors { get; set; }
        public SettingsModel()
        {
            appSettings = new();
            hotKeys = new();
            // Enumerating HotKeys gives each value an entry, so a lookup by any hot key finds one
            // while these constructor values are in place.
            Enum.GetValues(typeof(HotKeys))
                .OfType<HotKeys>().ToList()
                .ForEach(i => hotKeys.Add(i, new HotKey { IsActive = false, Key = null }));
            colors = new();
            colors.Add(ColorSettingsEnum.Asks, "FFFFB6C1");
            colors.Add(ColorSettingsEnum.Bids, "FFADD8E6");
            colors.Add(ColorSettingsEnum.OrderBookProfit, "FF90EE90");
            colors.Add(ColorSettingsEnum.OrderBookLoss, "FF9370DB");
            colors.Add(ColorSettingsEnum.NewOrderLabel, "FFD3D3D3");
            colors.Add(ColorSettingsEnum.PositionProfit, "FF008000");
            colors.Add(ColorSettingsEnum.PositionLoss, "FFFF0000");
            colors.Add(ColorSettingsEnum.PositionLong, "FF008000");
            colors.Add(ColorSettingsEnum.PositionShort, "FFFF0000");
        }
    }
}
