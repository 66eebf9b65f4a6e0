/*
 * Loads application settings from appsettings.json in the working directory, fills in any defaults
 * the file lacks and writes the merged result straight back, creating the file from defaults when
 * it is absent. Plain settings are string pairs read and changed through Get and Set, while hot
 * keys and colors are typed dictionaries. Colors are also kept as media colors in a static
 * dictionary shared by every instance; the constructor and InitializeDefaultSettings rebuild it
 * from the stored strings, and SaveSettings copies it back before writing JSON. Set changes memory
 * only, so SaveSettings is needed to persist anything. Credentials is a plain key and secret pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Input;
using System.Windows.Media;
using MiriTor.Common;

namespace MiriTor.Settings
{
    public class AppDataStorage : ISettingsWPF, Shared.interfaces.ISettingStorage
    {
        /// <summary>
        /// File containing volumes of last orders
        /// </summary>
        const string orderVolFile = "ordervolumes.json";
        /// <summary>
        /// File containing settings of application
        /// </summary>
        const string cfgFile = "appsettings.json";

        /// <summary>
        /// Starts at BinanceFutures and is held only in memory; it is neither read from nor written
        /// to the settings file.
        /// </summary>
        BrokersEnum activeBroker = BrokersEnum.BinanceFutures;

        private SettingsModel settingsStore;

        /// <summary>
        /// Static, so the last constructed instance or default reset decides the colors all
        /// instances see, and SaveSettings writes this dictionary back over settingsStore.colors.
        /// </summary>
        public static Dictionary<ColorSettingsEnum, Color> colors;
        public AppDataStorage()
        {
            string soundsDir = "Sounds";
            // The Sounds folder is created because the default sound paths point inside it.
            if (!Directory.Exists(soundsDir))
            {
                Directory.CreateDirectory(soundsDir);
            }
        
            if (File.Exists(cfgFile))
            {
                var fileText = File.ReadAllText(cfgFile);
                // A file that exists but is empty throws instead of falling back to defaults.
                if (string.IsNullOrEmpty(fileText))
                    throw new Exception("Empty configuration settings file");

                try
                {
                    settingsStore = JsonSerializer.Deserialize<SettingsModel>(fileText);
                }
                catch (Exception e)
                {
                    // Any deserialization error is rethrown as a plain Exception whose message
                    // carries the original exception text.
                    throw new Exception($"Error reading settings file: {e}");
                }
                // Deserialize returns null for a file holding the JSON literal null, which falls
                // back to the full default set.
                if (settingsStore == null)
                    InitializeDefaultSettings();

                // Sections missing from the JSON can come back null, so each is replaced by an
                // empty dictionary before merging.
                settingsStore.appSettings ??= new Dictionary<string, string>();
                settingsStore.hotKeys ??= new Dictionary<HotKeys, HotKey>();
                settingsStore.colors ??= new Dictionary<ColorSettingsEnum, string>();

                var defaultSettings = GetDefaultSettings();

                // Merging adds only keys the file lacks; values already in the file win, so a
                // stored setting is never reset by a default.
                foreach (var item in defaultSettings.appSettings)
                {
                    if (!settingsStore.appSettings.ContainsKey(item.Key))
                        settingsStore.appSettings[item.Key] = item.Value;
                }

                foreach (var hk in defaultSettings.hotKeys)
                {
                    if (!settingsStore.hotKeys.ContainsKey(hk.Key))
                        settingsStore.hotKeys[hk.Key] = hk.Value;
                }

                foreach (var kv in defaultSettings.colors)
                {
                    if (!settingsStore.colors.ContainsKey(kv.Key))
                        settingsStore.colors[kv.Key] = kv.Value;
                }

                // The static colors are rebuilt from the merged strings, so a color entry added
                // only by the defaults reaches them too.
                colors = settingsStore.colors.ToDictionary(c=>c.Key, c=>Utils.ToMediaColorbyName(c.Value));

                // The merged settings are written back at once, so defaults the file lacked appear
                // in it after the first start.
                SaveSettings();
            }
            else
            {
                InitializeDefaultSettings();
                SaveSettings();
            }
            
            if (!File.Exists(orderVolFile))
            {
                // The order volume file is created empty if missing; Get hands out its name under
                // the key orderVolFile.
                File.WriteAllText(orderVolFile, "");
            }
        }

        private void InitializeDefaultSettings()
        {
            settingsStore = GetDefaultSettings();
            colors = settingsStore.colors.ToDictionary(c => c.Key, c => Utils.ToMediaColorbyName(c.Value));
        }

        /// <summary>
        /// Builds a new default set on each call. The object initializer replaces the hot keys and
        /// colors dictionaries filled by the SettingsModel constructor, so only the entries listed
        /// here count as defaults. The URL keys ending in an underscore point at testnet hosts.
        /// </summary>
        private SettingsModel GetDefaultSettings()
        {
            return new SettingsModel
            {
                appSettings = new()
                {
                    { "Url", "https://fapi.binance.com" },
                    { "Wss", "wss://fstream.binance.com" },
                    { "Url_", "https://testnet.binancefuture.com" },
                    { "Wss_", "wss://stream.binancefuture.com/" },
                    { "Url_ByBit", "https://api.bybit.com" },
                    { "Wss_ByBit_Futures", "wss://stream.bybit.com/v5/public/linear" },
                    { "Wss_ByBit_Private", "wss://stream.bybit.com/v5/private" },
                    { "Url_ByBit_", "https://api-testnet.bybit.com" },
                    { "Wss_ByBit_Futures_", "wss://stream-testnet.bybit.com/v5/public/linear" },
                    { "Wss_ByBit_Private_", "wss://stream-testnet.bybit.com/v5/private" },
                    { "Wss_OKX_Futures", "wss://ws.okx.com:8443/ws/v5/public" },
                    { "Wss_OKX_Private", "wss://ws.okx.com:8443/ws/v5/private" },
                    { "Url_OKX", "https://www.okx.com" },

                    { "InitialSnapshotLvlCount", "500" },
                    { "LaggerLvlCount", "500" },
                    { "FilledSound", "Sounds\\5.wav" },
                    { "PartiallyFilledSound", "Sounds\\2.wav" },
                    { "OrderPlacedSound", "Sounds\\5.wav" },
                    { "OrderCanceledSound", "Sounds\\4.wav" },
                    { "OrderRejectedSound", "Sounds\\err.wav" },
                    { "BuySound", "Sounds\\Speech_On.wav" },
                    { "SellSound", "Sounds\\Speech_Off.wav" },
                    { "FilledSoundVolume", "50" },
                    { "PartiallyFilledSoundVolume", "50" },
                    { "OrderPlacedSoundVolume", "50" },
                    { "OrderCanceledSoundVolume", "50" },
                    { "OrderRejectedSoundVolume", "50" },
                    { "BuySoundVolume", "50" },
                    { "SellSoundVolume", "50" },

                    { "APIKey_Binance_Futures", "APIKey" },
                    { "APISecret_Binance_Futures", "APISecret" },
                    { "APIKey_ByBit", "APIKey" },
                    { "APISecret_ByBit", "APISecret" },
                    { "APIKey_ByBit_", "APIKey" },
                    { "APISecret_ByBit_", "APISecret" },
                    { "APIKey_OKX", "APIKey" },
                    { "APISecret_OKX", "APISecret" },
                    { "passPhrase", "passPhrase" },

                }, // Общие настройки

                hotKeys = new Dictionary<HotKeys, HotKey>
                {
                    { HotKeys.UpCombineMultiplyer, new HotKey { Key = Key.OemCloseBrackets, IsActive = true, Name = "" } },
                    { HotKeys.DownCombineMultiplyer, new HotKey{ Key = Key.OemOpenBrackets, IsActive = true, Name = ""} },
                    { HotKeys.CenterPriceScale, new HotKey{ Key = Key.Space, IsActive = true, Name = ""} },
                    { HotKeys.NewStopMarketOrder, new HotKey{ Key = Key.M, IsActive = true, Name = ""} },
                    { HotKeys.CancelOrder, new HotKey{ Key = Key.C, IsActive = true, Name = ""} },
                    { HotKeys.CancelAllOrders, new HotKey{ Key = Key.A, IsActive = true, Name = ""} },
                    { HotKeys.ClosePosition, new HotKey{ Key = Key.F3, IsActive = true, Name = ""} },
                    { HotKeys.MarketBuy, new HotKey { Key = Key.F5, IsActive = false, Name = ""} },
                    { HotKeys.MarketSell, new HotKey { Key = Key.F6, IsActive = false, Name = ""} },
                    { HotKeys.Unknown, new HotKey { Key = null, IsActive = false, Name = ""} },
                },// Горячие кнопки
                
                colors = new Dictionary<ColorSettingsEnum, string>()
                {
                    { ColorSettingsEnum.Asks, "ffffb6c1" },
                    { ColorSettingsEnum.Bids, "ffadd8e6" },
                    { ColorSettingsEnum.OrderBookProfit, "ff90ee90" },
                    { ColorSettingsEnum.OrderBookLoss, "ff9370db" },
                    { ColorSettingsEnum.NewOrderLabel, "ffd3d3d3" },
                    { ColorSettingsEnum.PositionProfit, "ff008000" },
                    { ColorSettingsEnum.PositionLoss, "ffff0000" },
                    { ColorSettingsEnum.PositionLong, "ff008000" },
                    { ColorSettingsEnum.PositionShort, "ffff0000" },
                }
            };//Цвета
        }
        public BrokersEnum ActiveBroker
        {
            get => activeBroker;
            set => activeBroker = value;
        }
        
        /// <summary>
        /// No DOM window settings are stored in the settings file, so the list is empty.
        /// </summary>
        public IList<Shared.Models.DOMSettings> GetDOMSettings() => new List<Shared.Models.DOMSettings>();

        /// <summary>
        /// With nothing loaded a new empty dictionary is returned, so changes made to it are not
        /// kept.
        /// </summary>
        Dictionary<HotKeys, HotKey> ISettingsWPF.HotKeys
        {
            get => settingsStore == null ? new Dictionary<HotKeys, HotKey>() : settingsStore.hotKeys;
        }
        
        /// <summary>
        /// The key orderVolFile is answered with the order volume file name instead of a stored
        /// value; with no settings loaded the result is null.
        /// </summary>
        public string Get(string key)
        {
            try
            {
                if (key == "orderVolFile")
                    return orderVolFile;
                return settingsStore?.appSettings[key];
            }
            catch (System.Configuration.ConfigurationErrorsException)
            {
                // ignored
            }
            return null;
        }
        
        public void SaveSettings()
        {
            if (settingsStore == null)
            {
                InitializeDefaultSettings();
            }

            if (settingsStore.colors == null)
            {
                settingsStore.colors = new Dictionary<ColorSettingsEnum, string>();
            }
            
            // Each shared color is converted back to its name and overwrites the stored string, so
            // color changes made through the static dictionary are what get saved.
            foreach (var cv in colors)
            {
                settingsStore.colors[cv.Key] = cv.Value.ToDrawingColor().Name;
            }
            
            var options = new JsonSerializerOptions
            {
                WriteIndented = true
            };

            string json = JsonSerializer.Serialize(settingsStore, options);

            // The whole file is rewritten as indented JSON on every save.
            File.WriteAllText(cfgFile, json);
        }
        /// <summary>
        /// Writes or adds the key in memory only; nothing reaches disk until SaveSettings. A
        /// failure is rethrown unchanged, and success returns true.
        /// </summary>
        public bool Set(string key, string value)
        {
            try
            {
                if (settingsStore == null)
                {
                    InitializeDefaultSettings();
                }
                settingsStore.appSettings[key] = value;
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }
    }

    public class Credentials
    {
        public string APIKey { get; set; }
        public string APISecret { get; set; }
    }
}
