/*
 * Adapts ByBit's linear contracts to the shared REST client. Market replies go through GetResult,
 * which turns a nonzero retCode into an exception. The server time, the key check and the ticker
 * list read their replies directly. Instruments are joined with their tickers by symbol, and a
 * book request clamps the depth to the exchange's range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ByBitConnector.Models;
using Shared.Broker;
using Shared.Interfaces;
using Shared.interfaces;
using Shared.Models;

namespace ByBitConnector
{
    /// <summary>
    /// ByBit v5 linear contracts over its public REST API; the base address is the "Url_ByBit"
    /// setting. Replies are read through the models of ByBitConnector.Models.
    /// </summary>
    public class ByBitClient : RestBrokerClient
    {
        /// <summary>
        /// Sent as a header and also part of the signed text, so both must use this same value.
        /// </summary>
        private const string RecvWindow = "5000";
        /// <summary>
        /// Largest book size requested; larger depths are clamped to it.
        /// </summary>
        private const int MaxDepth = 500;

        public ByBitClient(string name, ILogger logger, ISettingStorage settings) : base(name, logger, settings)
        {
        }

        protected override string BaseUrl => _settings.Get("Url_ByBit");

        /// <summary>The result of a reply; a retCode other than 0 throws with retMsg.</summary>
        private async Task<T> GetResult<T>(string pathAndQuery)
        {
            var data = new ResponseHandler<T>(await GetAsync(pathAndQuery), _logger).data;
            // The exception's message is prefixed with this client's Name.
            if (data.retCode != 0)
                throw new InvalidOperationException($"{Name}: {data.retMsg}");
            return data.result;
        }

        protected override async Task<DateTime> GetServerTime()
        {
            var data = new ResponseHandler<JsonElement>(await GetAsync("/v5/market/time"), _logger).data;
            // time is read as Unix milliseconds and returned in UTC.
            return DateTimeOffset.FromUnixTimeMilliseconds(data.time).UtcDateTime;
        }

        protected override async Task<string> CheckKeys()
        {
            var key = _settings.Get("APIKey_ByBit");
            var timestamp = TimeManager.GetAdjustedUnixMs().ToString();
            // For a GET with no query, the signed text is the timestamp, key and receive window
            // joined with nothing between them, hex-encoded in lowercase.
            var sign = Hex(HmacSha256(_settings.Get("APISecret_ByBit"), timestamp + key + RecvWindow));
            var json = await GetAsync("/v5/account/info", ("X-BAPI-API-KEY", key), ("X-BAPI-TIMESTAMP", timestamp),
                ("X-BAPI-RECV-WINDOW", RecvWindow), ("X-BAPI-SIGN", sign));
            var data = new ResponseHandler<AccountInfo>(json, _logger).data;
            // Null means the keys were accepted; otherwise the exchange's retMsg becomes the base
            // class's error text.
            return data.retCode == 0 ? null : data.retMsg;
        }

        public override async Task<List<Instrument>> GetInstruments()
        {
            // This is a single request with limit 1000, so only that one page of instruments is
            // read.
            var report = await GetResult<FuturesInstrumentReport>("/v5/market/instruments-info?category=linear&limit=1000");
            // Tickers are keyed by symbol for the join below.
            var tickers = Utf8Json.JsonSerializer.Deserialize<TickersResponse>(await GetAsync("/v5/market/tickers?category=linear"))
                .list.ToDictionary(t => t.symbol);

            var result = new List<Instrument>();
            foreach (var instrument in report.list)
            {
                if (!tickers.TryGetValue(instrument.symbol, out var ticker))
                    continue;
                // Enum.TryParse matches the contract type against ContractType's member names, and
                // a value with no matching member becomes Unknown. price24hPcnt is a fraction, so
                // "0.0125" becomes 1.25 percent.
                result.Add(new Instrument
                {
                    Symbol = instrument.symbol,
                    Exchange = Name,
                    ContractType = Enum.TryParse(instrument.contractType, out ContractType type) ? type : ContractType.Unknown,
                    PricePrecision = Precision(instrument.priceFilter.tickSize),
                    LastPrice = Number(ticker.lastPrice),
                    Change24Percent = Number(ticker.price24hPcnt) * 100,
                    Volume24 = Number(ticker.volume24h),
                    FundingRate = Number(ticker.fundingRate)
                });
            }
            return result;
        }

        public override async Task<DepthSnapshot> GetDepthSnapshot(string symbol, int depth)
        {
            // Math.Clamp keeps the limit between 1 and 500, so a depth of 0 asks for 1 and a depth
            // of 800 asks for 500.
            var book = await GetResult<OrderBook>($"/v5/market/orderbook?category=linear&symbol={symbol}&limit={Math.Clamp(depth, 1, MaxDepth)}");
            // Levels then keeps the first depth levels, so a depth of 800 still returns at most
            // 500 per side.
            return new DepthSnapshot
            {
                asks = Levels(book.a, EntryType.Offer, depth),
                bids = Levels(book.b, EntryType.Bid, depth)
            };
        }
    }
}
