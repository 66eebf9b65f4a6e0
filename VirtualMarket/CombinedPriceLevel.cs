/*
 * Holds one band's price with separate ask and bid volume totals. It is built empty, from one
 * entry or from both totals, and grown by UpdateVolume. Being a struct, UpdateVolume changes the
 * copy it is called on and returns that copy, so callers must keep the returned value.
 */
namespace VirtualMarket
{
    using Shared.Models;

    public struct CombinedPriceLevel
    {
        private double _price;
        public double price { readonly get => _price; private set => _price = value; }

        private decimal askVol = 0;
        private decimal bidVol = 0;

        /// <summary>
        /// Reads 0 when both sides hold volume, otherwise the one side's total. For example, ask 5
        /// and bid 0 gives 5, while ask 5 and bid 3 gives 0.
        /// </summary>
        public decimal Volume => (askVol != 0 && bidVol != 0) ? 0 : askVol + bidVol;

        /// <summary>
        /// The side of a band whose Volume is not zero: Offer when it holds ask volume, else Bid.
        /// </summary>
        public EntryType Side => askVol != 0 ? EntryType.Offer : EntryType.Bid;

        public CombinedPriceLevel()
        {
            price = 0;
            askVol = 0;
            bidVol = 0;
        }

        public CombinedPriceLevel(double price, int precision)
        {
            this.price = Math.Round(price, precision);
            askVol = 0;
            bidVol = 0;
        }

        /// <summary>
        /// Unlike the precision constructor, the price is not rounded here. A type other than Offer
        /// or Bid leaves both totals at 0.
        /// </summary>
        public CombinedPriceLevel(double price, double vol, EntryType type)
        {
            this.price = price;
            askVol = 0;
            bidVol = 0;
            if (type == EntryType.Offer)
            {
                askVol += (decimal)vol;
            }
            else if (type == EntryType.Bid)
            {
                bidVol += (decimal)vol;
            }
        }

        public CombinedPriceLevel(double price, decimal askVol, decimal bidVol)
        {
            this.price = price;
            this.askVol = askVol;
            this.bidVol = bidVol;
        }

        /// <summary>
        /// Only Offer and Bid add volume; any other type returns the level unchanged.
        /// </summary>
        public CombinedPriceLevel UpdateVolume(MarketUpdate update)
        {
            if (update.Type == EntryType.Offer)
            {
                askVol += (decimal)update.Volume;
            }
            else if (update.Type == EntryType.Bid)
            {
                bidVol += (decimal)update.Volume;
            }

            return this;
        }
    }
}
