/*
 * Holds the shapes of ByBit REST and socket JSON and turns them into the shared Order,
 * ExecutionReport and Position records. ResponseHandler deserializes a REST reply into the
 * ByBitCommonRespDto envelope, whose result is one of the report or response structs. ByBitOrder
 * also works the other way, building the parameter dictionary for an order request from its own
 * fields. GetOrder, GetExecutionreport and GetPosition read the exchange's numeric text with the
 * invariant culture, and the order converters share Utilities to map status and time-in-force
 * strings. Enum member names reach the request through ToString, so their spelling is the text
 * that is sent.
 */
using Shared.Interfaces;
using Shared.Models;
using System.Collections.Generic;
using System.Globalization;

namespace ByBitConnector.Models
{
    /// <summary>
    /// Instrument lists come per category, and futures entries carry a leverage filter that spot
    /// entries lack.
    /// </summary>
    public struct FuturesInstrumentReport
    {
        public string category { get; set; }
        public List<FuturesInstrumentDTO> list { get; set; }
    }

    public struct SpotInstrumentReport
    {
        public string category { get; set; }
        public List<SpotInstrumentDTO> list { get; set; }
    }
    public struct FuturesInstrumentDTO
    {
        public string symbol { get; set; }
        public string contractType { get; set; }
        public string status { get; set; }
        public PriceFilter priceFilter { get; set; }
        public LeverageFilter leverageFilter { get; set; }
    }

    public struct SpotInstrumentDTO
    {
        public string symbol { get; set; }
        public string status { get; set; }
        public PriceFilter priceFilter { get; set; }
    }

    /// <summary>
    /// Envelope of every REST reply: retCode 0 is success and retMsg tells why otherwise.
    /// </summary>
    public struct ByBitCommonRespDto<T>
    {
        /// <summary>
        /// Callers compare this with 0 for success, and ResponseHandler writes -1 here when the
        /// JSON itself fails to parse.
        /// </summary>
        public int retCode { get; set; }
        public string retMsg { get; set; }
        public T result { get; set; }
        public long time { get; set; }
    }

    /// <summary>
    /// ByBit's time-in-force values; their names go on the wire.
    /// </summary>
    public enum OrderTimeInForce
    {
        /// <summary>
        /// These values reach the shared TimeInForce only by name, through Utilities.GetTIF in
        /// ByBitOrder.GetOrder, so a name the shared enum lacks becomes GTC.
        /// </summary>
        GTC,
        IOC,
        FOK,
        PostOnly
    }

    public static class Utilities
    {
        /// <summary>
        /// ByBit's order statuses onto the shared one; an unknown status gives Unknown.
        /// </summary>
        public static OrderStatus GetStatus(string status)
        {
            // The match is exact and case-sensitive, so "filled" or a null status falls to default
            // and gives Unknown. Several exchange states collapse into one: an untriggered or
            // triggered conditional order counts as New, and "PartiallyFilledCanceled" counts as
            // Canceled with no trace of the partial fill.
            switch (status)
            {
                case "Created": return OrderStatus.PendingNew;
                case "New":
                case "Untriggered":
                case "Triggered": return OrderStatus.New;
                case "PartiallyFilled": return OrderStatus.PartiallyFilled;
                case "Filled": return OrderStatus.Filled;
                case "Cancelled":
                case "PartiallyFilledCanceled":
                case "Deactivated": return OrderStatus.Canceled;
                case "Rejected": return OrderStatus.Rejected;
                default: return OrderStatus.Unknown;
            }
        }

        /// <summary>
        /// An empty or unknown value gives GTC, ByBit's default.
        /// </summary>
        public static TimeInForce GetTIF(string tif)
        {
            // Enum.TryParse is case-sensitive here, so "gtc" falls back to GTC. It also accepts
            // numeric text, so "2" yields the shared enum's value 2 whether or not a member has
            // that value.
            return System.Enum.TryParse(tif, out TimeInForce value) ? value : TimeInForce.GTC;
        }
    }

    /// <summary>
    /// Bounds and tick size stay as the exchange's strings, and nothing in this file parses them.
    /// </summary>
    public struct PriceFilter
    {
        public string minPrice { get; set; }
        public string maxPrice { get; set; }
        public string tickSize { get; set; }
    }


    public struct LeverageFilter
    {
        public string minLeverage { get; set; }
        public string maxLeverage { get; set; }
        public string leverageStep { get; set; }
    }

    public struct AccountInfo
    {
        public string marginMode { get; set; }
        public string updatedTime { get; set; }
        public int unifiedMarginStatus { get; set; }
    }

    /// <summary>
    /// Used in both directions: REST order lists deserialize into it, and a filled-in instance
    /// builds an order request through GetRequestParams. Nullable and string fields left null are
    /// left out of that request.
    /// </summary>
    public struct ByBitOrder
    {
        /// <summary>
        /// GetRequestParams sends the member name as written, so Category.linear goes out as
        /// "linear".
        /// </summary>
        public Category category { get; set; }
        public string orderStatus { get; set; }
        public string symbol { get; set; }
        public int isLeverage { get; set; }
        public ByBitOrderSide side { get; set; }
        public ByBitOrderType orderType { get; set; }
        public string qty { get; set; }
        public string price { get; set; }
        public string triggerPrice { get; set; }
        /// <summary>
        /// Nullable, so an unset value leaves the key out of the request instead of sending 0.
        /// </summary>
        public int? triggerDirection { get; set; }
        public TriggerPrice? triggerBy { get; set; }
        public OrderFilter? orderFilter { get; set; }
        public string orderIv { get; set; }
        public OrderTimeInForce? timeInForce { get; set; }
        public int? positionIdx { get; set; }
        /// <summary>
        /// GetRequestParams never sends orderId, orderStatus or the fill and timestamp fields
        /// below; they are only filled from replies.
        /// </summary>
        public string orderId { get; set; }
        public string orderLinkId { get; set; }
        public string takeProfit { get; set; }
        public string stopLoss { get; set; }
        public TriggerPrice? tpTriggerBy { get; set; }
        public TriggerPrice? slTriggerBy { get; set; }
        public bool? reduceOnly { get; set; }
        public bool? closeOnTrigger { get; set; }
        public bool? mmp { get; set; }
        public string leavesQty { get; set; }
        public string leavesValue { get; set; }
        public string cumExecQty { get; set; }
        public string cumExecValue { get; set; }
        public string avgPrice { get; set; }
        public string blockTradeId { get; set; }
        public string cumExecFee { get; set; }
        public string createdTime { get; set; }
        public string updatedTime { get; set; }
        public string rejectReason { get; set; }
        public string stopOrderType { get; set; }

        /// <summary>
        /// Builds the parameters of an order request. The six keys from category to qty are always
        /// added, even when symbol or qty is null, because Dictionary accepts null values. Every
        /// other key is added only when its string is non-null or its nullable HasValue. All values
        /// are strings: enums give their member names and bools give "True" or "False".
        /// </summary>
        public Dictionary<string,object> GetRequestParams()
        {
            Dictionary<string, object> retval = new Dictionary<string, object>();

            retval.Add("category", category.ToString());
            retval.Add("symbol", symbol);
            // An int goes out as its decimal text, so isLeverage 1 gives "1".
            retval.Add("isLeverage", isLeverage.ToString());
            retval.Add("side", side.ToString());
            retval.Add("orderType", orderType.ToString());
            retval.Add("qty", qty);

            if (price != null)
            {
                retval.Add("price", price);
            }
            if (triggerPrice != null)
            {
                retval.Add("triggerPrice", triggerPrice);
            }
            if (triggerDirection.HasValue)
            {
                // Nullable ToString on a set value gives the inner value's text, so
                // triggerDirection 2 becomes "2".
                retval.Add("triggerDirection", triggerDirection.ToString());
            }
            if (triggerBy.HasValue)
            {
                // A set TriggerPrice gives its member name, so MarkPrice is sent as "MarkPrice".
                retval.Add("triggerBy", triggerBy.ToString());
            }
            if (orderFilter.HasValue)
            {
                retval.Add("orderFilter", orderFilter.ToString());
            }
            if (orderIv != null)
            {
                retval.Add("orderIv", orderIv);
            }
            if (timeInForce.HasValue)
            {
                retval.Add("timeInForce", timeInForce.ToString());
            }
            if (positionIdx.HasValue)
            {
                retval.Add("positionIdx", positionIdx.ToString());
            }
            if (orderLinkId != null)
            {
                retval.Add("orderLinkId", orderLinkId);
            }
            if (takeProfit != null)
            {
                retval.Add("takeProfit", takeProfit);
            }
            if (stopLoss != null)
            {
                retval.Add("stopLoss", stopLoss);
            }
            if (tpTriggerBy.HasValue)
            {
                retval.Add("tpTriggerBy", tpTriggerBy.ToString());
            }
            if (slTriggerBy.HasValue)
            {
                retval.Add("slTriggerBy", slTriggerBy.ToString());
            }
            if (reduceOnly.HasValue)
            {
                // bool.ToString capitalizes, so a true reduceOnly is sent as "True".
                retval.Add("reduceOnly", reduceOnly.ToString());
            }
            if (closeOnTrigger.HasValue)
            {
                retval.Add("closeOnTrigger", closeOnTrigger.ToString());
            }
            if (mmp.HasValue)
            {
                retval.Add("mmp", mmp.ToString());
            }

            // Each key is added once, so Add never meets a duplicate key and never throws for that
            // reason.
            return retval;
        }
        /// <summary>
        /// Maps a REST order onto the shared Order record. Any side other than Sell becomes Buy,
        /// and any type other than Market becomes Limit. qty and price must hold parseable numbers,
        /// because decimal.Parse and double.Parse throw on null or malformed text. They parse with
        /// the invariant culture.
        /// </summary>
        public Order GetOrder()
        {
            return new Order()
            {
                OrderStatus = Utilities.GetStatus(orderStatus),
                OrderSide = side == ByBitOrderSide.Sell?OrderSide.Sell:OrderSide.Buy,
                TimeInForce = Utilities.GetTIF(timeInForce.ToString()),
                OrderType = orderType == ByBitOrderType.Market?OrderType.Market:OrderType.Limit,
                Symbol = symbol,
                ClientId = orderLinkId,
                ExchangeId = orderId,
                Amount = decimal.Parse(qty, CultureInfo.InvariantCulture),
                Price = double.Parse(price, CultureInfo.InvariantCulture)
            };
        }
    }
    /// <summary>
    /// Pairs the exchange id with the client id for one order, and MultRestOrderResponse holds
    /// several of them.
    /// </summary>
    public struct RestOrderResponse
    {
        public string orderId { get; set; }
        public string orderLinkId { get; set; }
    }

    public struct MultRestOrderResponse
    {
        public List<RestOrderResponse> list { get; set; }
    }


    public struct RestOrdersResponse
    {
        public string nextPageCursor { get; set; }
        public string category { get; set; }
        public List<ByBitOrder> list { get; set; }
        public long time { get; set; }
    }

    public struct RestPositionResponse
    {
        public string nextPageCursor { get; set; }
        public string category { get; set; }
        public List<RestPosition> list { get; set; }
        public long time { get; set; }
    }

    public struct RestPosition
    {
        public string symbol { get; set; }
        public string leverage { get; set; }
        public string avgPrice { get; set; }
        public string liqPrice { get; set; }
        public string riskLimitValue { get; set; }
        public string takeProfit { get; set; }
        public string positionValue { get; set; }
        public string tpslMode { get; set; }
        public int riskId { get; set; }
        public string trailingStop { get; set; }
        public string unrealisedPnl { get; set; }
        public string markPrice { get; set; }
        public string cumRealisedPnl { get; set; }
        public string positionMM { get; set; }
        public string createdTime { get; set; }
        public int positionIdx { get; set; }
        public string positionIM { get; set; }
        public string updatedTime { get; set; }
        public string side { get; set; }
        public string bustPrice { get; set; }
        public string size { get; set; }
        public string positionStatus { get; set; }
        public string stopLoss { get; set; }
        public int tradeMode { get; set; }


        /// <summary>
        /// Short positions get a negative amount: side "Sell" with size "0.5" gives positionAmt
        /// -0.5. Side "Buy" or any other text, including empty, is Long with the size unchanged.
        /// Every numeric text that is null or empty becomes 0 instead of throwing, but malformed
        /// text still throws from Parse.
        /// </summary>
        public Shared.Models.Position GetPosition()
        {
            var sideResult = side == "Sell" ? PositionSide.Short : PositionSide.Long;
            var posSize = string.IsNullOrEmpty(size) ? 0 : decimal.Parse(size, CultureInfo.InvariantCulture);

            if (sideResult == PositionSide.Short)
            {
                posSize = decimal.MinusOne * posSize;
            }

            return new Shared.Models.Position()
            {
                entryPrice = string.IsNullOrEmpty(avgPrice) ? 0 : double.Parse(avgPrice, CultureInfo.InvariantCulture),
                leverage = string.IsNullOrEmpty(leverage) ? 0 : double.Parse(leverage, CultureInfo.InvariantCulture),
                liquidationPrice = string.IsNullOrEmpty(liqPrice) ? 0 : double.Parse(liqPrice, CultureInfo.InvariantCulture),
                markPrice = string.IsNullOrEmpty(markPrice) ? 0 : double.Parse(markPrice, CultureInfo.InvariantCulture),
                positionAmt = posSize,
                symbol = symbol,
                unRealizedProfit = string.IsNullOrEmpty(unrealisedPnl) ? 0 : double.Parse(unrealisedPnl, CultureInfo.InvariantCulture),
                positionSide = sideResult,
            };
        }
    }
    public struct OrderBook
    {
        public string s { get; set; }
        public List<string[]> b { get; set; }
        public List<string[]> a { get; set; }
        public long u { get; set; }
        public long ts { get; set; }
    }

    public struct SubscribeTopic
    {
        public string req_id { get; set; }
        public string op { get; set; }
        public List<string> args { get; set; }
    }

    public struct CommonSocketResponse<T>
    {
        public string topic { get; set; }
        public string type { get; set; }
        public long ts { get; set; }
        public long creationTime { get; set; }
        public string id { get; set; }

        public T data { get; set; }
    }

    public struct MarketBookSocketResponse
    {
        public string s { get; set; }
        public List<string[]> b { get; set; }
        public List<string[]> a { get; set; }
        public long u { get; set; }
        public long seq { get; set; }
    }

    public struct SocketAuthorized
    {
        public bool success { get; set; }
        public string ret_msg { get; set; }
        public string op { get; set; }
        public string conn_id { get; set; }
    }

    /// <summary>
    /// One struct takes both order and position pushes. It carries the fields of each, and the
    /// caller picks GetOrder, GetExecutionreport or GetPosition. Fields a message lacks stay null,
    /// 0 or false.
    /// </summary>
    public struct SocketOrderPosReport
    {
        public string symbol { get; set; }
        public string orderId { get; set; }
        public string side { get; set; }
        public string orderType { get; set; }
        public string cancelType { get; set; }
        public string price { get; set; }
        public string qty { get; set; }
        public string orderIv { get; set; }
        public string timeInForce { get; set; }
        public string orderStatus { get; set; }
        public string orderLinkId { get; set; }
        public string lastPriceOnCreated { get; set; }
        public bool reduceOnly { get; set; }
        public string leavesQty { get; set; }
        public string leavesValue { get; set; }
        public string cumExecQty { get; set; }
        public string cumExecValue { get; set; }
        public string avgPrice { get; set; }
        public string blockTradeId { get; set; }
        public int positionIdx { get; set; }
        public string cumExecFee { get; set; }
        public string createdTime { get; set; }
        public string updatedTime { get; set; }
        public string rejectReason { get; set; }
        public string stopOrderType { get; set; }
        public string triggerPrice { get; set; }
        public string takeProfit { get; set; }
        public string stopLoss { get; set; }
        public string tpTriggerBy { get; set; }
        public string slTriggerBy { get; set; }
        public int triggerDirection { get; set; }
        public string triggerBy { get; set; }
        public bool closeOnTrigger { get; set; }
        public string category { get; set; }
        public int tradeMode { get; set; }
        public int riskId { get; set; }
        public string riskLimitValue { get; set; }
        public string size { get; set; }
        public string entryPrice { get; set; }
        public string leverage { get; set; }
        public string positionValue { get; set; }
        public string markPrice { get; set; }
        public string positionIM { get; set; }
        public string positionMM { get; set; }
        public string trailingStop { get; set; }
        public string unrealisedPnl { get; set; }
        public string cumRealisedPnl { get; set; }
        public string tpslMode { get; set; }
        public string liqPrice { get; set; }
        public string bustPrice { get; set; }
        public string positionStatus { get; set; }

        /// <summary>
        /// Unlike GetExecutionreport, this parses qty and price without an empty check, so a push
        /// with null or empty qty or price throws here. The price is used as sent, so an order
        /// priced "0" keeps Price 0.
        /// </summary>
        public Order GetOrder()
        {
            return new Order()
            {
                OrderStatus = Utilities.GetStatus(orderStatus),
                OrderSide = side == "Sell" ? OrderSide.Sell : OrderSide.Buy,
                TimeInForce = Utilities.GetTIF(timeInForce),
                OrderType = orderType == "Market"?OrderType.Market:OrderType.Limit,
                Symbol = symbol,
                ClientId = orderLinkId,
                ExchangeId = orderId,
                Amount = decimal.Parse(qty, CultureInfo.InvariantCulture),
                Price = double.Parse(price, CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Carries the fill progress as well as the order: CumQty, LeavesQty and AvgPx come from
        /// the cumulative fields, and each is 0 when its text is null or empty.
        /// </summary>
        public ExecutionReport GetExecutionreport()
        {

            var orderprice = string.IsNullOrEmpty(price) ? 0 : double.Parse(price, CultureInfo.InvariantCulture);
            var triggerPx = string.IsNullOrEmpty(this.triggerPrice) ? 0 : double.Parse(this.triggerPrice, CultureInfo.InvariantCulture);

            // An order without a limit price reports its trigger price instead: price "0" with
            // triggerPrice "25000" gives Price 25000. An empty price counts as 0 here too.
            if (orderprice == 0 && triggerPx != 0)
            {
                orderprice = triggerPx;
            }

            OrderType ordertype = orderType == "Market" ? OrderType.Market : OrderType.Limit;
            // Any non-zero trigger price marks the order Stop and overrides Market or Limit.
            // orderType "Market" with triggerPrice "25000" reports Stop, while a triggerPrice of
            // "0" or empty keeps Market.
            if(triggerPx!=0)
            {
                ordertype = OrderType.Stop;
            }


            return new ExecutionReport()
            {
                OrderStatus = Utilities.GetStatus(orderStatus),
                OrderSide = side == "Sell" ? OrderSide.Sell : OrderSide.Buy,
                TimeInForce = Utilities.GetTIF(timeInForce),
                OrderType = ordertype,
                Symbol = symbol,
                ClientId = orderLinkId,
                ExchangeId = orderId,
                Amount = string.IsNullOrEmpty(qty) ? decimal.Zero : decimal.Parse(qty, CultureInfo.InvariantCulture),
                Price = orderprice,
                CumQty = string.IsNullOrEmpty(cumExecQty) ? 0 : double.Parse(cumExecQty, CultureInfo.InvariantCulture),
                LeavesQty = string.IsNullOrEmpty(leavesQty) ? 0 : double.Parse(leavesQty, CultureInfo.InvariantCulture),
                AvgPx = string.IsNullOrEmpty(avgPrice) ? 0 : double.Parse(avgPrice, CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// The entry comes from entryPrice, not avgPrice. The sign rule matches
        /// RestPosition.GetPosition, so side "Sell" with size "2" gives -2.
        /// </summary>
        public Position GetPosition()
        {
            var pos_amt = string.IsNullOrEmpty(size) ? decimal.Zero : decimal.Parse(size, CultureInfo.InvariantCulture);
            var sideResult =  side == "Sell" ? PositionSide.Short : PositionSide.Long;
            // The int factor converts to decimal, so the product stays exact and only the sign
            // changes.
            pos_amt = pos_amt * (sideResult == PositionSide.Short ? -1 : 1 );

            return new Position()
            {
                entryPrice = string.IsNullOrEmpty(entryPrice) ? 0 : double.Parse(entryPrice, CultureInfo.InvariantCulture),
                leverage = string.IsNullOrEmpty(leverage) ? 0 : double.Parse(leverage, CultureInfo.InvariantCulture),
                liquidationPrice = string.IsNullOrEmpty(liqPrice) ? 0 : double.Parse(liqPrice, CultureInfo.InvariantCulture),
                markPrice = string.IsNullOrEmpty(markPrice) ? 0 : double.Parse(markPrice, CultureInfo.InvariantCulture),
                positionAmt = pos_amt,
                symbol = symbol,
                unRealizedProfit = string.IsNullOrEmpty(unrealisedPnl) ? 0 : double.Parse(unrealisedPnl, CultureInfo.InvariantCulture),
                positionSide = sideResult
            };
        }
    }

    /// <summary>
    /// This is a class, so result is a reference that stays null when a reply carries none, and
    /// list reads through it.
    /// </summary>
    public class TickersResponse
    {
        public int retCode { get; set; }
        public string retMsg { get; set; }
        public object retExtInfo { get; set; }
        public long time { get; set; }
        public TickersResult result { get; set; }

        /// <summary>
        /// list mirrors result.list, and JsonIgnore keeps System.Text.Json from reading or writing
        /// it as a separate top-level field. Reading returns null while result is null. Setting it
        /// creates result first, so assigning list on a fresh instance does not throw.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public List<TickersItem> list { get { return result?.list; } set {
                if (result == null)
                {
                    result = new TickersResult();
                }
                result.list = value;
            } }

    }

    public class TickersResult
    {
        public List<TickersItem> list { get; set; }
    }

    public class TickersItem
    {
        public string symbol { get; set; }
        public string lastPrice { get; set; }
        public string indexPrice { get; set; }
        public string markPrice { get; set; }
        public string prevPrice24h { get; set; }
        public string price24hPcnt { get; set; }
        public string highPrice24h { get; set; }
        public string lowPrice24h { get; set; }
        public string turnover24h { get; set; }
        public string volume24h { get; set; }
        public string fundingRate { get; set; }
    }

    /// <summary>
    /// The names are lowercase because GetRequestParams sends the member name as the category
    /// value.
    /// </summary>
    public enum Category
    {
        linear,
        option,
        spot
    }

    /// <summary>
    /// The member name is sent as the side value, and GetOrder treats anything other than Sell as
    /// Buy.
    /// </summary>
    public enum ByBitOrderSide
    {
        Buy,
        Sell
    }

    /// <summary>
    /// The member name is sent as orderType, and GetOrder treats anything other than Market as
    /// Limit.
    /// </summary>
    public enum ByBitOrderType
    {
        Market,
        Limit
    }

    /// <summary>
    /// When set, its member name becomes the orderFilter parameter.
    /// </summary>
    public enum OrderFilter
    {
        Order,
        tpslOrder
    }
    /// <summary>
    /// Its names are the values sent for triggerBy, tpTriggerBy and slTriggerBy.
    /// </summary>
    public enum TriggerPrice
    {
        LastPrice,
        MarkPrice,
        IndexPrice
    }

    /// <summary>
    /// Keeps any parse failure inside the constructor, because it catches System.Exception. Callers
    /// therefore always receive an envelope and check retCode.
    /// </summary>
    public readonly struct ResponseHandler<T>
    {
        /// <summary>
        /// Readonly, so only the constructor can set it, and both the try and the catch path assign
        /// it.
        /// </summary>
        public readonly ByBitCommonRespDto<T> data;
        readonly ILogger _logger;

        public ResponseHandler(string json, ILogger logger)
        {
            _logger = logger;
            try
            {
                // Utf8Json fills the envelope and its result of type T from the text. Any
                // exception here goes to the catch below.
                data = Utf8Json.JsonSerializer.Deserialize<ByBitCommonRespDto<T>>(json);
            }
            catch (System.Exception ex)
            {
                // default would leave retCode at 0, which reads as success, so the next line sets
                // -1. The constructor may write members of a readonly field, and retMsg keeps the
                // raw json with the exception text.
                data = default(ByBitCommonRespDto<T>);
                data.retCode = -1;
                data.retMsg = $"Parsing {json} error: {ex}";
            }
        }
    }
}
