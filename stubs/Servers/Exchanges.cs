// Stand-in for the exchanges: answers the paths the connectors call, in each exchange's reply
// shape, computed from market.json; signed calls are checked against the keys in appsettings.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

public record Listing(string symbol, string contractType, string tickSize, string last, string open, string volume,
    string fundingRate, List<string[]> bids, List<string[]> asks)
{
    /// <summary>The 24-hour change as a fraction of the opening price.</summary>
    public double Change => (Parse(last) - Parse(open)) / Parse(open);

    static double Parse(string text) => double.Parse(text, CultureInfo.InvariantCulture);
}

public static class Exchanges
{
    public static void Map(WebApplication app)
    {
        var market = JsonSerializer.Deserialize<Dictionary<string, List<Listing>>>(
            File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "market.json")));
        var keys = app.Configuration.GetSection("Exchanges");
        MapBinance(app, market["Binance"], keys.GetSection("Binance"));
        MapByBit(app, market["ByBit"], keys.GetSection("ByBit"));
        MapOkx(app, market["OKX"], keys.GetSection("OKX"));
    }

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    static string Text(double value) => Math.Round(value, 6).ToString(CultureInfo.InvariantCulture);

    static byte[] Hmac(string secret, string data) => HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(data));

    static string Hex(byte[] hash) => Convert.ToHexString(hash).ToLowerInvariant();

    static Listing Find(List<Listing> listings, string symbol) => listings.FirstOrDefault(l => l.symbol == symbol);

    static void MapBinance(WebApplication app, List<Listing> listings, IConfiguration keys)
    {
        app.MapGet("/fapi/v1/time", () => new { serverTime = Now() });
        app.MapGet("/fapi/v1/exchangeInfo", () => new
        {
            timezone = "UTC",
            serverTime = Now(),
            symbols = listings.Select(l => new
            {
                l.symbol, l.contractType, status = "TRADING",
                filters = new[] { new { filterType = "PRICE_FILTER", l.tickSize } }
            })
        });
        app.MapGet("/fapi/v1/ticker/24hr", () => listings.Select(l => new
        {
            l.symbol, lastPrice = l.last, openPrice = l.open, priceChangePercent = Text(l.Change * 100), l.volume
        }));
        app.MapGet("/fapi/v1/premiumIndex", () => listings.Select(l => new { l.symbol, markPrice = l.last, lastFundingRate = l.fundingRate }));
        // Every depth reply carries lastUpdateId 1, unlike Binance, where the id rises with each
        // book update.
        app.MapGet("/fapi/v1/depth", (string symbol, int? limit) => Find(listings, symbol) is { } l
            ? Results.Ok(new { lastUpdateId = 1, E = Now(), T = Now(), bids = l.bids.Take(limit ?? 500), asks = l.asks.Take(limit ?? 500) })
            : Results.BadRequest(new { code = -1121, msg = "Invalid symbol." }));
        // Balances and positions here are always zero and empty, whereas Binance returns the
        // account's actual balances and open positions.
        app.MapGet("/fapi/v2/account", async (HttpRequest request) => (await BinanceSigned(request, keys)).Refusal
            ?? Results.Ok(new { totalWalletBalance = "0", availableBalance = "0", assets = Array.Empty<object>(), positions = Array.Empty<object>() }));

        var customers = new HashSet<string>();
        app.MapPost("/fapi/v1/apiReferral/userCustomization", async (HttpRequest request) =>
        {
            var (refusal, parameters) = await BinanceSigned(request, keys);
            var form = QueryHelpers.ParseQuery(parameters);
            string customerId = form["customerId"], brokerId = form["brokerId"];
            lock (customers)
            {
                if (refusal == null && !customers.Add(customerId))
                    refusal = Results.BadRequest(new { code = -1102, msg = "This customerId has been registered." });
            }
            return refusal ?? Results.Ok(new { customerId, brokerId });
        });
    }

    /// <summary>
    /// Binance signs the query and the form body together: the signature is the hex HMAC-SHA256 of
    /// all the parameters before it.
    /// </summary>
    static async Task<(IResult Refusal, string Parameters)> BinanceSigned(HttpRequest request, IConfiguration keys)
    {
        var parameters = request.QueryString.Value.TrimStart('?') + await new StreamReader(request.Body).ReadToEndAsync();
        // Only the key and the signature are checked here. Unlike Binance, a timestamp or
        // recvWindow outside the receive window is never refused.
        if (request.Headers["X-MBX-APIKEY"] != keys["ApiKey"])
            return (Results.Json(new { code = -2015, msg = "Invalid API-key, IP, or permissions for action." }, statusCode: 401), parameters);
        var at = parameters.LastIndexOf("signature=", StringComparison.Ordinal);
        if (at < 0 || Hex(Hmac(keys["ApiSecret"], parameters[..at].TrimEnd('&'))) != parameters[(at + 10)..])
            return (Results.Json(new { code = -1022, msg = "Signature for this request is not valid." }, statusCode: 400), parameters);
        return (null, parameters);
    }

    static IResult ByBit(object result, int retCode = 0, string retMsg = "OK") =>
        Results.Ok(new { retCode, retMsg, result, retExtInfo = new { }, time = Now() });

    static void MapByBit(WebApplication app, List<Listing> listings, IConfiguration keys)
    {
        app.MapGet("/v5/market/time", () => ByBit(new { timeSecond = (Now() / 1000).ToString(), timeNano = (Now() * 1000000).ToString() }));
        app.MapGet("/v5/market/instruments-info", () => ByBit(new
        {
            category = "linear",
            list = listings.Select(l => new
            {
                l.symbol, l.contractType, status = "Trading",
                priceFilter = new { minPrice = l.tickSize, maxPrice = "1999999", l.tickSize },
                leverageFilter = new { minLeverage = "1", maxLeverage = "100", leverageStep = "0.01" }
            }),
            nextPageCursor = ""
        }));
        app.MapGet("/v5/market/tickers", () => ByBit(new
        {
            category = "linear",
            list = listings.Select(l => new
            {
                l.symbol, lastPrice = l.last, markPrice = l.last, prevPrice24h = l.open, price24hPcnt = Text(l.Change), volume24h = l.volume, l.fundingRate
            })
        }));
        app.MapGet("/v5/market/orderbook", (string symbol, int? limit) => Find(listings, symbol) is { } l
            ? ByBit(new { s = l.symbol, b = l.bids.Take(limit ?? 25), a = l.asks.Take(limit ?? 25), ts = Now(), u = 1 })
            : ByBit(new { }, 10001, "params error: symbol invalid"));
        app.MapGet("/v5/account/info", (HttpRequest request) =>
        {
            // ByBit signs timestamp + key + recvWindow + query, in hex HMAC-SHA256.
            var h = request.Headers;
            if (h["X-BAPI-API-KEY"] != keys["ApiKey"])
                return ByBit(new { }, 10003, "API key is invalid.");
            var origin = $"{h["X-BAPI-TIMESTAMP"]}{h["X-BAPI-API-KEY"]}{h["X-BAPI-RECV-WINDOW"]}{request.QueryString.Value.TrimStart('?')}";
            // The timestamp here is only part of the signed string. ByBit itself also refuses a
            // request whose timestamp falls outside the receive window.
            if (Hex(Hmac(keys["ApiSecret"], origin)) != h["X-BAPI-SIGN"])
                return ByBit(new { }, 10004, $"error sign! origin_string[{origin}]");
            return ByBit(new { unifiedMarginStatus = 1, marginMode = "REGULAR_MARGIN", updatedTime = Now().ToString() });
        });
    }

    static IResult Okx(object data, string code = "0", string msg = "", int status = 200) =>
        Results.Json(new { code, msg, data }, statusCode: status);

    static void MapOkx(WebApplication app, List<Listing> listings, IConfiguration keys)
    {
        app.MapGet("/api/v5/public/time", () => Okx(new[] { new { ts = Now().ToString() } }));
        app.MapGet("/api/v5/public/instruments", () => Okx(listings.Select(l => new
        {
            instType = l.contractType, instId = l.symbol, tickSz = l.tickSize, state = "live", ctType = "linear"
        })));
        app.MapGet("/api/v5/market/tickers", () => Okx(listings.Select(l => new
        {
            instType = l.contractType, instId = l.symbol, l.last, open24h = l.open, volCcy24h = l.volume, ts = Now().ToString()
        })));
        app.MapGet("/api/v5/market/books", (string instId, int? sz) => Find(listings, instId) is { } l
            ? Okx(new[] { new { asks = l.asks.Take(sz ?? 1).Select(a => new[] { a[0], a[1], "0", "1" }), bids = l.bids.Take(sz ?? 1).Select(b => new[] { b[0], b[1], "0", "1" }), ts = Now().ToString() } })
            : Okx(Array.Empty<object>(), "51001", "Instrument ID does not exist", 400));
        app.MapGet("/api/v5/account/config", (HttpRequest request) =>
        {
            // OKX signs timestamp + method + path with query + body, in base64 HMAC-SHA256.
            var h = request.Headers;
            if (h["OK-ACCESS-KEY"] != keys["ApiKey"])
                return Okx(Array.Empty<object>(), "50111", "Invalid OK-ACCESS-KEY", 401);
            if (h["OK-ACCESS-PASSPHRASE"] != keys["Passphrase"])
                return Okx(Array.Empty<object>(), "50105", "Invalid OK-ACCESS-PASSPHRASE", 401);
            var prehash = $"{h["OK-ACCESS-TIMESTAMP"]}{request.Method}{request.Path}{request.QueryString}";
            // The timestamp is never compared with the clock here, whereas OKX refuses a request
            // whose OK-ACCESS-TIMESTAMP has expired.
            if (Convert.ToBase64String(Hmac(keys["ApiSecret"], prehash)) != h["OK-ACCESS-SIGN"])
                return Okx(Array.Empty<object>(), "50113", "Invalid Sign", 401);
            return Okx(new[] { new { uid = "1", acctLv = "2", posMode = "net_mode" } });
        });
    }
}
