/*
 * A mutable band used inside the ladder. It keeps a rounded price and separate ask and bid totals:
 * UpdateVolume adds to the totals, ResetPrice moves the band and clears it, and GetLevel copies
 * the band into a CombinedPriceLevel.
 */
namespace VirtualMarket
{
    using Shared.Models;

    public class LocalPriceLevel
    {
        private decimal askVol = 0;
        private decimal bidVol = 0;

        public double price { get; private set; }
        /// <summary>
        /// Sums both sides, whereas CombinedPriceLevel.Volume reads 0 when both sides hold volume.
        /// </summary>
        public decimal Volume => askVol + bidVol;

        public LocalPriceLevel()
        {
        }

        public LocalPriceLevel(double price, int precision)
        {
            this.price = Math.Round(price, precision);
        }

        /// <summary>
        /// The ladder calls this on every rebuild and before refilling from a snapshot.
        /// </summary>
        public void ResetPrice(double price, int precision)
        {
            this.price = Math.Round(price, precision);
            askVol = 0;
            bidVol = 0;
        }

        /// <summary>
        /// The price is not rounded here. Types other than Bid or Offer leave both totals at 0.
        /// </summary>
        public LocalPriceLevel(double price, double vol, EntryType type)
        {
            var vol_ = (decimal)vol;
            switch (type)
            {
                case EntryType.Bid:
                    bidVol += vol_;
                    break;
                case EntryType.Offer:
                    askVol += vol_;
                    break;
            }

            this.price = price;
        }

        /// <summary>
        /// Adds to the running total rather than replacing it.
        /// </summary>
        public void UpdateVolume(MarketUpdate update)
        {
            var vol = (decimal)update.Volume;

            switch (update.Type)
            {
                case EntryType.Bid:
                    bidVol += vol;
                    break;
                case EntryType.Offer:
                    askVol += vol;
                    break;
            }
        }

        public CombinedPriceLevel GetLevel()
        {
            return new CombinedPriceLevel(price, askVol, bidVol);
        }
    }
}
