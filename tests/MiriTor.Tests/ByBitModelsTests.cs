/*
 * Checks how the ByBit models become request parameters and the shared order and position types.
 * Enum and bool values go out as their names, and unset options are left out. The side gives a
 * position its sign, a trigger price turns a report into a stop, and numbers read the same under
 * any culture. It also checks that ResponseHandler turns a truncated reply into an error result
 * instead of failing, and that setting TickersResponse.list builds its result. Every test builds
 * its models in memory.
 */
using System.Globalization;
using ByBitConnector.Models;
using Shared.Models;
using Xunit;

namespace MiriTor.Tests;

public class ByBitModelsTests
{
    [Fact]
    public void RequestParamsSendMemberNamesAndLeaveUnsetOptionsOut()
    {
        var order = new ByBitOrder
        {
            category = Category.linear, symbol = "BTCUSDT", isLeverage = 1, side = ByBitOrderSide.Sell,
            orderType = ByBitOrderType.Limit, qty = "0.1", price = "25000", timeInForce = OrderTimeInForce.PostOnly,
            reduceOnly = true, orderId = "never sent"
        };

        var body = order.GetRequestParams();

        // The keys are compared as a sequence, so both their set and their order are fixed.
        // orderId is set on the order but must not appear in the body.
        Assert.Equal(new[] { "category", "symbol", "isLeverage", "side", "orderType", "qty", "price", "timeInForce", "reduceOnly" }, body.Keys);
        Assert.Equal("linear", body["category"]);
        // The numeric isLeverage is sent as its text, here "1".
        Assert.Equal("1", body["isLeverage"]);
        Assert.Equal("Sell", body["side"]);
        Assert.Equal("PostOnly", body["timeInForce"]);
        // The bool goes out as bool.ToString gives it, capitalised "True" and not "true".
        Assert.Equal("True", body["reduceOnly"]);
    }

    [Fact]
    public void OrdersMapSideTypeStatusAndTimeInForce()
    {
        // The REST order carries enums, while the socket report below carries plain strings, so
        // both mapping paths are exercised. Note that the socket's "Cancelled" must land on
        // OrderStatus.Canceled.
        var rest = new ByBitOrder { side = ByBitOrderSide.Sell, orderType = ByBitOrderType.Market, orderStatus = "PartiallyFilled", timeInForce = OrderTimeInForce.IOC, qty = "2", price = "100.5", orderId = "1", orderLinkId = "c1" }.GetOrder();
        var live = new SocketOrderPosReport { side = "Buy", orderType = "Limit", orderStatus = "Cancelled", timeInForce = "FOK", qty = "3", price = "7" }.GetOrder();

        // Amount is compared as a decimal (2m), while Price stays a double, so "100.5" must parse
        // to exactly 100.5.
        Assert.Equal((OrderSide.Sell, OrderType.Market, OrderStatus.PartiallyFilled, TimeInForce.IOC, 2m, 100.5, "1", "c1"),
            (rest.OrderSide, rest.OrderType, rest.OrderStatus, rest.TimeInForce, rest.Amount, rest.Price, rest.ExchangeId, rest.ClientId));
        Assert.Equal((OrderSide.Buy, OrderType.Limit, OrderStatus.Canceled, TimeInForce.FOK, 3m, 7d),
            (live.OrderSide, live.OrderType, live.OrderStatus, live.TimeInForce, live.Amount, live.Price));
    }

    [Fact]
    public void StatusAndTimeInForceFallBack()
    {
        // "Created" counts as PendingNew, a null status gives Unknown rather than an exception,
        // and an empty time in force falls back to GTC.
        Assert.Equal(OrderStatus.PendingNew, Utilities.GetStatus("Created"));
        Assert.Equal(OrderStatus.Unknown, Utilities.GetStatus(null));
        Assert.Equal(TimeInForce.GTC, Utilities.GetTIF(""));
    }

    [Fact]
    public void PositionsAreSignedBySide()
    {
        // An empty avgPrice reads as 0. A Sell side turns size 0.5 into positionAmt -0.5 with
        // PositionSide.Short.
        var rest = new RestPosition { side = "Sell", size = "0.5", avgPrice = "", leverage = "10" }.GetPosition();
        var live = new SocketOrderPosReport { side = "Buy", size = "2", entryPrice = "100" }.GetPosition();

        Assert.Equal((-0.5m, PositionSide.Short, 0d, 10d), (rest.positionAmt, rest.positionSide, rest.entryPrice, rest.leverage));
        // The socket report sets no leverage, so leverage comes out as 0 while the Buy size stays
        // positive.
        Assert.Equal((2m, PositionSide.Long, 100d, 0d), (live.positionAmt, live.positionSide, live.entryPrice, live.leverage));
    }

    [Fact]
    public void ExchangeNumbersReadTheSameUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator, so parsing "1.25" with the current culture
        // would misread it. The expected values prove the models parse culture-independently.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var rest = new RestPosition { side = "Buy", size = "1.25", avgPrice = "25000.5", leverage = "2.5" }.GetPosition();
            var live = new SocketOrderPosReport { side = "Sell", size = "0.5", leverage = "12.5" }.GetPosition();
            var order = new SocketOrderPosReport { orderType = "Limit", price = "99.5", qty = "0.1" }.GetExecutionreport();

            Assert.Equal((1.25m, 25000.5, 2.5), (rest.positionAmt, rest.entryPrice, rest.leverage));
            Assert.Equal((-0.5m, 12.5), (live.positionAmt, live.leverage));
            Assert.Equal((99.5, 0.1m), (order.Price, order.Amount));
        }
        finally
        {
            // CurrentCulture belongs to the running thread, so it is restored even when an
            // assertion fails, keeping later tests on that thread unaffected.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void TriggerPriceMakesAStopAndStandsInForAnEmptyPrice()
    {
        // The price is empty and triggerPrice is 25000, so the report becomes a Stop priced at
        // 25000. The empty qty gives Amount 0, and "Untriggered" maps to New.
        var report = new SocketOrderPosReport { side = "Sell", orderType = "Limit", price = "", triggerPrice = "25000", qty = "", orderStatus = "Untriggered" }.GetExecutionreport();
        // A triggerPrice of "0" does not make a stop, so the Market type and price 10 stay. CumQty
        // is read from cumExecQty.
        var plain = new SocketOrderPosReport { orderType = "Market", price = "10", triggerPrice = "0", cumExecQty = "1.5" }.GetExecutionreport();

        Assert.Equal((OrderType.Stop, 25000d, 0m, OrderStatus.New), (report.OrderType, report.Price, report.Amount, report.OrderStatus));
        Assert.Equal((OrderType.Market, 10d, 1.5), (plain.OrderType, plain.Price, plain.CumQty));
    }

    [Fact]
    public void ResponseHandlerReadsAGoodReplyAndReportsAMalformedOne()
    {
        var good = new ResponseHandler<RestOrdersResponse>(
            "{\"retCode\":0,\"retMsg\":\"OK\",\"result\":{\"category\":\"linear\",\"list\":[{\"symbol\":\"BTCUSDT\",\"side\":\"Sell\",\"orderType\":\"Market\",\"timeInForce\":\"IOC\"}]},\"time\":5}", null).data;
        // The JSON is cut off after its first field, so parsing fails. The handler must still hand
        // back data, marked with retCode -1.
        var bad = new ResponseHandler<AccountInfo>("{\"retCode\":0,", null).data;

        Assert.Equal((0, "OK", 5L), (good.retCode, good.retMsg, good.time));
        var order = Assert.Single(good.result.list);
        Assert.Equal((ByBitOrderSide.Sell, ByBitOrderType.Market, (OrderTimeInForce?)OrderTimeInForce.IOC), (order.side, order.orderType, order.timeInForce));
        Assert.Equal(-1, bad.retCode);
        // The error message carries the raw reply text, so a malformed answer can be seen in the
        // message.
        Assert.Contains("{\"retCode\":0,", bad.retMsg);
    }

    [Fact]
    public void SettingTickersListCreatesResult()
    {
        var items = new List<TickersItem> { new TickersItem { symbol = "BTCUSDT" } };
        var tickers = new TickersResponse();

        // result starts out null, so list reads null until something is assigned.
        Assert.Null(tickers.list);
        tickers.list = items;

        // Assigning list creates result and stores the very same list instance, not a copy.
        Assert.Same(items, tickers.result.list);
    }
}
