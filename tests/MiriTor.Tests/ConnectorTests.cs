/*
 * Runs the Binance, ByBit and OKX clients end to end through the shared IBrokerClient interface,
 * and checks the instruments, order books and broker events they produce. xUnit creates a single
 * ServerFixture for the class and passes it to every test. Each test still takes its own settings
 * from NewSettings, so a changed secret stays in that test. Theories repeat the same steps once
 * per exchange with that exchange's expected values.
 */
using BinanceFuturesConnector;
using ByBitConnector;
using OKXConnector;
using Shared.Broker;
using Shared.interfaces;
using Shared.Models;
using Xunit;

namespace MiriTor.Tests;

public class ConnectorTests(ServerFixture server) : IClassFixture<ServerFixture>
{
    /// <summary>
    /// Any name other than "Binance" or "ByBit" gives an OKX client. The name passed in is also the
    /// one the client reports in its events.
    /// </summary>
    static IBrokerClient Client(string exchange, ISettingStorage settings) => exchange switch
    {
        "Binance" => new BinanceClient(exchange, null, settings),
        "ByBit" => new ByBitClient(exchange, null, settings),
        _ => new OKXClient(exchange, null, settings)
    };

    [Theory]
    [InlineData("Binance", 3, "BTCUSDT", ContractType.LinearPerpetual, 1, 43000.10, 2.381, 0.0001)]
    [InlineData("ByBit", 2, "SOLUSDT", ContractType.LinearPerpetual, 3, 95.12, 5.689, 0.00005)]
    [InlineData("OKX", 2, "BTC-USDT-SWAP", ContractType.LinearSwap, 1, 42990.5, -0.254, 0)]
    public async Task InstrumentsJoinTheirTickers(string exchange, int count, string symbol, ContractType type, int precision, double last, double change, double funding)
    {
        var instruments = await Client(exchange, server.NewSettings()).GetInstruments();

        // The count checks that instruments are neither lost nor duplicated when they are joined
        // to their tickers. Binance expects one more than the others because it also lists a
        // quarterly contract.
        Assert.Equal(count, instruments.Count);
        var instrument = Assert.Single(instruments, i => i.Symbol == symbol);
        Assert.Equal((exchange, type, precision, last, funding), (instrument.Exchange, instrument.ContractType, instrument.PricePrecision, instrument.LastPrice, instrument.FundingRate));
        // xUnit rounds both values to three decimals before comparing, so 2.381 accepts any change
        // that rounds to it.
        Assert.Equal(change, instrument.Change24Percent, 3);
        Assert.True(instrument.Volume24 > 0);
    }

    [Fact]
    public async Task BinanceQuartersHaveTheirOwnContractType()
    {
        var instruments = await Client("Binance", server.NewSettings()).GetInstruments();

        // The dated symbol must be typed CurrentQuarter, not LinearPerpetual like the other
        // Binance symbols.
        Assert.Equal(ContractType.CurrentQuarter, instruments.Single(i => i.Symbol == "BTCUSDT_270326").ContractType);
    }

    [Theory]
    [InlineData("Binance", "ETHUSDT", 2250.60, 2250.50)]
    [InlineData("ByBit", "BTCUSDT", 43001.10, 43000.90)]
    [InlineData("OKX", "BTC-USDT-SWAP", 42990.6, 42990.4)]
    public async Task BookComesToTheDepthAsked(string exchange, string symbol, double bestAsk, double bestBid)
    {
        // A depth of 2 is asked, so each side must come back trimmed to two levels whatever the
        // source holds.
        var book = await Client(exchange, server.NewSettings()).GetDepthSnapshot(symbol, 2);

        Assert.Equal(2, book.asks.Count);
        Assert.Equal(2, book.bids.Count);
        Assert.Equal((bestAsk, EntryType.Offer), (book.asks[0].Price, book.asks[0].Type));
        Assert.Equal((bestBid, EntryType.Bid), (book.bids[0].Price, book.bids[0].Type));
        // Asks must rise and bids fall away from the best price, so the first entry on each side
        // is the best one.
        Assert.True(book.asks[1].Price > bestAsk && book.bids[1].Price < bestBid && book.bids[1].Volume > 0);
    }

    [Theory]
    [InlineData("Binance", "APISecret_Binance_Futures", "Signature for this request is not valid.")]
    [InlineData("ByBit", "APISecret_ByBit", "error sign!")]
    [InlineData("OKX", "APISecret_OKX", "Invalid Sign")]
    public async Task AWrongSecretIsAnErrorAndARestartTakesTheNewSettings(string exchange, string secretKey, string refusal)
    {
        var settings = server.NewSettings();
        // Only the secret is wrong, so the API key still matches and the refusal comes from the
        // signature check.
        settings[secretKey] = "wrong";
        var client = Client(exchange, settings);
        var events = new List<(string Name, BrokerEvent Event, string Text)>();
        client.BrokerEventHandler += (name, brokerEvent, text) => events.Add((name, brokerEvent, text));

        await client.StartAsync();

        // A wrong secret does not stop the start: Started is raised, then a single Error, and no
        // Logon.
        Assert.Equal([BrokerEvent.Started, BrokerEvent.Error], events.Select(e => e.Event));
        Assert.Contains(refusal, events[1].Text);
        Assert.All(events, e => Assert.Equal(exchange, e.Name));

        events.Clear();
        await client.RestartAsync(server.NewSettings());

        // Restarting with correct settings must log out and stop the old session before starting
        // again. The new settings then reach Logon.
        Assert.Equal([BrokerEvent.Logout, BrokerEvent.Stopped, BrokerEvent.Started, BrokerEvent.Logon], events.Select(e => e.Event));
    }
}
