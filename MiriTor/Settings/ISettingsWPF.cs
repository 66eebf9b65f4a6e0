/*
 * Settings contract adding broker choice, DOM settings, hotkeys, explicit saving and a shared
 * color table to the base storage interface.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Shared.interfaces;
using Shared.Models;
using MiriTor.Common;

namespace MiriTor.Settings
{
    public interface ISettingsWPF : ISettingStorage
    {
        /// <summary>
        /// One static field shared by all implementers, null until something assigns it.
        /// </summary>
        public static Dictionary<ColorSettingsEnum, Color> colors;

        BrokersEnum ActiveBroker { get; set; }


        IList<DOMSettings> GetDOMSettings();

        void SaveSettings();


        Dictionary<HotKeys, HotKey> HotKeys { get; }
    }
}
