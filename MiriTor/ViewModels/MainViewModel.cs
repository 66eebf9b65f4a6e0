/*
 * Connects three exchange connectors, keeps their instrument lists in a static map keyed by
 * exchange name, and drives the main window's instrument list, log window and depth-of-market
 * windows. StartClient starts every connector at once and fills the map. LoadInstruments then
 * picks one exchange and contract type, ApplyFilter narrows that set by the search text, and
 * MergeInstruments reconciles the bound Instruments collection in place. UpdateInstrumentData
 * later refreshes the map and reapplies the saved selection. Broker events and log4net events are
 * both marshalled onto the dispatcher of the thread that built the view model.
 */
using BinanceFuturesConnector;
using ByBitConnector;
using OKXConnector;
using Shared;
using Shared.Broker;
using Shared.Common;
using Shared.Interfaces;
using Shared.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MiriTor.Common;
using MiriTor.Logger;
using MiriTor.Settings;
using MiriTor.Views;

namespace MiriTor.ViewModels
{
    public class OrderVolume
    {
        public decimal Vol { get; set; }
        public OrderVolume()
        {
            
        }
    }

    public class InstrumentSettings
    {
        public int combineMultiplier { get; set; }
        public List<OrderVolume> orderVolumes { get; set; }
        public double MaxVolume { get; set; }
        public double SoundTriggerVolume { get; set; }
        public InstrumentSettings()
        {
                
        }
    }
    /// <summary>
    /// Receives log4net events as an appender and keeps the newest 500 non-DEBUG messages, newest
    /// first, in a bindable collection. The dispatcher is taken from the constructing thread, so
    /// the instance needs to be created on the thread that owns the bound view.
    /// </summary>
    public class LoggerViewModel : ViewModelBase, log4net.Appender.IAppender
    {
        private ObservableCollection<LogMessage> _logsCollection = new ObservableCollection<LogMessage>();

        /// <summary>
        /// Cap on kept rows: the 501st insert drops the oldest entry from the end.
        /// </summary>
        private readonly int _maxRowCount = 500;

        private Dispatcher _dispatcher;
        public LoggerViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public ObservableCollection<LogMessage> LogsCollection
        {
            get
            {
                return _logsCollection;
            }

            set
            {
                _logsCollection = value;
                OnPropertyChanged(() => LogsCollection);
            }
        }

        private string _name;

        public string Name
        {
            get
            {
                // Never returns null, so an unnamed appender reports an empty name.
                return _name ?? "";
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Expects each event's message object to be a MyLog, which supplies the text and source;
        /// the level name becomes Priority.
        /// </summary>
        public void DoAppend(log4net.Core.LoggingEvent loggingEvent)
        {
            MyLog e = (MyLog)loggingEvent.MessageObject;
            try
            {
                var message = new LogMessage();
                message.Priority = loggingEvent.Level.ToString();
                message.Message = e.Message;
                message.Source = e.Source;
                message.Time = DateTime.Now;

                // DEBUG events are dropped here rather than by the root level, which
                // MainViewModel's constructor sets to All.
                if (message.Priority == "DEBUG")
                {
                    return;
                }

                // Invoke blocks the logging thread until the row has been inserted on the
                // dispatcher thread.
                _dispatcher.Invoke(
                    new Action(() => {
                        // Newest goes to index 0, so trimming from the end removes the oldest;
                        // e.g. with 500 rows a new message makes 501 and the last row is removed,
                        // leaving 500.
                        LogsCollection.Insert(0, message);
                        if (LogsCollection.Count > _maxRowCount)
                        {
                            LogsCollection.RemoveAt(LogsCollection.Count - 1);
                        }
                    }));
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
        }
    }

    public class MainViewModel: ViewModelBase
    {
        private ObservableCollection<Instrument> _instruments = new ObservableCollection<Instrument>();
        public ObservableCollection<Instrument> Instruments
        {
            get => _instruments;
            set
            {
                if (_instruments != value)
                {
                    _instruments = value;
                    OnPropertyChanged(() => Instruments);
                }
            }
        }

        private string _searchText = "";
        public string SearchText
        {
            get => _searchText;
            // Each change of text refilters the list; setting the same text again does nothing.
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(() => SearchText);
                    ApplyFilter();
                }
            }
        }

        /// <summary>
        /// Static, so every instance and the NewDOM lookup share one map; each list object is kept
        /// and only its contents are replaced on StartClient or UpdateInstrumentData.
        /// </summary>
        public static Dictionary<string, List<Instrument>> exchangeInstrMap { get; private set; } = new Dictionary<string, List<Instrument>>();

        private string _connectionStatus = "";
        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                _connectionStatus = value;
                OnPropertyChanged(() => ConnectionStatus);
            }
        }

        private Shared.Interfaces.ILogger _logger;
        private ISettingsWPF _settings;
        private SoundStore _soundStore;
        /// <summary>
        /// One connector per broker; NewDOM picks from it by exchange name.
        /// </summary>
        private Dictionary<BrokersEnum, IBrokerClient> _clientStore = new Dictionary<BrokersEnum, IBrokerClient>();
        private LoggerViewModel _loggerViewModel;

        private Dispatcher _dispatcher;
        List<DOMWindow> DOMList = new List<DOMWindow>();
        /// <summary>
        /// Gates the Logon status message; in this class it is written only at Logout.
        /// </summary>
        private bool IsLogon = false;

        private List<Shared.Models.Instrument> _currentInstruments = new();

        private LoggerView _loggerView;
        /// <summary>
        /// Next DOM id, seeded from the clock and incremented per window.
        /// </summary>
        private long newDOMId;
        public MainViewModel()
        {
            // Loads the log4net settings from the application config before any logger is used.
            log4net.Config.XmlConfigurator.Configure();
            _dispatcher = Dispatcher.CurrentDispatcher;
            _logger = new MiriTor.Logger.Logger();
            _soundStore = new SoundStore();
            _settings = new AppDataStorage();

            // For each sound type, a stored path that exists on disk is loaded; a missing file
            // leaves that sound unset and its volume unread.
            foreach (SoundsEnum soundType in Enum.GetValues(typeof(SoundsEnum)))
            {
                string path = _settings.Get(soundType.ToString());
                if (System.IO.File.Exists(path))
                {
                    _soundStore.SetSound(soundType, path);
                    // Volumes are stored from 0 to 100; the sound store takes 1.0 as full level.
                    if (float.TryParse(_settings.Get(soundType + "Volume"), out float volume))
                    {
                        // E.g. a stored "75" becomes 0.75; an unparsable value leaves the volume
                        // untouched.
                        _soundStore.SetVolume(soundType, volume / 100f);
                    }
                }
            }

            // These names are the same strings that NewDOM switches on.
            _clientStore.Add(BrokersEnum.BinanceFutures, new BinanceClient("Binance", _logger, _settings));
            _clientStore.Add(BrokersEnum.ByBit, new ByBitClient("ByBit", _logger, _settings));
            _clientStore.Add(BrokersEnum.OKX, new OKXClient("OKX", _logger, _settings));

            // Subscribed before any StartAsync call, so each connector's Started event reaches the
            // handler.
            foreach (var client in _clientStore.Values)
            {
                client.BrokerEventHandler += _client_BrokerEventHandler;
            }
            ConnectionStatus = "Disconnected";
            _loggerViewModel = new LoggerViewModel();
            // Ticks count 100 ns units, so modulo 10^10 keeps about the last 1000 seconds of the
            // clock as a number of up to 10 digits; e.g. a remainder of 1234567890 gives DOM ids
            // "1234567890", "1234567891" and so on.
            newDOMId = DateTime.Now.Ticks % 10000000000L;


            // Attaches this appender to the root logger at level All so every event reaches
            // DoAppend, which filters DEBUG itself; Configured marks the hierarchy ready.
            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            hierarchy.Root.Level = log4net.Core.Level.All;
            hierarchy.Root.AddAppender(_loggerViewModel);
            hierarchy.Configured = true;

            _logger.Log(Shared.Interfaces.LogPriority.SYSTEM, "Application started", "Application");

        }

        private void _client_BrokerEventHandler(string name, BrokerEvent brokerEvent, string text)
        {
            // Connectors may raise events on other threads; Invoke runs the switch on the
            // dispatcher and blocks the connector's thread until it finishes, including while an
            // error box is open.
            _dispatcher.Invoke(() =>
            {
                // ConnectionStatus is shared by all three connectors, so it shows whichever event
                // arrived last.
                switch (brokerEvent)
                {
                    case BrokerEvent.Started:
                        ConnectionStatus = "Try to connect";
                        _logger.Log(Shared.Interfaces.LogPriority.SYSTEM, $"Connector {name} started", "Application");
                        break;
                    case BrokerEvent.Stopped:
                        ConnectionStatus = "Connector stopped";
                        _logger.Log(Shared.Interfaces.LogPriority.SYSTEM, $"Connector {name} stopped", "Application");
                        break;

                    case BrokerEvent.Logon:
                        // Logon updates the status and log only while IsLogon is false.
                        if (!IsLogon)
                        {
                            ConnectionStatus = "Connected";
                            _logger.Log(Shared.Interfaces.LogPriority.SYSTEM, $"Session {name} Logon", "Application");
                        }
                        break;
                    case BrokerEvent.Logout:
                        IsLogon = false;
                        ConnectionStatus = "Disconnected";
                        _logger.Log(Shared.Interfaces.LogPriority.SYSTEM, $"Session {name} Logout", "Application");
                        break;

                    case BrokerEvent.Error:
                        MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
            });
        }



        public async Task StartClient()
        {
            // If any connector fails to start or to list, WhenAll rethrows and the map stays
            // empty.
            exchangeInstrMap.Clear();

            // All connectors start and list their instruments concurrently; the results come back
            // in _clientStore order once every task has finished.
            var results = await Task.WhenAll(_clientStore.Select(async kv =>
            {
                var connector = kv.Value;
                await connector.StartAsync();
                var list = await connector.GetInstruments();
                return (connector.Name, list);
            }));
            foreach (var (name, map) in results)
            {
                if (!exchangeInstrMap.ContainsKey(name))
                    exchangeInstrMap[name] = new List<Instrument>();

                exchangeInstrMap[name].Clear();
                exchangeInstrMap[name].AddRange(map);
            }

            // Clears the visible list; nothing shows until LoadInstruments picks an exchange and
            // contract type.
            Instruments.Clear();
            _currentInstruments.Clear();




        }
        public void LoadInstruments(string exchange, string marketType)
        {
            // A string that matches neither an enum name nor one of the literals below stays
            // Unknown, which then selects only instruments typed Unknown.
            ContractType parsedType = ContractType.Unknown;

            // Convert marketType string to ContractType enum; a ContractType name, as
            // GenerateExchangeContractMap gives, parses as it is.
            if (Enum.TryParse(marketType, out ContractType namedType))
                parsedType = namedType;
            else if (marketType == "FUTURES")
                parsedType = ContractType.ReverseFutures;
            else if (marketType == "PERPETUAL")
                parsedType = ContractType.LinearPerpetual;
            else if (marketType == "SWAP")
                parsedType = ContractType.LinearSwap;
            else if (marketType == "CURRENT_QUARTER")
                parsedType = ContractType.CurrentQuarter;
            else if (marketType == "NEXT_QUARTER")
                parsedType = ContractType.NextQuarter;
            else if (marketType == "CURRENT_MONTH")
                parsedType = ContractType.CurrentMonth;
            else if (marketType == "NEXT_MONTH")
                parsedType = ContractType.NextMonth;



            // Saved before the lookup, so UpdateInstrumentData can fill the list once this
            // exchange's instruments arrive, even if the map has no entry yet.
            _selectedExchange = exchange;
            _selectedMarketType = parsedType;

            if (!exchangeInstrMap.TryGetValue(exchange, out var allInstruments))
            {
                // An unknown exchange empties the list without applying the search.
                Instruments.Clear();
                _currentInstruments.Clear();
                return;
            }

            var filtered = allInstruments
                .Where(i => i.ContractType == parsedType)
                .ToList();

            // Replaces the selection; the search text is still applied on top of it.
            _currentInstruments = filtered;
            ApplyFilter();
        }

        public void SearchSymbol(string symbolTxt)
        {
            SearchText = symbolTxt;
        }

        /// <summary>
        /// Reads _searchText rather than taking a parameter, so it serves SearchText,
        /// LoadInstruments and UpdateInstrumentData alike. Matching is a case-insensitive substring
        /// test, e.g. "btc" matches both "BTCUSDT" and "WBTCUSDT"; blank text shows the whole
        /// selection.
        /// </summary>
        private void ApplyFilter()
        {
            var filtered = _currentInstruments.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                string upper = _searchText.ToUpper();
                // Instruments without a symbol are hidden whenever a search is active.
                filtered = filtered.Where(i => i.Symbol != null && i.Symbol.ToUpper().Contains(upper));
            }

            MergeInstruments(Instruments, filtered.ToList());
        }

        /// <summary>
        /// Reconciles by symbol instead of replacing the collection, so rows already shown keep
        /// their objects and positions and only their market fields are written. Symbols in target
        /// must be unique and non-null, since ToDictionary throws otherwise. Example: target [A, B]
        /// and fresh [B, C] updates B, appends C and removes A, giving [B, C].
        /// </summary>
        private void MergeInstruments(ObservableCollection<Instrument> target, List<Instrument> fresh)
        {
            // Create a dictionary for quick lookups of instruments in the target collection.
            var existingInstruments = target.ToDictionary(i => i.Symbol, i => i);

            foreach (var newInstrument in fresh)
            {
                if (existingInstruments.TryGetValue(newInstrument.Symbol, out var existing))
                {
                    // Update volatile fields in place.
                    existing.LastPrice = newInstrument.LastPrice;
                    existing.Change24Percent = newInstrument.Change24Percent;
                    existing.Volume24 = newInstrument.Volume24;
                    existing.FundingRate = newInstrument.FundingRate;

                    // Remove from dictionary to track processed instruments.
                    existingInstruments.Remove(newInstrument.Symbol);
                    continue;
                }

                // Append new instruments.
                target.Add(newInstrument);
            }

            // Remove instruments that are no longer in the fresh list.
            foreach (var old in existingInstruments)
            {
                target.Remove(old.Value);
            }
        }
        /// <summary>
        /// Polls instruments without starting the connectors, so StartClient must have run first.
        /// The map lists are refilled in place, and the current selection is rebuilt only for the
        /// selected exchange, using the saved contract type. A failure inside WhenAll is swallowed
        /// before the map is touched, so the list keeps its last data.
        /// </summary>
        public async Task UpdateInstrumentData()
        {
            try
            {
                var results = await Task.WhenAll(_clientStore.Select(async kv =>
                {
                    var client = kv.Value;
                    string exchName = client.Name;
                    var instrumentList = await client.GetInstruments();
                    return (exchName, instrumentList);
                }));

                foreach (var (exchName, instrumentList) in results)
                {
                    if (!exchangeInstrMap.ContainsKey(exchName))
                        exchangeInstrMap[exchName] = new List<Instrument>();

                    exchangeInstrMap[exchName].Clear();
                    exchangeInstrMap[exchName].AddRange(instrumentList);

                    // A null market type means LoadInstruments has not run, so no selection is
                    // rebuilt.
                    if (_selectedExchange == exchName && _selectedMarketType != null)
                    {
                        _currentInstruments = exchangeInstrMap[exchName]
                                     .Where(i => i.ContractType == _selectedMarketType)
                                     .ToList();
                    }
                }
                // The rebuilt selection holds the freshly fetched objects, and the merge copies
                // their values onto the rows already shown.
                ApplyFilter();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Searches every exchange case-insensitively and opens the first match; when several
        /// exchanges, or several contract types, list the same symbol, the one enumerated first
        /// wins.
        /// </summary>
        public void NewDOM(string ticker)
        {
            var lowerSymbol = ticker.ToLower();

            // 모든 거래소에 걸쳐 찾을 수 있도록
            Instrument foundInstr = null;
            foreach (var kv in MainViewModel.exchangeInstrMap)
            {
                foundInstr = kv.Value.FirstOrDefault(i => i.Symbol.Equals(lowerSymbol, StringComparison.OrdinalIgnoreCase));
                if (foundInstr != null)
                    break;
            }

            if (foundInstr != null)
            {
                NewDOM(foundInstr);
            }
            else
            {
                MessageBox.Show($"티커({ticker})를 찾을 수 없습니다.");
            }
        }
        /// <summary>
        /// Builds the window settings, resolves the connector from the instrument's exchange name
        /// and opens a DOM window that is kept in DOMList for OnClosing.
        /// </summary>
        public void NewDOM(Instrument instr)
        {
            var domSettings = new Shared.Models.DOMSettings()
            {
                Instrument = instr,
                StartMultiplyer = 1,
            };
            // Post-increment: the window takes the current value and the counter moves on, so ids
            // are unique within a run.
            domSettings.DomId = (newDOMId++).ToString();

            // Both depth settings must parse as integers; if either fails, a warning is shown and
            // no window opens, and the id just taken is not reused.
            if (!int.TryParse(_settings.Get("LaggerLvlCount"), out int laggerLvlCount)
                || !int.TryParse(_settings.Get("InitialSnapshotLvlCount"), out int initialSnapshotLvlCount))
            {
                MessageBox.Show("잘못된 설정 값이 있습니다.", "Incorrect settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            domSettings.DOMDepth = laggerLvlCount;
            domSettings.APISnapshotDepth = initialSnapshotLvlCount;


            IBrokerClient client;
            // Exchange names other than these three throw before any window is created.
            switch (instr.Exchange)
            {
                case "Binance":
                    client = _clientStore[BrokersEnum.BinanceFutures];
                    break;

                case "ByBit":
                    client = _clientStore[BrokersEnum.ByBit];
                    break;

                case "OKX":
                    client = _clientStore[BrokersEnum.OKX];
                    break;

                default:
                    throw new Exception("Unknown broker name " + instr.Exchange);

            }

            // The window gets the same connector, logger, settings and sound store instances that
            // this view model holds.
            var newWin = new DOMWindow(client, _logger, _settings, domSettings, _soundStore);
            DOMList.Add(newWin);
            newWin.Show();
        }

        /// <summary>
        /// Lists each exchange's distinct contract type names, with null types listed as "Unknown";
        /// these are enum names, so LoadInstruments parses them back directly. E.g. an exchange
        /// with two LinearPerpetual instruments and one CurrentQuarter instrument maps to
        /// ["LinearPerpetual", "CurrentQuarter"], in first-seen order.
        /// </summary>
        public Dictionary<string, List<string>> GenerateExchangeContractMap()
        {
            // An empty map yields an empty result, the same as the loop would.
            if (exchangeInstrMap.Count == 0)
            {
                return new Dictionary<string, List<string>>();
            }

            var result = new Dictionary<string, List<string>>();

            foreach (var kv in exchangeInstrMap)
            {
                string exchangeName = kv.Key; // e.g. "Binance"
                                              // Distinct the ContractTypes in this exchange’s instrument list:
                var distinctTypes = kv.Value
                    .Select(i => i.ContractType?.ToString() ?? "Unknown")
                    .Distinct()
                    .ToList();

                // Add or update a map entry
                result[exchangeName] = distinctTypes;
            }

            return result;
        }

        private string _selectedExchange;
        /// <summary>
        /// Nullable so UpdateInstrumentData can tell whether LoadInstruments has run.
        /// </summary>
        private ContractType? _selectedMarketType;

        public ISettingsWPF SettingsWpf
        {
            get => _settings;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by callers alter the connectors this class
        /// uses.
        /// </summary>
        public Dictionary<BrokersEnum, IBrokerClient> BrokerClientMap
        {
            get => _clientStore;
        }

        public List<DOMWindow> DomList
        {
            get => DOMList;
        }

        public SoundStore SoundStore
        {
            get
            { return _soundStore; }
        }

        /// <summary>
        /// Opens the log window, one at a time.
        /// </summary>
        public void ShowLogView()
        {
            if (_loggerView == null)
            {
                _loggerView = new LoggerView(_loggerViewModel);
                // A closed WPF window cannot be shown again, so the field is cleared and the next
                // call builds a new one; otherwise Show and Activate bring the open window
                // forward.
                _loggerView.Closed += (s, e) => _loggerView = null;
            }
            _loggerView.Show();
            _loggerView.Activate();
        }

        /// <summary>
        /// Closes each DOM window opened through NewDOM, then the log window if one is open.
        /// </summary>
        public void OnClosing()
        {
            foreach (var dom in DOMList)
            {
                dom?.Close();
            }

            _loggerView?.Close();


        }
    }
}
