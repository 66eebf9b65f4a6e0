/*
 * Shows one instrument's order book as a ladder. On load it fetches a depth snapshot and centres
 * the ladder, then a one-second timer fetches again. Each fetch rebuilds the combined bands from
 * the current scale and loads the snapshot into them before the visible rows are replaced. Active
 * hotkeys change the scale or recentre the ladder, and both take effect through the same refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Shared.Broker;
using Shared.Interfaces;
using Shared.Models;
using VirtualMarket;
using MiriTor.Common;
using MiriTor.Settings;

namespace MiriTor.Views;

/// <summary>
/// The combined ladder of one instrument's book, loaded from a depth snapshot and refreshed on a
/// timer; the active hotkeys change the bands' width and recentre the ladder.
/// </summary>
public partial class DOMWindow : Window
{
    private readonly IBrokerClient _client;
    private readonly ILogger _logger;
    private readonly ISettingsWPF _settings;
    private readonly DOMSettings _domSettings;
    private readonly CombinedVirtualMarketDepthUpgrade _depth;
    /// <summary>
    /// A DispatcherTimer ticks on the UI thread, so each refresh updates the rows there.
    /// </summary>
    private readonly DispatcherTimer _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    private readonly ObservableCollection<PriceLevel> _rows = new ObservableCollection<PriceLevel>();
    /// <summary>
    /// Replaced as a whole by with-expressions rather than changed in place.
    /// </summary>
    private LaggerScaleSettings _scale;

    public DOMWindow(IBrokerClient client, ILogger logger, ISettingsWPF settings, DOMSettings domSettings, SoundStore soundStore)
    {
        InitializeComponent();
        _client = client;
        _logger = logger;
        _settings = settings;
        _domSettings = domSettings;

        Title = $"{domSettings.Instrument.Exchange} {domSettings.Instrument.Symbol}";
        _scale = new LaggerScaleSettings(domSettings.DOMDepth, domSettings.StartMultiplyer);
        _depth = new CombinedVirtualMarketDepthUpgrade(_scale, domSettings.Instrument, logger);
        LadderList.ItemsSource = _rows;

        _refreshTimer.Tick += async (s, e) => await Refresh(false);
        // The first refresh is centred, and the timer starts only after it finishes.
        Loaded += async (s, e) =>
        {
            await Refresh(true);
            _refreshTimer.Start();
        };
        // Stopping the timer ends the requests once the window is closed.
        Closed += (s, e) => _refreshTimer.Stop();
    }

    /// <summary>
    /// Bands add volume, so each refresh first rebuilds them in place (or around the live mid when
    /// centered), then loads the new snapshot.
    /// </summary>
    private async Task Refresh(bool centered)
    {
        try
        {
            var snapshot = await _client.GetDepthSnapshot(_domSettings.Instrument.Symbol, _domSettings.APISnapshotDepth);
            // An empty side gives a default MarketUpdate, so its best price reads 0.
            var market = new MarketInfo(snapshot.bids.FirstOrDefault().Price, snapshot.asks.FirstOrDefault().Price);

            _depth.RefreshSettings(_scale, centered);
            _depth.Update(market, Enumerable.Empty<MarketUpdate>(), true, snapshot);

            // Rows are replaced in place, so the list keeps its scroll position.
            for (int i = 0; i < _depth.Count; i++)
            {
                if (i < _rows.Count)
                    _rows[i] = _depth.Get(i);
                else
                    _rows.Add(_depth.Get(i));
            }
            if (centered)
            {
                // The middle row is scrolled into view, so with 100 rows that is row 50.
                LadderList.ScrollIntoView(_rows[_depth.Count / 2]);
            }
        }
        catch (Exception ex)
        {
            // A failed fetch is only logged; the timer keeps running and tries again on the next
            // tick.
            _logger.Log(LogPriority.Error, ex, Title, "Depth snapshot failed");
        }
    }

    private async void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The first active binding whose key matches wins, and with no match the action is
        // Unknown.
        var action = _settings.HotKeys.Where(h => h.Value.IsActive && h.Value.Key == e.Key)
            .Select(h => h.Key).DefaultIfEmpty(HotKeys.Unknown).First();

        switch (action)
        {
            case HotKeys.UpCombineMultiplyer:
                _scale = _scale with { combinedLevels = _scale.combinedLevels + 1 };
                break;
            case HotKeys.DownCombineMultiplyer:
                // Math.Max keeps combinedLevels at 1 or more, so 3 goes to 2 and 1 stays 1.
                _scale = _scale with { combinedLevels = Math.Max(1, _scale.combinedLevels - 1) };
                break;
            case HotKeys.CenterPriceScale:
                // Only recentres; the scale stays as it is.
                break;
            default:
                // Other keys are left unhandled, for the rest of the window to process.
                return;
        }

        // Marking the key handled stops it from reaching the focused control, and only
        // CenterPriceScale refreshes centred.
        e.Handled = true;
        await Refresh(action == HotKeys.CenterPriceScale);
    }
}
