/*
 * Value-type record pairing a best bid with a best ask.
 */
namespace VirtualMarket;

public record struct MarketInfo(double bestBid, double bestAsk)
{
    /// <summary>
    /// Arithmetic mean: bid 99 and ask 101 give 100.
    /// </summary>
    public double middle => (bestBid + bestAsk) / 2d;
}
