/*
 * Adapts OKX swaps to the shared REST client. Every request goes through GetData, which turns a
 * code other than "0" into an exception carrying the exchange's message. The key check catches
 * that exception and returns its message as the error text. Instruments are joined with their
 * tickers by instId, and a book request clamps the depth to the exchange's range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Shared.Broker;
using Shared.Interfaces;
using Shared.interfaces;
using Shared.Models;

namespace OKXConnector
{
    /// <summary>
    /// OKX v5 swaps over its public REST API; the base address is the "Url_OKX" setting.
    /// </summary>
    public class OKXClient : RestBrokerClient
    {
        /// <summary>
        /// Largest book size requested; larger depths are clamped to it.
        /// </summary>
        private const int MaxDepth = 400;

        public OKXClient(string name, ILogger logger, ISettingStorage settings) : base(name, logger, settings)
        {
        }

        protected override string BaseUrl => _settings.Get("Url_OKX");

        /// <summary>The data list of a reply; OKX answers code "0" on success.</summary>
        private async Task<JsonArray> GetData(string pathAndQuery, params (string Name, string Value)[] headers)
        {
            var reply = JsonNode.Parse(await GetAsync(pathAndQuery, headers));
            if ((string)reply["code"] != "0")
                throw new InvalidOperationException($"{Name}: {(string)reply["msg"]}");
            return reply["data"].AsArray();
        }

        protected override async Task<DateTime> GetServerTime()
        {
            var data = await GetData("/api/v5/public/time");
            // ts is a string of Unix milliseconds, so it is parsed before conversion.
            return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse((string)data[0]["ts"])).UtcDateTime;
        }

        protected override async Task<string> CheckKeys()
        {
            const string path = "/api/v5/account/config";
            // The timestamp is ISO 8601 UTC with milliseconds and is part of the signed text, so
            // the same string goes in the header.
            var timestamp = TimeManager.GetAdjustedUtcTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            // The signature is the Base64 HMAC-SHA256 of the timestamp, method and path, with no
            // body for a GET.
            var sign = Convert.ToBase64String(HmacSha256(_settings.Get("APISecret_OKX"), timestamp + "GET" + path));
            try
            {
                await GetData(path, ("OK-ACCESS-KEY", _settings.Get("APIKey_OKX")), ("OK-ACCESS-SIGN", sign),
                    ("OK-ACCESS-TIMESTAMP", timestamp), ("OK-ACCESS-PASSPHRASE", _settings.Get("passPhrase")));
                return null;
            }
            catch (InvalidOperationException ex)
            {
                // A refused check returns the message, while network or parse errors still
                // propagate.
                return ex.Message;
            }
        }

        public override async Task<List<Instrument>> GetInstruments()
        {
            var instruments = await GetData("/api/v5/public/instruments?instType=SWAP");
            var tickers = (await GetData("/api/v5/market/tickers?instType=SWAP")).ToDictionary(t => (string)t["instId"]);

            var result = new List<Instrument>();
            foreach (var instrument in instruments)
            {
                var name = (string)instrument["instId"];
                if (!tickers.TryGetValue(name, out var ticker))
                    continue;
                var last = Number((string)ticker["last"]);
                var open = Number((string)ticker["open24h"]);
                // The change is measured against the 24-hour open, so a last price of 105 over an
                // open of 100 gives 5, and an open of 0 gives 0 instead of dividing by zero.
                // FundingRate is not set here, so it stays 0.
                result.Add(new Instrument
                {
                    Symbol = name,
                    Exchange = Name,
                    ContractType = (string)instrument["instType"] == "SWAP" ? ContractType.LinearSwap : ContractType.Unknown,
                    PricePrecision = Precision((string)instrument["tickSz"]),
                    LastPrice = last,
                    Change24Percent = open == 0 ? 0 : (last - open) / open * 100,
                    Volume24 = Number((string)ticker["volCcy24h"])
                });
            }
            return result;
        }

        public override async Task<DepthSnapshot> GetDepthSnapshot(string symbol, int depth)
        {
            // The first data entry holds the book, and Book then keeps the first depth levels of
            // each side.
            return Book((await GetData($"/api/v5/market/books?instId={symbol}&sz={Math.Clamp(depth, 1, MaxDepth)}"))[0], depth);
        }
    }
}
