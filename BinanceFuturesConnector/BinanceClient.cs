/*
 * Adapts Binance USDⓈ-M futures to the shared REST client. The base class's start calls
 * GetServerTime to set the clock offset, then CheckKeys to test the keys. The instrument list
 * joins three public replies by symbol. A book request rounds the wanted depth up to a size the
 * exchange serves. Every reply is parsed as a JSON node and read through the base class's helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Shared.Broker;
using Shared.Interfaces;
using Shared.interfaces;
using Shared.Models;

namespace BinanceFuturesConnector
{
    /// <summary>
    /// Binance USDⓈ-M futures over its public REST API; the base address is the "Url" setting.
    /// </summary>
    public class BinanceClient : RestBrokerClient
    {
        /// <summary>
        /// Must stay in ascending order, because the first size not below the wanted depth is the
        /// one picked.
        /// </summary>
        private static readonly int[] DepthLimits = { 5, 10, 20, 50, 100, 500, 1000 };

        public BinanceClient(string name, ILogger logger, ISettingStorage settings) : base(name, logger, settings)
        {
        }

        protected override string BaseUrl => _settings.Get("Url");

        protected override async Task<DateTime> GetServerTime()
        {
            var reply = JsonNode.Parse(await GetAsync("/fapi/v1/time"));
            // serverTime is in Unix milliseconds, and the result is in UTC so the base class can
            // subtract DateTime.UtcNow from it.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)reply["serverTime"]).UtcDateTime;
        }

        protected override async Task<string> CheckKeys()
        {
            // The timestamp comes from the adjusted clock, so after StartAsync sets the offset it
            // matches the exchange's time.
            var query = $"timestamp={TimeManager.GetAdjustedUnixMs()}";
            // The signature is the lowercase hex HMAC-SHA256 of the query string exactly as it is
            // sent.
            var signature = Hex(HmacSha256(_settings.Get("APISecret_Binance_Futures"), query));
            var reply = JsonNode.Parse(await GetAsync($"/fapi/v2/account?{query}&signature={signature}",
                ("X-MBX-APIKEY", _settings.Get("APIKey_Binance_Futures"))));
            // An accepted request returns account data with no msg, which casts to null, the base
            // class's sign of accepted keys.
            return (string)reply["msg"];
        }

        public override async Task<List<Instrument>> GetInstruments()
        {
            var info = JsonNode.Parse(await GetAsync("/fapi/v1/exchangeInfo"));
            // A symbol that appears twice in this list makes ToDictionary throw.
            var tickers = JsonNode.Parse(await GetAsync("/fapi/v1/ticker/24hr")).AsArray()
                .ToDictionary(t => (string)t["symbol"]);
            var funding = JsonNode.Parse(await GetAsync("/fapi/v1/premiumIndex")).AsArray()
                .ToDictionary(p => (string)p["symbol"], p => Number((string)p["lastFundingRate"]));

            var result = new List<Instrument>();
            foreach (var symbol in info["symbols"].AsArray())
            {
                var name = (string)symbol["symbol"];
                // Symbols with no 24-hour ticker are left out of the result.
                if (!tickers.TryGetValue(name, out var ticker))
                    continue;
                // First throws if a symbol has no PRICE_FILTER.
                var priceFilter = symbol["filters"].AsArray().First(f => (string)f["filterType"] == "PRICE_FILTER");
                // A tickSize of "0.0100" trims to "0.01" and gives a PricePrecision of 2, and a
                // missing funding rate gives 0.
                result.Add(new Instrument
                {
                    Symbol = name,
                    Exchange = Name,
                    ContractType = (string)symbol["contractType"] switch
                    {
                        "PERPETUAL" => ContractType.LinearPerpetual,
                        "CURRENT_QUARTER" => ContractType.CurrentQuarter,
                        "NEXT_QUARTER" => ContractType.NextQuarter,
                        _ => ContractType.Unknown
                    },
                    PricePrecision = Precision((string)priceFilter["tickSize"]),
                    LastPrice = Number((string)ticker["lastPrice"]),
                    Change24Percent = Number((string)ticker["priceChangePercent"]),
                    Volume24 = Number((string)ticker["volume"]),
                    FundingRate = funding.GetValueOrDefault(name)
                });
            }
            return result;
        }

        public override async Task<DepthSnapshot> GetDepthSnapshot(string symbol, int depth)
        {
            // Binance serves only these book sizes: the smallest that holds depth, 1000 at most.
            var limit = DepthLimits.FirstOrDefault(l => l >= depth, DepthLimits[^1]);
            // Book keeps only the first depth levels of each side, so asking for 30 fetches 50
            // levels and returns 30.
            return Book(JsonNode.Parse(await GetAsync($"/fapi/v1/depth?symbol={symbol}&limit={limit}")), depth);
        }
    }
}
