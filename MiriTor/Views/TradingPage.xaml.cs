/*
 * Lists the instruments of a chosen exchange and market type, and opens an order-book window on
 * double-click. Choosing an exchange refills the market types and selects the first, which loads
 * that market's instruments. A five-second timer refreshes their prices only while the page is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Shared.Models;
using MiriTor.ViewModels;

namespace MiriTor.Views;

/// <summary>
/// Instruments of the chosen exchange and market type, with their prices refreshed on a timer.
/// </summary>
public partial class TradingPage : Page
{
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Maps each exchange's name to its market types.
    /// </summary>
    private readonly Dictionary<string, List<string>> _contractMap;
    private readonly DispatcherTimer _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };

    public TradingPage(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = _viewModel = viewModel;

        _contractMap = viewModel.GenerateExchangeContractMap();
        ExchangeCombo.ItemsSource = _contractMap.Keys;
        // Selecting the first exchange starts the chain that fills the market types and loads the
        // instruments.
        ExchangeCombo.SelectedIndex = 0;

        _refreshTimer.Tick += async (s, e) => await _viewModel.UpdateInstrumentData();
        Loaded += (s, e) => _refreshTimer.Start();
        // Stopping on unload ends the refreshes while the page is not shown.
        Unloaded += (s, e) => _refreshTimer.Stop();
    }

    private void ExchangeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ExchangeCombo.SelectedItem is string exchange)
        {
            MarketTypeCombo.ItemsSource = _contractMap[exchange];
            MarketTypeCombo.SelectedIndex = 0;
        }
    }

    private void MarketTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ExchangeCombo.SelectedItem is string exchange && MarketTypeCombo.SelectedItem is string marketType)
        {
            _viewModel.LoadInstruments(exchange, marketType);
        }
    }

    private void InstrumentsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click with no instrument selected does nothing.
        if (InstrumentsGrid.SelectedItem is Instrument instrument)
        {
            _viewModel.NewDOM(instrument);
        }
    }

    private void LogButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        _viewModel.ShowLogView();
    }
}
