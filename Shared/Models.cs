/*
 * Defines the data passed between the connectors and the windows: order, execution and position
 * records, book levels and snapshots, instruments, and the settings of one order-book window.
 * Instrument is the only type that notifies listeners when its prices change, so a grid bound to
 * it updates as the connectors refresh it. The other types only hold values.
 */
using System.Collections.Generic;
using Shared.Common;

namespace Shared.Models
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderType
    {
        Market,
        Limit,
        Stop
    }

    public enum OrderStatus
    {
        /// <summary>
        /// Listed first, so a new order's status defaults to Unknown.
        /// </summary>
        Unknown,
        PendingNew,
        New,
        PartiallyFilled,
        Filled,
        Canceled,
        Rejected
    }

    public enum TimeInForce
    {
        GTC,
        IOC,
        FOK,
        PostOnly
    }

    public enum PositionSide
    {
        Long,
        Short
    }

    /// <summary>
    /// An ask and an offer are one side of the book, so Ask is another name of Offer.
    /// </summary>
    public enum EntryType
    {
        None,
        Bid,
        Offer,
        Ask = Offer,
        /// <summary>
        /// Ask shares Offer's value, so Trade follows it as 3.
        /// </summary>
        Trade
    }

    public enum ContractType
    {
        Unknown,
        ReverseFutures,
        LinearPerpetual,
        LinearSwap,
        CurrentQuarter,
        NextQuarter,
        CurrentMonth,
        NextMonth
    }

    public class Order
    {
        public OrderStatus OrderStatus { get; set; }
        public OrderSide OrderSide { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public OrderType OrderType { get; set; }
        public string Symbol { get; set; }
        public string ClientId { get; set; }
        public string ExchangeId { get; set; }
        /// <summary>
        /// Amount is a decimal while the prices are doubles.
        /// </summary>
        public decimal Amount { get; set; }
        public double Price { get; set; }
    }

    public class ExecutionReport : Order
    {
        public double CumQty { get; set; }
        public double LeavesQty { get; set; }
        public double AvgPx { get; set; }
    }

    public class Position
    {
        public string symbol { get; set; }
        public PositionSide positionSide { get; set; }
        public decimal positionAmt { get; set; }
        public double entryPrice { get; set; }
        public double leverage { get; set; }
        public double liquidationPrice { get; set; }
        public double markPrice { get; set; }
        public double unRealizedProfit { get; set; }
    }

    /// <summary>
    /// A struct, so a missing level reads as Price 0, Volume 0 and type None.
    /// </summary>
    public struct MarketUpdate
    {
        public double Price { get; set; }
        public double Volume { get; set; }
        public EntryType Type { get; set; }
    }

    /// <summary>
    /// A default snapshot has both lists null.
    /// </summary>
    public struct DepthSnapshot
    {
        public List<MarketUpdate> asks { get; set; }
        public List<MarketUpdate> bids { get; set; }
    }

    /// <summary>
    /// The price fields change in place under a live grid, so they raise PropertyChanged.
    /// </summary>
    public class Instrument : ViewModelBase
    {
        private double _lastPrice;
        private double _change24Percent;
        private double _volume24;
        private double _fundingRate;

        public string Symbol { get; set; }
        public string Exchange { get; set; }
        /// <summary>
        /// Nullable, so an instrument may carry no contract type at all.
        /// </summary>
        public ContractType? ContractType { get; set; }
        /// <summary>
        /// The number of decimals shown for prices, derived from the tick size.
        /// </summary>
        public int PricePrecision { get; set; }

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public double LastPrice
        {
            get => _lastPrice;
            set { _lastPrice = value; OnPropertyChanged(() => LastPrice); }
        }

        public double Change24Percent
        {
            get => _change24Percent;
            set { _change24Percent = value; OnPropertyChanged(() => Change24Percent); }
        }

        public double Volume24
        {
            get => _volume24;
            set { _volume24 = value; OnPropertyChanged(() => Volume24); }
        }

        public double FundingRate
        {
            get => _fundingRate;
            set { _fundingRate = value; OnPropertyChanged(() => FundingRate); }
        }
    }

    public class DOMSettings
    {
        public Instrument Instrument { get; set; }
        /// <summary>
        /// StartMultiplyer and DOMDepth build the ladder's scale, and APISnapshotDepth is the depth
        /// asked of the exchange.
        /// </summary>
        public int StartMultiplyer { get; set; }
        public string DomId { get; set; }
        public int DOMDepth { get; set; }
        public int APISnapshotDepth { get; set; }
    }
}
