/*
 * Declares the depth-ladder contract. Bands are rebuilt through RefreshSettings, fed market data
 * through Update, and read by index as a PriceLevel or CombinedPriceLevel. Count and TopIndex
 * describe the size and position of the ladder.
 */
namespace VirtualMarket
{
    using Shared.Models;

    public interface IVirtualMarketDepth
    {
        int Count { get; }

        int TopIndex { get; }

        void Clear();

        PriceLevel Get(int index);

        CombinedPriceLevel GetCombined(int index);

        MarketInfo Market { get; }

        Instrument Instrument { get; }

        double NormalizePrice(double rawPrice, EntryType side);

        /// <summary>
        /// Обновить значения маркет дэтпа.
        /// </summary>
        void Update(MarketInfo market, IEnumerable<MarketUpdate> updates, bool fullRefresh, DepthSnapshot? snapshot);

        void RefreshSettings( LaggerScaleSettings settings, bool centered);
    }
}
