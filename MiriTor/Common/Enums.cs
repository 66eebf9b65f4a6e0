/*
 * Declares the fixed sets of choices shared across the app: trading venues, color roles, hotkey
 * actions, mouse buttons, profit or loss, and sound cues.
 */
namespace MiriTor.Common;

public enum BrokersEnum
{
    BinanceSpot,
    BinanceFutures,
    ByBit,
    OKX
}

/// <summary>
/// Keys of the static color dictionary on the settings interface.
/// </summary>
public enum ColorSettingsEnum
{
    Asks,
    Bids,
    OrderBookProfit,
    OrderBookLoss,
    PositionProfit,
    PositionLoss,
    PositionLong,
    PositionShort,
    NewOrderLabel
}

/// <summary>
/// Keys of the hotkey dictionary the settings interface exposes.
/// </summary>
public enum HotKeys
{
    UpCombineMultiplyer,
    DownCombineMultiplyer,
    CenterPriceScale,

    NewStopMarketOrder,
    CancelOrder,
    CancelAllOrders,
    ClosePosition,
    MarketBuy,
    MarketSell,
    Unknown
}

public enum MouseClick
{
    Right,
    Left,
    None
}

public enum ProfitEnum
{
    Profit,
    Loss
}

public enum SoundsEnum
{
    FilledSound,
    PartiallyFilledSound,
    OrderPlacedSound,
    OrderCanceledSound,
    OrderRejectedSound,
    BuySound,
    SellSound
}
