/*
 * Shows the log window, with the given view model as its data context.
 */
using System.Windows;
using MiriTor.ViewModels;

namespace MiriTor.Views;

public partial class LoggerView : Window
{
    public LoggerView(LoggerViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
