using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiriTor;

public partial class SplashScreen : Window
{
    /// <summary>
    /// 로그인 성공 시 이메일
    /// </summary>
    public string LoggedInEmail { get; private set; }

    /// <summary>
    /// 로그인 성공 시 VIP 레벨
    /// </summary>
    public int LoggedInVipLevel { get; private set; }

    /// <summary>
    /// 로그인 성공 시 액세스 토큰
    /// </summary>
    public string AccessToken { get; private set; }

    public SplashScreen()
    {
        InitializeComponent();
        DisplayVersion();

        // "RememberMe"가 저장되어 있으면 이메일·비밀번호 자동 채우기
        if (Properties.Settings.Default.RememberMe)
        {
            // SavedEmail이 저장되어 있다면
            EmailBox.Text = Properties.Settings.Default.SavedEmail;

            // SavedPassword가 저장되어 있다면
            // It is kept encrypted for this Windows user (DPAPI); a value that can't be decrypted
            // leaves the box empty.
            try
            {
                PasswordBox.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(
                    Convert.FromBase64String(Properties.Settings.Default.SavedPassword), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception) { }

            RememberMeCheckBox.IsChecked = true;
        }
    }

    /// <summary>
    /// 버전 보여주기
    /// </summary>
    private void DisplayVersion()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        VersionTextBlock.Text = $"Version {version}";
    }

    /// <summary>
    /// 회원가입 텍스트 클릭 시
    /// </summary>
    private void SignUp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://portal.example/en/signup",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show($"회원가입 페이지를 열 수 없습니다.\n{ex.Message}");
        }
    }

    /// <summary>
    /// 로그인 버튼 클릭
    /// </summary>
    private async void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        string email = EmailBox.Text.Trim();
        string password = PasswordBox.Password;

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            MessageBox.Show("이메일과 비밀번호를 입력하세요.");
            return;
        }

        // 1) 로그인 API 호출 -> access_token 받기
        string? token = await RequestLoginToken(email, password);
        if (string.IsNullOrEmpty(token))
        {
            MessageBox.Show("로그인 실패. 이메일/비밀번호 확인!");
            return;
        }

        // 2) 프로필 API 호출 -> 이메일 / VIP 정보 받기
        var profile = await GetProfile(token);
        if (profile == null)
        {
            MessageBox.Show("프로필 조회 실패! (토큰 문제?)");
            return;
        }

        // 3) VIP 레벨 저장
        LoggedInEmail = profile.email;
        LoggedInVipLevel = profile.vip;
        AccessToken = token;

        if (RememberMeCheckBox.IsChecked == true)
        {
            // 체크박스가 ON이면 저장
            Properties.Settings.Default.RememberMe = true;
            Properties.Settings.Default.SavedEmail = email;
            Properties.Settings.Default.SavedPassword = Convert.ToBase64String(
                ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }
        else
        {
            // 체크 OFF면 저장해둔 정보 비우기
            Properties.Settings.Default.RememberMe = false;
            Properties.Settings.Default.SavedEmail = "";
            Properties.Settings.Default.SavedPassword = "";
        }

        Properties.Settings.Default.Save();

        // **기존 로그인 패널 숨기기**
        LoginPanelBorder.Visibility = Visibility.Collapsed;
        // **로딩 패널 보이게 하기**
        LoadingPanel.Visibility = Visibility.Visible;

        try
        {
            // **데이터 로딩 수행**
            MainWindow mainWin = new MainWindow(LoggedInEmail, LoggedInVipLevel, AccessToken);
            await mainWin.InitializeDataAsync(); // 비동기 데이터 로딩

            // 로딩이 끝나면 MainWindow 띄우기
            DialogResult = true;  // SplashScreen 닫힘 표시
            mainWin.Show();       // 실제 MainWindow 등장
        }
        catch (Exception ex)
        {
            // **로딩 중 오류 발생 시 처리**
            LoadingPanel.Visibility = Visibility.Collapsed;
            LoginPanelBorder.Visibility = Visibility.Visible; // 다시 로그인 화면으로
            MessageBox.Show($"데이터 로딩 중 오류가 발생했습니다.\n{ex.Message}");
        }
    }

    /// <summary>
    /// 로그인 API 호출 -> access_token
    /// </summary>
    private async Task<string?> RequestLoginToken(string email, string password)
    {
        try
        {
            using (var client = new HttpClient())
            {
                var loginData = new { email, password };
                string json = JsonSerializer.Serialize(loginData);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                string url = $"{Properties.Settings.Default.AccountServerUrl}/login"; // 서버 주소

                HttpResponseMessage resp = await client.PostAsync(url, content);
                if (!resp.IsSuccessStatusCode)
                    return null; // 401 등

                string responseString = await resp.Content.ReadAsStringAsync();
                using (JsonDocument doc = JsonDocument.Parse(responseString))
                {
                    if (doc.RootElement.TryGetProperty("access_token", out var tokenElem))
                    {
                        return tokenElem.GetString();
                    }
                }
            }
        }
        catch (Exception)
        {
            return null;
        }

        return null;
    }

    /// <summary>
    /// 프로필 API 호출 -> { id, email, vip }
    /// </summary>
    private async Task<ProfileModel?> GetProfile(string token)
    {
        try
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                string url = $"{Properties.Settings.Default.AccountServerUrl}/profile";
                HttpResponseMessage resp = await client.GetAsync(url);
                if (!resp.IsSuccessStatusCode)
                {
                    return null;
                }

                string json = await resp.Content.ReadAsStringAsync();
                var profile = JsonSerializer.Deserialize<ProfileModel>(json);
                if (profile == null) return null;
                return profile;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}

/// <summary>
/// 프로필(유저 정보) 모델
/// </summary>
public class ProfileModel
{
    public int id { get; set; }
    public string email { get; set; }
    public int vip { get; set; }
}
