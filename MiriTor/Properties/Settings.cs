/*
 * Holds the program's settings, each read and written by name through ApplicationSettingsBase.
 * There are three read-only server addresses. The rest belong to the user: colour mode, remembered
 * sign-in, saved credentials and language.
 */
using System.Configuration;

namespace MiriTor.Properties
{
    /// <summary>
    /// The user's settings, kept between runs in the user's own configuration file.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so it can be used from more than one
        /// thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        // The servers' addresses; App.config may point them elsewhere.
        [ApplicationScopedSetting, DefaultSettingValue("https://203.0.113.10:8000")]
        public string AccountServerUrl => (string)this[nameof(AccountServerUrl)];

        [ApplicationScopedSetting, DefaultSettingValue("ws://203.0.113.10:6789")]
        public string NewsFeedUrl => (string)this[nameof(NewsFeedUrl)];

        [ApplicationScopedSetting, DefaultSettingValue("https://miritor.example/downloads/updater.xml")]
        public string UpdateFeedUrl => (string)this[nameof(UpdateFeedUrl)];

        [UserScopedSetting, DefaultSettingValue("Black")]
        public string ColorMode
        {
            get => (string)this[nameof(ColorMode)];
            // A setter changes the value in memory only; it persists once Save is called.
            set => this[nameof(ColorMode)] = value;
        }

        /// <summary>
        /// Each default is text converted to the property's type, so "False" becomes the bool
        /// false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RememberMe
        {
            get => (bool)this[nameof(RememberMe)];
            set => this[nameof(RememberMe)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SavedEmail
        {
            get => (string)this[nameof(SavedEmail)];
            set => this[nameof(SavedEmail)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SavedPassword
        {
            get => (string)this[nameof(SavedPassword)];
            set => this[nameof(SavedPassword)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("en")]
        public string SelectedLanguage
        {
            // App builds its resource dictionary's path from this value, so "en" gives
            // StringResources.en.xaml.
            get => (string)this[nameof(SelectedLanguage)];
            set => this[nameof(SelectedLanguage)] = value;
        }
    }
}
