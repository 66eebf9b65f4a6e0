/*
 * Shows a prompt that names the offered version. On confirmation, it hands the stored download
 * address to the shell and shuts the whole application down. Cancelling only closes the prompt.
 */
using System.Diagnostics;
using System.Windows;

namespace MiriTor
{
    /// <summary>
    /// CustomUpdateWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomUpdateWindow : Window
    {
        private readonly string _downloadUrl;
        public CustomUpdateWindow(string downloadUrl, string version)
        {
            InitializeComponent();
            _downloadUrl = downloadUrl;
            UpdateMessage.Text = "새로운 버전 " + version + "을 사용할 수 있습니다. 업데이트를 진행하시겠습니까?";
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the operating system choose the program that opens the address.
            // Shutdown follows at once, without waiting for that program.
            Process.Start(new ProcessStartInfo { FileName = _downloadUrl, UseShellExecute = true });
            System.Windows.Application.Current.Shutdown();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
