/*
 * Runs the main window after login. It shows the user's details and keeps a news WebSocket
 * connected, opening a notification window for each complete message and reconnecting every five
 * seconds after a failure. It renews the JWT near expiry and checks for updates every five
 * minutes. The constructor starts the socket, but InitializeDataAsync must be called afterwards to
 * start the view model client, show the trading page and start both timers. Closing the window
 * only hides it in the tray unless ForceClose set _reallyClose first. One shared cancellation
 * source stops receiving, reconnecting and status updates once shutdown or an update begins.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;

using Shared;
using System.Security.Claims;
using AutoUpdaterDotNET;
using Newtonsoft.Json;

namespace MiriTor
{
    public partial class MainWindow : Window
    {
        // WebSocket 관련 필드
        private ClientWebSocket? _webSocket;
        /// <summary>
        /// Being static readonly, the setting is read once, when the class is first used, and that
        /// address serves every reconnect.
        /// </summary>
        private static readonly string WebSocketUri = Properties.Settings.Default.NewsFeedUrl;

        // 취소 토큰 소스를 클래스 수준에서 선언하여 모든 메서드에서 접근 가능하도록 함
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        // JWT 토큰과 자동 연장 Timer
        private string? _jwtToken;
        /// <summary>
        /// Created only in InitializeDataAsync, so it is null until that runs; Window_Closing stops
        /// it with a null-conditional call.
        /// </summary>
        private DispatcherTimer? _tokenCheckTimer;

        // **추가**: 5분마다 업데이트 확인용 타이머
        private DispatcherTimer? _updateCheckTimer;

        // ------------------------------
        // [추가] TrayIcon / Balloon 관련 필드
        // ------------------------------
        private System.Windows.Forms.NotifyIcon? _trayIcon;
        /// <summary>
        /// Only ForceClose sets this. While it is false, every close request, including the title
        /// bar button, becomes a hide into the tray.
        /// </summary>
        private bool _reallyClose = false; // v2.3.4.2 실제 종료 여부 플래그
        /// <summary>
        /// Makes the balloon appear on the first hide only, for the life of the window.
        /// </summary>
        private bool _hasShownTrayMessage = false; //v2.3.4.5 트레이 안내메시지(말풍선) 한 번만 띄우도록 추가

        /// <summary>
        /// 기본 생성자
        /// </summary>
        public MainWindow() { InitializeComponent(); }

        /// <summary>
        /// 매개변수가 있는 생성자
        /// </summary>
        public MainWindow(string userEmail, int vip, string token)
        {
            // Named elements such as UserEmailText exist only after InitializeComponent, so it
            // must come first.
            InitializeComponent();

            // 로그인 시 전달받은 이메일, VIP, 토큰을 UI에 표시
            UserVipLevelText.Text = $"VIP {vip}";
            UserEmailText.Text = userEmail;
            _jwtToken = token;

            // The menu handlers, InitializeDataAsync and Window_Closing all read this view model
            // back from DataContext.
            DataContext = new ViewModels.MainViewModel();
            // StartWebSocketClient is async void, so the constructor returns without waiting for
            // the connection. Failures are retried in the background.
            StartWebSocketClient();

            // Rendering fires once per rendered frame, so the clock text is refreshed at the
            // display's frame rate.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            this.Closing += Window_Closing;
            this.Closed += Window_Closed;

            // 초기 메뉴 선택: Trading
            SetSelectedMenu(BtnTrading);

            //v2.3.4.2
            //트레이 아이콘 & 이벤트 설정
            InitializeTrayIcon();
        }

        // 트레이 아이콘/메뉴 초기화
        private void InitializeTrayIcon()
        {
            // The icon is taken from the running executable. Setting Visible means it appears in
            // the tray as soon as the window is constructed, not only when hidden.
            _trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Text = "MiriTor Terminal",
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName!), // 앱 아이콘
                Visible = true
            };

            // 트레이 아이콘 더블 클릭 시 창 복원
            _trayIcon.DoubleClick += (s, e) => RestoreWindow();

            // 트레이 컨텍스트 메뉴
            System.Windows.Forms.ContextMenuStrip contextMenu = new System.Windows.Forms.ContextMenuStrip();
            var openItem = new System.Windows.Forms.ToolStripMenuItem("Open");
            openItem.Click += (s, e) => RestoreWindow();
            contextMenu.Items.Add(openItem);

            var exitItem = new System.Windows.Forms.ToolStripMenuItem("Exit Program");
            // Exiting goes through ForceClose, so Window_Closing runs the full cleanup instead of
            // hiding the window.
            exitItem.Click += (s, e) => ForceClose();
            contextMenu.Items.Add(exitItem);

            _trayIcon.ContextMenuStrip = contextMenu;
        }

        // 창 복원
        private void RestoreWindow()
        {
            // The window is shown first, then taken out of the minimized state, then brought to
            // the front.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        // 프로그램 완전 종료
        private void ForceClose()
        {
            _reallyClose = true;
            // Close raises Closing again, this time with _reallyClose set.
            this.Close(); // 실제로 Closing 흐름 수행
        }

        /// <summary>
        /// 창 닫힘 전 처리
        /// </summary>
        private async void Window_Closing(object? sender, CancelEventArgs e)
        {
            // v2.3.4.2 Closing 이벤트
            // 실제 종료가 아니면 (그냥 X 누른 경우) -> 트레이로 숨김
            if (!_reallyClose)
            {
                // Cancelling keeps the window alive, so the socket, timers and view model keep
                // running while it is hidden.
                e.Cancel = true; // 창 닫지 않도록 취소
                this.Hide(); // v2.3.4.3 창을 숨김(트레이 상주)

                // v2.3.4.5 처음 1회만 말풍선 안내(Balloon)
                if (!_hasShownTrayMessage)
                {
                    _hasShownTrayMessage = true;

                    _trayIcon.BalloonTipTitle = "MiriTor";
                    _trayIcon.BalloonTipText =
                        "프로그램이 백그라운드에서 계속 실행됩니다.\n" +
                        "트레이 아이콘을 통해 언제든 창을 복원할 수 있습니다.";
                    _trayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                    // The value is in milliseconds.
                    _trayIcon.ShowBalloonTip(3000); // 3초간 표시
                }

                return;
            }

            // 여기부터는 진짜 종료 루틴
            if (DataContext is ViewModels.MainViewModel viewModel)
            {
                // The view model's own shutdown runs before the socket and timers are stopped.
                viewModel.OnClosing();
            }

            if (_webSocket != null && _webSocket.State == WebSocketState.Open)
            {
                // The close is sent without waiting for the server's answer, and a failing connection
                // doesn't stop the cleanup below.
                try
                {
                    await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
                }
                catch (Exception) { }
                _webSocket.Dispose();
            }

            // Cancelling ends the receive loop and any pending reconnection. It also makes
            // UpdateConnectionStatus skip UI updates from here on.
            _cancellationTokenSource.Cancel();
            _tokenCheckTimer?.Stop();
            _updateCheckTimer?.Stop();

            // 트레이 아이콘 정리
            if (_trayIcon != null)
            {
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
            }

            // 앱 종료
            System.Windows.Application.Current.Shutdown();
        }

        private void Window_Closed(object? sender, EventArgs e)
        {
            // Closing에서 이미 정리 완료
        }

        /// <summary>
        /// 업데이트 확인 등 초기화 작업
        /// </summary>
        public async Task InitializeDataAsync()
        {
            // StartClient is awaited so the trading page is created with a view model whose client
            // has already started.
            var viewModel = DataContext as ViewModels.MainViewModel;
            if (viewModel != null)
            {
                await viewModel.StartClient();
            }
            // The handler ignores its arguments, so nulls are passed.
            BtnTrading_Click(null, null);

            // These static AutoUpdater settings apply to every later check, whether it comes from
            // this call, the timer or the update button.
            AutoUpdater.ShowRemindLaterButton = false;
            AutoUpdater.ShowSkipButton = false;
            AutoUpdater.OpenDownloadPage = false;
            AutoUpdater.ReportErrors = true;
            AutoUpdater.Mandatory = false;
            // With a CheckForUpdateEvent handler attached, AutoUpdater.NET passes the result to it
            // rather than showing its own dialog. Here the result only shows or hides
            // BtnCheckUpdate.
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent;
            AutoUpdater.Start(Properties.Settings.Default.UpdateFeedUrl);

            _tokenCheckTimer = new DispatcherTimer();
            // TokenCheckTimer_Tick renews only within the last 300 seconds. A failing renewal is
            // therefore retried on later ticks, up to about five times, before expiry.
            _tokenCheckTimer.Interval = TimeSpan.FromMinutes(1);
            _tokenCheckTimer.Tick += TokenCheckTimer_Tick;
            _tokenCheckTimer.Start();

            // 5분마다 업데이트 확인
            _updateCheckTimer = new DispatcherTimer();
            _updateCheckTimer.Interval = TimeSpan.FromMinutes(5);
            // Each periodic check reports through whichever handler is subscribed at that moment.
            _updateCheckTimer.Tick += (s2, ev2) =>
            {
                AutoUpdater.Start(Properties.Settings.Default.UpdateFeedUrl);
            };
            _updateCheckTimer.Start();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles maximize. DragMove is called only while the left button is
            // still down.
            if (e.ClickCount == 2)
            {
                MaximizeRestoreButton_Click(sender, e);
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void MaximizeRestoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Normal, including Minimized, returns to Normal.
            if (this.WindowState == WindowState.Normal)
                this.WindowState = WindowState.Maximized;
            else
                this.WindowState = WindowState.Normal;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // 그냥 this.Close() → Closing 이벤트로 이동 → e.Cancel = true (트레이 숨김)
            this.Close();
        }

        /// <summary>
        /// 최초 업데이트 확인 시 호출되는 콜백
        /// 새로운 버전이 있으면 Content를 "Update to X.X.X.X"로 설정하고 버튼 표시
        /// </summary>
        private void AutoUpdater_CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // v2.3.4.4 - 오류/업데이트 없음 상황이면 숨김
            if (args.Error != null ||
                !args.IsUpdateAvailable)
            {
                // The button is also hidden on error, so a failed check removes a button shown by
                // an earlier successful one.
                BtnCheckUpdate.Visibility = Visibility.Collapsed;
                return;
            }

            // 새 버전이 있으면 "Update to X.X.X.X" 표시
            BtnCheckUpdate.Content = "Update to " + args.CurrentVersion;
            BtnCheckUpdate.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// "Update to X.X.X.X" 버튼 클릭 시 업데이트 진행
        /// </summary>
        private void BtnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Swapping handlers makes the result of this one check start a download.
            // ManualDownloadAfterCheck swaps them back.
            AutoUpdater.CheckForUpdateEvent -= AutoUpdater_CheckForUpdateEvent;
            AutoUpdater.CheckForUpdateEvent += ManualDownloadAfterCheck;

            AutoUpdater.Start(Properties.Settings.Default.UpdateFeedUrl);
        }

        /// <summary>
        /// 업데이트 확인 후 수동 다운로드 진행
        /// </summary>
        private void ManualDownloadAfterCheck(UpdateInfoEventArgs args)
        {
            // Only the button's own check downloads; the five-minute checks go back to showing the button.
            AutoUpdater.CheckForUpdateEvent -= ManualDownloadAfterCheck;
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent;

            // Errors and the no-update case only show a message; the news feed is left running.
            if (args.Error != null)
            {
                System.Windows.MessageBox.Show("업데이트 오류: " + args.Error.Message);
                return;
            }
            if (!args.IsUpdateAvailable)
            {
                System.Windows.MessageBox.Show("업데이트할 버전이 없습니다.");
                return;
            }

            try
            {
                // The news feed is closed only once an update is there to download.
                CleanupBeforeUpdate();
                // When the download starts, Environment.Exit ends the process at once, skipping
                // Window_Closing. That is why CleanupBeforeUpdate has already closed the socket.
                bool downloadStarted = AutoUpdater.DownloadUpdate(args);
                if (downloadStarted)
                {
                    Environment.Exit(0);
                }
                else
                {
                    // The socket is already closed and the cancellation source cancelled at this
                    // point, so news stays disconnected after this message.
                    System.Windows.MessageBox.Show("업데이트 다운로드 시작 실패.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("업데이트 오류: " + ex.Message);
            }
        }

        private void CleanupBeforeUpdate()
        {
            if (_webSocket != null && _webSocket.State == WebSocketState.Open)
            {
                try
                {
                    // Wait blocks the calling thread until the closing handshake finishes or
                    // fails. CloseAsync, unlike CloseOutputAsync in Window_Closing, waits for the
                    // server's close reply. Any exception raised through Wait is swallowed.
                    _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure,
                        "Update closing", CancellationToken.None).Wait();
                }
                catch (Exception) { }
                _webSocket.Dispose();
            }

            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Renews only when time is left but less than five minutes. For example, expiry at
        /// 10:00:00 UTC with the tick at 09:56:00 gives 240 s, so a renewal is made.
        /// </summary>
        private async void TokenCheckTimer_Tick(object? sender, EventArgs e)
        {
            double remaining = GetRemainingSeconds(_jwtToken);
            // 만료 5분 전에 연장
            if (remaining > 0 && remaining < 300)
            {
                await ExtendTokenAsync();
            }
        }

        private double GetRemainingSeconds(string? token)
        {
            // Zero stands for missing, unreadable or malformed tokens, so the caller never tries
            // to renew them.
            if (string.IsNullOrEmpty(token)) return 0;
            try
            {
                var handler = new JwtSecurityTokenHandler();
                if (!handler.CanReadToken(token)) return 0;

                var jwtToken = handler.ReadJwtToken(token);
                // The exp claim holds the expiry as seconds since the Unix epoch, as defined for
                // JWTs.
                var expClaim = jwtToken.Claims.FirstOrDefault(c => c.Type == "exp");
                if (expClaim == null) return 0;

                // A non-numeric value makes long.Parse throw, and the catch below turns that into
                // 0.
                long expUnix = long.Parse(expClaim.Value);
                var expiration = DateTimeOffset.FromUnixTimeSeconds(expUnix).UtcDateTime;
                var now = DateTime.UtcNow;
                return (expiration - now).TotalSeconds;
            }
            catch
            {
                return 0;
            }
        }

        private async Task ExtendTokenAsync()
        {
            if (string.IsNullOrEmpty(_jwtToken)) return;
            try
            {
                // A new HttpClient is created and disposed for each renewal.
                using (var client = new HttpClient())
                {
                    // The current token is sent as a bearer credential, and the response is read
                    // for an access_token field.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _jwtToken);
                    string url = Properties.Settings.Default.AccountServerUrl + "/extend_token";
                    HttpResponseMessage response = await client.PostAsync(url, null);
                    if (response.IsSuccessStatusCode)
                    {
                        dynamic? result = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                        // On a failed request or a missing field the old token is kept, and the
                        // next tick tries again while under 300 s remain.
                        string new_token = result?.access_token;
                        if (!string.IsNullOrEmpty(new_token))
                        {
                            // Only pages created after this point see the new token. DashboardPage
                            // and SettingsPage keep the string they were given.
                            _jwtToken = new_token;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        private async void StartWebSocketClient()
        {
            // Each reconnect attempt calls this again, so the previous socket is disposed before
            // being replaced.
            _webSocket?.Dispose();
            _webSocket = new ClientWebSocket();
            try
            {
                // The shared token lets shutdown abort a connect attempt that is still pending.
                await _webSocket.ConnectAsync(new Uri(WebSocketUri), _cancellationTokenSource.Token);
                UpdateConnectionStatus(true);
                // The receive loop is started without being awaited; it handles its own errors and
                // reconnects.
                _ = ReceiveMessages();
            }
            catch (Exception)
            {
                UpdateConnectionStatus(false);
                // RetryConnection calls back into this method, giving one attempt every five
                // seconds until a connect succeeds or cancellation is requested.
                await RetryConnection();
            }
        }

        private async Task RetryConnection()
        {
            // The delay itself is not cancellable; cancellation is checked once it ends.
            await Task.Delay(5000);
            if (_cancellationTokenSource.Token.IsCancellationRequested) return;
            StartWebSocketClient();
        }

        private void UpdateConnectionStatus(bool isConnected)
        {
            // These guards skip the UI update while the application is shutting down.
            if (System.Windows.Application.Current == null) return;
            if (System.Windows.Application.Current.Dispatcher == null) return;
            if (_cancellationTokenSource.IsCancellationRequested) return;

            // Invoke runs the update synchronously on the UI thread, since this may be reached
            // from a continuation on another thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ConnectionStatusIndicator.Fill = isConnected ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Red;
                ConnectionStatusText.Text = isConnected ? "News Connected" : "News Disconnected";
            });
        }

        private async Task ReceiveMessages()
        {
            byte[] buffer = new byte[4096];
            // A message larger than the buffer, or sent in fragments, is gathered until its last part.
            var received = new System.IO.MemoryStream();
            try
            {
                while (_webSocket.State == WebSocketState.Open && !_cancellationTokenSource.IsCancellationRequested)
                {
                    WebSocketReceiveResult? result = null;
                    try
                    {
                        // Each call fills at most 4096 bytes, and result.Count tells how many
                        // arrived.
                        result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation or disposal means shutdown or a replaced socket, so the
                        // loop ends without reconnecting.
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (Exception)
                    {
                        // Any other receive failure is treated as a lost connection and leads to a
                        // reconnect.
                        UpdateConnectionStatus(false);
                        await RetryConnection();
                        return;
                    }

                    if (result == null) break;

                    // On a server close, the handshake is completed if the socket is still Open or
                    // CloseReceived. Then the status turns red and a reconnect is scheduled.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (_webSocket != null)
                        {
                            if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.CloseReceived)
                            {
                                try
                                {
                                    await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure,
                                        "서버에 의해 연결이 종료되었습니다.",
                                        CancellationToken.None);
                                }
                                catch (ObjectDisposedException) { }
                            }
                        }
                        UpdateConnectionStatus(false);
                        await RetryConnection();
                    }
                    else
                    {
                        // For example, a 10000-byte message arrives as chunks of 4096, 4096 and
                        // 1808 bytes. They are appended here and decoded together once
                        // EndOfMessage is set.
                        received.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            string message = Encoding.UTF8.GetString(received.ToArray());
                            // Clears the stream so the next message starts empty.
                            received.SetLength(0);
                            DisplayNews(message);
                        }
                    }
                }
            }
            finally
            {
                // finally에서 Dispose 금지
            }
        }

        private void DisplayNews(string message)
        {
            try
            {
                // The message must be a JSON object. Parse errors, like any other failure here,
                // end in the message box below.
                var newsObj = Newtonsoft.Json.Linq.JObject.Parse(message);
                string headline = newsObj["headline"]?.ToString() ?? "No headline";
                string summary = newsObj["summary"]?.ToString() ?? "No summary";

                string? ticker = null;
                if (newsObj["coins"] is Newtonsoft.Json.Linq.JArray arr && arr.Count > 0)
                {
                    // Only the first entry of coins is used, in lower case; ticker stays null when
                    // the array is absent or empty.
                    ticker = arr[0]?.ToString()?.ToLower();
                }
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    NotificationWindow notificationWindow = new NotificationWindow(headline, summary, ticker);
                    notificationWindow.Show();

                    // The count includes the window just shown, so the first one sits 10 px above
                    // the bottom of the work area. With a height of 100, the second one's offset
                    // is 10 + 1 × 105 = 115.
                    double offset = 10 + ((System.Windows.Application.Current.Windows.OfType<NotificationWindow>().Count() - 1)
                                         * (notificationWindow.Height + 5));

                    notificationWindow.Top = SystemParameters.WorkArea.Height - notificationWindow.Height - offset;
                    // Right edge placed 10 px from the right of the work area.
                    notificationWindow.Left = SystemParameters.WorkArea.Width - notificationWindow.Width - 10;
                });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("뉴스 알림 표시 오류: " + ex.Message);
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // The adjusted UTC time from TimeManager is shown in local time.
            DateTime localTime = Shared.Interfaces.TimeManager.GetAdjustedUtcTime().ToLocalTime();
            AdjustedTimeText.Text = localTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast assumes the handler is attached only to a TextBox.
            var textBox = (TextBox)sender;
            if (this.DataContext is ViewModels.MainViewModel viewModel)
            {
                viewModel.SearchSymbol(textBox.Text);
            }
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.ToolBar toolBar)
            {
                // Hides the toolbar template's overflow area and removes the main panel's margin;
                // parts missing from the template are skipped.
                if (toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrid)
                    overflowGrid.Visibility = Visibility.Collapsed;
                if (toolBar.Template.FindName("MainPanelBorder", toolBar) is FrameworkElement mainPanelBorder)
                    mainPanelBorder.Margin = new Thickness(0);
            }
        }

        // 버튼 클릭 이벤트 및 스타일 관련 메서드
        private void SetSelectedMenu(System.Windows.Controls.Button selectedButton)
        {
            ResetMenuButtonSelection();
            // Clearing all three first leaves exactly one menu button tagged as selected.
            selectedButton.Tag = "Selected";
        }

        private void ResetMenuButtonSelection()
        {
            BtnTrading.Tag = null;
            BtnDashboard.Tag = null;
            BtnSetting.Tag = null;
        }

        private void BtnTrading_Click(object? sender, RoutedEventArgs e)
        {
            SetSelectedMenu(BtnTrading);
            // A new page is created on every navigation, each sharing the same view model.
            this.MainFrame.Navigate(new Views.TradingPage((ViewModels.MainViewModel)this.DataContext));
        }

        private void BtnDashboard_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedMenu(BtnDashboard);
            // The token is passed as it stands at click time.
            this.MainFrame.Navigate(new Views.DashboardPage(_jwtToken));
        }

        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedMenu(BtnSetting);
            var vm = (ViewModels.MainViewModel)this.DataContext;
            this.MainFrame.Navigate(new Views.SettingsPage(
                vm.SettingsWpf,
                vm.DomList,
                vm.SoundStore,
                vm.BrokerClientMap,
                _jwtToken
            ));
        }

        private void DiscordBanner_Click(object sender, RoutedEventArgs e)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://discord.gg/example-invite",
                UseShellExecute = true
            };
            // Opens the banner's fixed address through the shell's default handler.
            Process.Start(psi);
        }
    }
}
