/*
 * Shows a notification popup with a headline and summary, and plays the sound at a relative WAV
 * path as soon as it is built. When a ticker is given, a button offers to open a DOM for it. On
 * click, the ticker becomes a symbol of the form TICKER+USDT, which is searched across every
 * instrument list in MainViewModel.exchangeInstrMap. A match is passed to the main window's view
 * model through NewDOM, and the popup closes whether or not one was found.
 */
using System;
using System.Linq;
using System.Media;
using System.Windows;
using MiriTor.ViewModels;

namespace MiriTor;

public partial class NotificationWindow : Window
{
    /// <summary>
    /// Kept from the constructor so the click handler can build the symbol; null or empty hides the
    /// button.
    /// </summary>
    private string _ticker;
    private readonly string alertSoundPath = "Sounds\\1.wav"; // 사운드 파일 경로

    public NotificationWindow(string headline, string summary, string ticker)
    {
        InitializeComponent();

        // 알림 내용 설정
        TitleText.Text = headline;
        MessageText.Text = summary;
        _ticker = ticker;

        // 마켓 버튼 설정
        if (!string.IsNullOrEmpty(_ticker))
        {
            // Upper-casing here is for the label only; the later lookup upper-cases again and
            // compares ignoring case.
            OpenTickerButton.Content = "Open " + _ticker.ToUpper();
            OpenTickerButton.Visibility = Visibility.Visible;
        }
        else
        {
            OpenTickerButton.Visibility = Visibility.Collapsed;
        }

        // 알림 소리 재생
        PlayAlertSound();
    }

    private void PlayAlertSound()
    {
        try
        {
            // Any exception from loading or playing is caught below and shown in a message box, so
            // the constructor still completes.
            using (SoundPlayer player = new SoundPlayer(alertSoundPath))
            {
                player.Play();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"알림 소리를 재생할 수 없습니다: {ex.Message}");
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OpenTickerButton_Click(object sender, RoutedEventArgs e)
    {
        // The first open MainWindow is used; if none is open or its DataContext is not a
        // MainViewModel, the else branch reports it.
        var mainWindow = Application.Current.Windows.OfType<MiriTor.MainWindow>().FirstOrDefault();
        var viewModel = mainWindow?.DataContext as MainViewModel;

        if (viewModel != null && !string.IsNullOrEmpty(_ticker))
        {
            // 모든 인스트루먼트 확인 (디버그용)
            var allInstruments = MainViewModel.exchangeInstrMap.Values.SelectMany(list => list);
            foreach (var inst in allInstruments)
            {
                Console.WriteLine($"Instrument Symbol: {inst.Symbol}"); // 디버그: 모든 인스트루먼트 출력
            }

            // 심볼 조합 시도
            var targetSymbol = _ticker.ToUpper() + "USDT"; // 예: BTCUSDT

            // Example: ticker "btc" gives "BTCUSDT"; the first instrument from any exchange whose
            // symbol matches is used, so a symbol listed under several exchanges resolves to
            // whichever the map enumerates first.
            var instrument = allInstruments.FirstOrDefault(i =>
                i.Symbol.Equals(targetSymbol, StringComparison.OrdinalIgnoreCase));

            if (instrument != null)
            {
                Console.WriteLine($"Instrument 찾음: {instrument.Symbol}, DOM 열기 시도");
                viewModel.NewDOM(instrument);
            }
            else
            {
                Console.WriteLine($"Instrument {targetSymbol}를 찾을 수 없습니다.");
                MessageBox.Show($"Instrument {targetSymbol}를 찾을 수 없습니다.");
            }
        }
        else
        {
            MessageBox.Show("MainViewModel을 찾을 수 없거나 ticker가 비어 있습니다.");
        }

        // Reached on every path, so the popup closes after success, a missing instrument or a
        // missing view model.
        Close();
    }
}
