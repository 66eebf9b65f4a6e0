using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Shared.Interfaces;
using Shared.interfaces;
using Shared.Models;

namespace Shared.Broker
{
    /// <summary>
    /// What the three REST connectors share: the session's events, the start with the server time
    /// and one signed key check, the restart with new settings, and reading the replies.
    /// </summary>
    public abstract class RestBrokerClient : IBrokerClient
    {
        protected static readonly HttpClient Http = new HttpClient();
        protected readonly ILogger _logger;
        protected ISettingStorage _settings;

        protected RestBrokerClient(string name, ILogger logger, ISettingStorage settings)
        {
            Name = name;
            _logger = logger;
            _settings = settings;
        }

        public string Name { get; }

        public event Action<string, BrokerEvent, string> BrokerEventHandler;

        /// <summary>Base address of the exchange's REST API, from the settings.</summary>
        protected abstract string BaseUrl { get; }

        protected abstract Task<DateTime> GetServerTime();

        /// <summary>One signed account request: null when the keys are accepted, else the exchange's message.</summary>
        protected abstract Task<string> CheckKeys();

        public abstract Task<List<Instrument>> GetInstruments();

        public abstract Task<DepthSnapshot> GetDepthSnapshot(string symbol, int depth);

        public async Task StartAsync()
        {
            Raise(BrokerEvent.Started, "");
            var serverTime = await GetServerTime();
            TimeManager.Offset = serverTime - DateTime.UtcNow;

            var error = await CheckKeys();
            if (error == null)
                Raise(BrokerEvent.Logon, "");
            else
                Raise(BrokerEvent.Error, $"{Name}: {error}");
        }

        public async Task RestartAsync(ISettingStorage settings)
        {
            Raise(BrokerEvent.Logout, "");
            Raise(BrokerEvent.Stopped, "");
            _settings = settings;
            await StartAsync();
        }

        private void Raise(BrokerEvent brokerEvent, string text) => BrokerEventHandler?.Invoke(Name, brokerEvent, text);

        /// <summary>The reply's text whatever its status, since the exchanges tell a refusal in the body.</summary>
        protected async Task<string> GetAsync(string pathAndQuery, params (string Name, string Value)[] headers)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl.TrimEnd('/') + pathAndQuery);
            foreach (var (name, value) in headers)
                request.Headers.Add(name, value);
            using var response = await Http.SendAsync(request);
            return await response.Content.ReadAsStringAsync();
        }

        protected static byte[] HmacSha256(string secret, string data) =>
            HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret ?? ""), Encoding.UTF8.GetBytes(data));

        protected static string Hex(byte[] hash) => Convert.ToHexString(hash).ToLowerInvariant();

        protected static double Number(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        /// <summary>Decimals of a tick size, e.g. "0.10" gives 1 and "1" gives 0.</summary>
        protected static int Precision(string tickSize)
        {
            var text = tickSize.Contains('.') ? tickSize.TrimEnd('0') : tickSize;
            return text.Contains('.') ? text.Length - text.IndexOf('.') - 1 : 0;
        }

        /// <summary>Book levels of [price, volume, ...] texts, the best first, to depth.</summary>
        protected static List<MarketUpdate> Levels(IEnumerable<string[]> levels, EntryType type, int depth) =>
            levels.Take(depth).Select(l => new MarketUpdate { Price = Number(l[0]), Volume = Number(l[1]), Type = type }).ToList();

        /// <summary>A book whose "asks" and "bids" are lists of such levels, to depth.</summary>
        protected static DepthSnapshot Book(JsonNode book, int depth) => new DepthSnapshot
        {
            asks = Levels(book["asks"].Deserialize<List<string[]>>(), EntryType.Offer, depth),
            bids = Levels(book["bids"].Deserialize<List<string[]>>(), EntryType.Bid, depth)
        };
    }
}
