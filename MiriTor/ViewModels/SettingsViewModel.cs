/*
 * Backs the settings page, where each hotkey, colour and sound change is written into the shared
 * settings and saved at once. Hotkeys are looked up by their enum member's name. Colours go
 * through a colour picker into AppDataStorage.colors. A new sound file is stored, loaded into the
 * sound store and played.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Win32;
using Shared.Broker;
using Shared.Common;
using MiriTor.Common;
using MiriTor.Settings;
using MiriTor.Views;

namespace MiriTor.ViewModels
{
    /// <summary>
    /// SettingsPage's hotkeys, colours and sounds; every change is saved at once.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The shared settings whose HotKeys map and SaveSettings every handler here uses.
        /// </summary>
        private readonly ISettingsWPF _settings;
        /// <summary>
        /// Closes the page; if it is null, Close does nothing.
        /// </summary>
        private readonly Action _close;
        private readonly SoundStore _soundStore;

        public SettingsViewModel(ISettingsWPF settings, Action close, List<DOMWindow> domList, SoundStore soundStore, Dictionary<BrokersEnum, IBrokerClient> clientStore)
        {
            _settings = settings;
            _close = close;
            _soundStore = soundStore;
        }

        // Each hotkey box shows its key. A box writes its text back after HotKeyChanged, and the
        // setter answers by showing the key that was stored.
        public string UpCombineMultiplyer { get => KeyOf(HotKeys.UpCombineMultiplyer); set => OnPropertyChanged(() => UpCombineMultiplyer); }
        public string DownCombineMultiplyer { get => KeyOf(HotKeys.DownCombineMultiplyer); set => OnPropertyChanged(() => DownCombineMultiplyer); }
        public string CenterPriceScale { get => KeyOf(HotKeys.CenterPriceScale); set => OnPropertyChanged(() => CenterPriceScale); }
        public string NewStopMarketOrder { get => KeyOf(HotKeys.NewStopMarketOrder); set => OnPropertyChanged(() => NewStopMarketOrder); }
        public string CancelOrder { get => KeyOf(HotKeys.CancelOrder); set => OnPropertyChanged(() => CancelOrder); }
        public string CancelAllOrders { get => KeyOf(HotKeys.CancelAllOrders); set => OnPropertyChanged(() => CancelAllOrders); }
        public string ClosePosition { get => KeyOf(HotKeys.ClosePosition); set => OnPropertyChanged(() => ClosePosition); }
        public string MarketBuy { get => KeyOf(HotKeys.MarketBuy); set => OnPropertyChanged(() => MarketBuy); }
        public string MarketSell { get => KeyOf(HotKeys.MarketSell); set => OnPropertyChanged(() => MarketSell); }

        /// <summary>
        /// An unset key shows as an empty box.
        /// </summary>
        private string KeyOf(HotKeys hotKey) => _settings.HotKeys[hotKey].Key?.ToString() ?? "";

        public void HotKeyChanged(string name, Key key)
        {
            // Enum.Parse is case-sensitive and throws for a name that is not a HotKeys member,
            // before anything is changed.
            _settings.HotKeys[Enum.Parse<HotKeys>(name)].Key = key;
            _settings.SaveSettings();
        }

        public void HotKeyChanged(string name, bool? IsChecked)
        {
            // An unchecked or indeterminate box, false or null, turns the binding off.
            _settings.HotKeys[Enum.Parse<HotKeys>(name)].IsActive = IsChecked == true;
            _settings.SaveSettings();
        }

        public void ChangeColor(ColorSettingsEnum color)
        {
            var picker = new ColorPickerWindow(AppDataStorage.colors[color]);
            // A cancelled picker leaves both the colour and the saved settings unchanged.
            if (picker.ShowDialog() == true)
            {
                AppDataStorage.colors[color] = picker.SelectedColor;
                _settings.SaveSettings();
            }
        }

        /// <summary>
        /// name is a SoundsEnum member, the setting that holds that sound's file.
        /// </summary>
        public void SetNewSoundFile(string name)
        {
            // Only wave files are offered, and cancelling leaves the sound as it was.
            var dialog = new OpenFileDialog { Filter = "Wave files (*.wav)|*.wav" };
            if (dialog.ShowDialog() != true)
                return;

            // Parsing first means a name that is not a SoundsEnum member throws before the setting
            // is written.
            var sound = Enum.Parse<SoundsEnum>(name);
            _settings.Set(name, dialog.FileName);
            _settings.SaveSettings();
            _soundStore.SetSound(sound, dialog.FileName);
            // The new sound plays once so the user hears what was chosen.
            _soundStore.PlaySound(sound);
        }

        public void Close()
        {
            _close?.Invoke();
        }
    }
}
