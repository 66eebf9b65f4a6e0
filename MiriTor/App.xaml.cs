using System;
using System.Windows;

namespace MiriTor;

public partial class App : Application
{
    /// <summary>
    /// Loads the saved language, then signs in: SplashScreen shows MainWindow itself, and an
    /// abandoned sign-in ends the program. MainWindow's real close calls Shutdown.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        string path = $"Resources/StringResources.{MiriTor.Properties.Settings.Default.SelectedLanguage}.xaml";
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(path, UriKind.RelativeOrAbsolute) });

        if (new SplashScreen().ShowDialog() != true)
        {
            Shutdown();
        }
    }
}
