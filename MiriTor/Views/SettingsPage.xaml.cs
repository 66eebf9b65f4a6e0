/*
 * Settings page for exchange API keys, hot keys, colours, sounds, theme and language, plus
 * registration of a Binance BUID with an account server. Most settings edits go to a
 * SettingsViewModel set as DataContext, while API keys are read from and written to the
 * ISettingsWPF store directly. The page also calls the account server with the JWT passed to its
 * constructor. BUID registration runs in a fixed order: Binance first, then the server.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiriTor;
using MiriTor.Common;
using MiriTor.Settings;
using MiriTor.ViewModels;
using System.Security.Cryptography;
using Shared.Broker;
using System.Threading.Tasks;
using Shared.interfaces;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using MiriTor.Views;
using System.Text;




namespace MiriTor.Views
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        readonly ISettingsWPF _settings;
        /// <summary>
        /// The same broker clients the view model receives. The save button restarts each of them
        /// so they pick up new keys.
        /// </summary>
        private Dictionary<BrokersEnum, IBrokerClient> _clientStore;
        /// <summary>
        /// Bearer token sent with both account-server requests, to /profile and /register_buid.
        /// </summary>
        private string _jwtToken;

        /// <summary>
        /// Hold the latest text of each password box as reported by Pass_TextChanged. Button_Click
        /// writes these to settings instead of reading the boxes again.
        /// </summary>
        private string BinanceSpotPassword;
        private string BinanceFuturesPassword;
        private string ByBitPassword;
        private string OKXPassword;
        private string OKXPassPhrase;
        public SettingsPage(ISettingsWPF settings, List<DOMWindow> domList, SoundStore soundStore, Dictionary<BrokersEnum, IBrokerClient> clientStore, string token)
        {
            InitializeComponent();

            _settings = settings;
            _clientStore = clientStore;
            _jwtToken = token; // 🔥 JWT 저장

            DataContext = new SettingsViewModel(settings, () => { ClosePage(); }, domList, soundStore, clientStore);

            // Stored keys and secrets are copied into the boxes when the page opens, so the page
            // shows what is currently saved.
            FuturesKey.Text = _settings.Get("APIKey_Binance_Futures");
            FuturesPassword.Password = _settings.Get("APISecret_Binance_Futures");
            ByBitKey.Text = _settings.Get("APIKey_ByBit");
            ByBit_Password.Password = _settings.Get("APISecret_ByBit");
            OKXKey.Text = _settings.Get("APIKey_OKX");
            OKX_Password.Password = _settings.Get("APISecret_OKX");
            OKX_PassPhrase.Password = _settings.Get("passPhrase");

            // Each hot key is matched to a checkbox named "<key>_CheckBox". FindName returns null
            // when no such element exists, and the pattern then skips that key.
            foreach (var hotKey in _settings.HotKeys)
            {
                if (FindName(hotKey.Key + "_CheckBox") is CheckBox checkBox)
                    checkBox.IsChecked = hotKey.Value.IsActive;
            }
            // If this differs from the combo's current value, WPF raises SelectionChanged, and the
            // language dictionary is applied again through SwitchLanguage.
            LanguageCombo.SelectedValue = MiriTor.Properties.Settings.Default.SelectedLanguage;

            LoadBuidAsync(); // 🔥 비동기로 값 가져오기

            // When the page leaves the visual tree, the view model is closed.
            Unloaded += SettingsPage_Unloaded;
        }

        private void SettingsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingsViewModel)?.Close();
        }

        private void ClosePage()
        {
        }
        /// <summary>
        /// Fetches the user's profile and switches the BUID area between two modes: a read-only
        /// text when a BUID exists, or an input box with a register button when none does. It is
        /// async void, so any failure is caught here and shown in BuidText instead of being thrown.
        /// After each await it resumes on the WPF UI thread, which lets it set control properties
        /// directly.
        /// </summary>
        private async void LoadBuidAsync()
        {
            try
            {
                string url = $"{MiriTor.Properties.Settings.Default.AccountServerUrl}/profile";
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _jwtToken);
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        var responseData = JsonConvert.DeserializeObject<UserResponse>(responseString);

                        // A null response or an empty buid both count as "not registered yet" and
                        // show the input controls.
                        if (responseData != null && !string.IsNullOrEmpty(responseData.buid))
                        {
                            BuidText.Visibility = Visibility.Visible;
                            BuidText.Text = responseData.buid;

                            BuidTextBox.Visibility = Visibility.Hidden;
                            BtnCheckRegister.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            BuidText.Visibility = Visibility.Hidden;
                            BuidTextBox.Visibility = Visibility.Visible;
                            BtnCheckRegister.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // On a non-success status only the text is changed. The input box and
                        // button keep their XAML visibility.
                        BuidText.Text = "Failed to load BUID";
                        BuidText.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                BuidText.Text = "Error: " + ex.Message;
                BuidText.Visibility = Visibility.Visible;
            }
        }
        // Binance BUID 등록 후 서버도 갱신
        private async void BtnCheckRegister_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace is trimmed, so a value of only spaces becomes empty and is rejected
            // below.
            string newBuid = BuidTextBox.Text?.Trim();

            if (string.IsNullOrEmpty(newBuid))
            {
                MessageBox.Show("BUID를 입력해주세요.");
                return;
            }

            // Binance 등록
            bool binanceSuccess = await RegisterBuidOnBinanceAsync(newBuid);
            // The server is only called after Binance accepts the BUID, so the account server
            // never records a BUID that Binance refused.
            if (!binanceSuccess)
            {
                MessageBox.Show("Binance BUID 등록 실패 또는 이미 존재하는 BUID입니다.");
                return;
            }

            // 서버 등록
            bool serverSuccess = await RegisterBuidOnServerAsync(newBuid);
            if (serverSuccess)
            {
                BuidText.Text = newBuid;
                BuidText.Visibility = Visibility.Visible;
                BuidTextBox.Visibility = Visibility.Hidden;
                BtnCheckRegister.Visibility = Visibility.Hidden;

                MessageBox.Show("BUID 등록이 완료되었습니다.");
            }
            else
            {
                MessageBox.Show("서버 DB 저장 실패.");
            }
        }

        /// <summary>
        /// Builds a signed form body from brokerId, customerId (the BUID) and a millisecond
        /// timestamp, then POSTs it to the futures referral endpoint under the "Url" setting. Every
        /// exception maps to false, so the caller cannot tell a network error from a rejection.
        /// </summary>
        private async Task<bool> RegisterBuidOnBinanceAsync(string newBuid)
        {
            try
            {
                string brokerId = "YOUR_BROKER_ID";
                string apiSecret = _settings.Get("APISecret_Binance_Futures");
                string apiKey = _settings.Get("APIKey_Binance_Futures");

                long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The signature covers exactly this string, so the body below must repeat it
                // unchanged before appending the signature. For customerId 12345 the body reads
                // "brokerId=…&customerId=12345&timestamp=…&signature=<hex>".
                string queryString = $"brokerId={brokerId}&customerId={newBuid}&timestamp={timestamp}";
                string signature = CreateSignature(queryString, apiSecret);

                string bodyString = queryString + "&signature=" + signature;
                var content = new StringContent(bodyString, Encoding.UTF8, "application/x-www-form-urlencoded");

                string url = _settings.Get("Url") + "/fapi/v1/apiReferral/userCustomization";

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    // The API key goes in this header, while the secret is only used to sign and
                    // is never sent.
                    client.DefaultRequestHeaders.Add("X-MBX-APIKEY", apiKey);

                    var response = await client.PostAsync(url, content);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// HMAC-SHA256 of the UTF-8 query string, keyed with the UTF-8 secret. The 32-byte hash
        /// becomes 64 lowercase hex characters: BitConverter gives "AB-3F-…", then the dashes are
        /// removed and the text is lowercased to "ab3f…".
        /// </summary>
        private string CreateSignature(string queryString, string secretKey)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(queryString));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// POSTs {"buid": value} as JSON with the bearer token. It returns true only on a success
        /// status, and false on any other status or any exception.
        /// </summary>
        private async Task<bool> RegisterBuidOnServerAsync(string newBuid)
        {
            try
            {
                string url = $"{MiriTor.Properties.Settings.Default.AccountServerUrl}/register_buid";
                string json = JsonConvert.SerializeObject(new { buid = newBuid });

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _jwtToken);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        // 응답 DTO
        public class UserResponse
        {
            public int id { get; set; }
            public string email { get; set; }
            public int vip { get; set; }
            public string uid { get; set; }
            public string buid { get; set; }
            public DateTime created_at { get; set; }
        }

        /// <summary>
        /// The TextBox's own Name serves as the hot-key name. UpdateSource pushes the box text into
        /// its binding right away, without waiting for focus loss.
        /// </summary>
        private void Box_KeyDown(object sender, KeyEventArgs e)
        {
            var box = sender as TextBox;

            ((SettingsViewModel)DataContext).HotKeyChanged(box.Name, e.Key);
            box.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            
            // Takes the text before the first underscore, so "Buy_CheckBox" gives "Buy". This
            // pairs with the constructor's naming only while the hot-key name itself contains no
            // underscore.
            string nameBox = cb?.Name.Split('_')[0];
            
            ((SettingsViewModel)DataContext).HotKeyChanged(nameBox, IsChecked: cb.IsChecked);
        }
        /// <summary>
        /// These keys are forwarded from the tunnelling preview stage, which runs before the
        /// TextBox's own key handling, so they can still be recorded as hot keys.
        /// </summary>
        private void Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Back)
            {
                Box_KeyDown(sender, e);
            }
            if (e.Key == Key.Home || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down ||
                e.Key == Key.Insert || e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.Delete || e.Key == Key.End)
            {
                Box_KeyDown(sender, e);
            }
        }
        /// <summary>
        /// The sender's Name decides which field receives the password. Boxes with any other name
        /// are ignored.
        /// </summary>
        private void Pass_TextChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            switch (passwordBox.Name)
            {
                case "SpotPassword":
                    BinanceSpotPassword = passwordBox.Password;
                    break;
                case "FuturesPassword":
                    BinanceFuturesPassword = passwordBox.Password;
                    break;
                case "ByBit_Password":
                    ByBitPassword = passwordBox.Password;
                    break;
                case "OKX_Password":
                    OKXPassword = passwordBox.Password;
                    break;
                case "OKX_PassPhrase":
                    OKXPassPhrase = passwordBox.Password;
                    break;
            };
        }
        /// <summary>
        /// Writes all keys and secrets, persists them with SaveSettings, then restarts the broker
        /// clients one after another, awaiting each restart. Saving comes first so the restarted
        /// clients read the new values from the same settings object.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            _settings.Set("APIKey_Binance_Futures", FuturesKey.Text);
            _settings.Set("APISecret_Binance_Futures", BinanceFuturesPassword);
            _settings.Set("APIKey_ByBit", ByBitKey.Text);
            _settings.Set("APISecret_ByBit", ByBitPassword);
            _settings.Set("APIKey_OKX", OKXKey.Text);
            _settings.Set("APISecret_OKX", OKXPassword);
            _settings.Set("passPhrase", OKXPassPhrase);
            _settings.SaveSettings();
            foreach(var client in _clientStore.Values)
                await client.RestartAsync(_settings as ISettingStorage);
        }
        private void AskColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.Asks);
        }
        private void BidColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.Bids);
        }
        private void OrderBookProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.OrderBookProfit);
        }
        private void OrderBookLoss_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.OrderBookLoss);
        }
        private void PositionProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.PositionProfit);
        }
        private void PositionLoss_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.PositionLoss);
        }
        private void PositionLong_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.PositionLong);
        }
        private void PositionShort_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.PositionShort);
        }
        private void OrderColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((SettingsViewModel)DataContext).ChangeColor(ColorSettingsEnum.NewOrderLabel);
        }
        private void Button_Click_Sound(object sender, RoutedEventArgs e)
        {
            // The button's Tag names the sound event. A missing Tag passes null to the view model.
            var evt = (sender as Button).Tag?.ToString();
            ((SettingsViewModel)DataContext).SetNewSoundFile(evt);
        }
        private void LightMode_Checked(object sender, RoutedEventArgs e)
        {
            // Only the stored mode string is changed and saved. Dark mode stores "Black".
            MiriTor.Properties.Settings.Default.ColorMode = "Light";
            MiriTor.Properties.Settings.Default.Save();
        }

        private void DarkMode_Checked(object sender, RoutedEventArgs e)
        {
            MiriTor.Properties.Settings.Default.ColorMode = "Black";
            MiriTor.Properties.Settings.Default.Save();
        }
        /// <summary>
        /// A null selection is ignored, so clearing the combo leaves the current language in place.
        /// </summary>
        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combo = sender as ComboBox;
            if (combo.SelectedValue == null) return;

            string langCode = combo.SelectedValue.ToString();
            SwitchLanguage(langCode);
        }

        /// <summary>
        /// Replaces every merged application dictionary with the one language file. For "ko" the
        /// file is Resources/StringResources.ko.xaml. Any other merged dictionaries are removed
        /// too, and a missing file makes the ResourceDictionary load throw.
        /// </summary>
        private void SwitchLanguage(string langCode)
        {
            var dict = Application.Current.Resources.MergedDictionaries;
            dict.Clear();

            string path = $"Resources/StringResources.{langCode}.xaml";
            var language = new ResourceDictionary { Source = new Uri(path, UriKind.RelativeOrAbsolute) };
            dict.Add(language);

            // 🔥 선택된 언어를 Settings에 저장
            MiriTor.Properties.Settings.Default.SelectedLanguage = langCode;
            MiriTor.Properties.Settings.Default.Save();
        }

    }


}
