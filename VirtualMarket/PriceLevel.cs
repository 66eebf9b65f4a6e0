/*
 * A display-side level holding one price, one volume and the side it belongs to. Each change to
 * volume or side also sets needUpdate.
 */
namespace VirtualMarket
{
    using Shared.Models;

    public class PriceLevel
    {
        public double price { get; private set; }
        public double volume { get; private set; }
        public bool needUpdate { get; private set; }
        public EntryType Side { get; private set; } = EntryType.Trade;

        public PriceLevel()
        {
        }

        public void SetupPrice(double price, int precision)
        {
            this.price = price;
        }

        public void UpdateVolume(MarketUpdate update)
        {
            // Replaces the volume rather than adding to it, unlike the band classes.
            volume = update.Volume;
            Side = update.Type;
            needUpdate = true;
        }

        public void ResetVolume()
        {
            volume = 0;
            Side = EntryType.Trade;
            needUpdate = true;
        }

        /// <summary>
        /// Unlike ResetVolume, this also sets the price back to 0.
        /// </summary>
        public void Clear()
        {
            price = 0;
            volume = 0;
            needUpdate = true;
            Side = EntryType.Trade;
        }
    }
}
