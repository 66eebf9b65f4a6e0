/*
 * Dashboard page that, once loaded, fetches the user's profile and 30-day trade volume from the
 * account server with the bearer token it was given. It fills text blocks and a progress bar
 * toward the next VIP tier. A loading overlay covers the page while both requests run. Each
 * request catches its own errors and returns null, so a failure leaves the related fields
 * unfilled. Tier thresholds come from two switch tables keyed by VIP level.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MiriTor.Views;

public partial class DashboardPage : Page
{
    private string _token;
    /// <summary>
    /// Static and readonly, so the setting is read once when the type is first used, and later
    /// changes are not seen by this page.
    /// </summary>
    private static readonly string BASE_URL = MiriTor.Properties.Settings.Default.AccountServerUrl; // 서버 주소

    public DashboardPage(string token)
    {
        InitializeComponent();
        _token = token;

        // The requests start on Loaded, so the constructor returns without waiting on the network.
        this.Loaded += DashboardPage_Loaded;
    }

    private async void DashboardPage_Loaded(object sender, RoutedEventArgs e)
    {
        ShowOverlay(true);
        await LoadDataAsync();
        ShowOverlay(false);
    }

    private void ShowOverlay(bool show)
    {
        LoadingOverlay.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    private async Task LoadDataAsync()
    {
        // 1) 프로필
        var profile = await GetProfile(_token);
        if (profile != null)
        {
            EmailTextBlock.Text = profile.email ?? "";
            VipTextBlock.Text = $"VIP {profile.vip}";
            UidTextBlock.Text = $"MiriTor UID: {profile.uid}";
            // Label text comes from application resources, so the wording follows the loaded
            // resource dictionary; a missing key yields null and only the date is shown.
            string createdAtLabel = (string)Application.Current.Resources["Dashboard_CreatedAt"];

            // If created_at is absent from the JSON, it keeps DateTime's default and prints as
            // 0001-01-01.
            CreatedAtTextBlock.Text = $"{createdAtLabel} {profile.created_at:yyyy-MM-dd}";
        }

        // 2) 30일 거래량
        var volumeResp = await GetTradeVolume30d(_token);
        // Volume is shown only when both calls succeeded, because the scale depends on the
        // profile's VIP level.
        if (volumeResp != null && profile != null)
        {
            double maxVol = GetMaxVolume(profile.vip);
            VolumeProgressBar.Maximum = maxVol;

            // The clamp applies only to the bar value; the text and the percentage below use the
            // raw volume.
            double val = volumeResp.volume30days;
            if (val < 0) val = 0;
            if (val > maxVol) val = maxVol;

            VolumeProgressBar.Value = val;

            // Example: VIP 1 with 20,000,000 volume gives a maximum of 50,000,000 and 40.00%; a
            // volume above the maximum shows 100.00%.
            double pct = (volumeResp.volume30days / maxVol) * 100.0;
            if (pct > 100) pct = 100;

            VolumeTextBlock.Text = $"{volumeResp.volume30days:N2} / {maxVol:N0} ({pct:0.00}%)";

            string nextVipText = GetNextVipText(profile.vip);

            string nextVipLabel = (string)Application.Current.Resources["Dashboard_NextVIPTarget"];

            NextVipTargetTextBlock.Text = $"{nextVipLabel} {nextVipText}";
        }
    }

    /// <summary>
    /// Bar maximum per VIP level; level 2, higher levels and unknown values, including negatives,
    /// all use 200,000,000.
    /// </summary>
    private double GetMaxVolume(int vip)
    {
        switch (vip)
        {
            case 0: return 10000000;
            case 1: return 50000000;
            case 2: return 200000000;
            default: return 200000000;
        }
    }

    /// <summary>
    /// Thresholds for levels 0 to 2 match the maxima in GetMaxVolume; any other level reports the
    /// top tier.
    /// </summary>
    private string GetNextVipText(int currentVip)
    {
        switch (currentVip)
        {
            case 0: return "10,000,000 (VIP 1)";
            case 1: return "50,000,000 (VIP 2)";
            case 2: return "200,000,000 (VIP 3)";
            default: return "MAX VIP LEVEL";
        }
    }

    private async Task<ProfileModel?> GetProfile(string token)
    {
        try
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                string url = $"{BASE_URL}/profile";
                var resp = await client.GetAsync(url);
                // A non-success status throws here and is caught below, so it returns null like
                // any network or JSON failure.
                resp.EnsureSuccessStatusCode();
                string json = await resp.Content.ReadAsStringAsync();
                // Case-insensitive matching lets JSON fields such as Email or VIP bind to these
                // lowercase properties.
                var profile = JsonSerializer.Deserialize<ProfileModel>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                return profile;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private async Task<Volume30dResponse?> GetTradeVolume30d(string token)
    {
        try
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                string url = $"{BASE_URL}/trade_volume_30d";
                var resp = await client.GetAsync(url);
                resp.EnsureSuccessStatusCode();
                string json = await resp.Content.ReadAsStringAsync();
                var volumeData = JsonSerializer.Deserialize<Volume30dResponse>(json, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                return volumeData;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}

/// <summary>
/// Inside this namespace, GetProfile deserializes into this type rather than the MiriTor one, which
/// adds uid and created_at.
/// </summary>
public class ProfileModel
{
    public int id { get; set; }
    public string email { get; set; }
    public int vip { get; set; }
    public string uid { get; set; }
    public DateTime created_at { get; set; }
}

public class Volume30dResponse
{
    /// <summary>
    /// Declared as a double, so the server must send this field as a JSON number.
    /// </summary>
    public double volume30days { get; set; }
}
