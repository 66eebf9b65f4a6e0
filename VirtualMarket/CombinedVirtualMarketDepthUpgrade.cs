/*
 * Keeps a ladder of Count price bands, each combinedLevels ticks wide and centred on a mid price,
 * and sums market volume into them. BuildPriceLine sets the band width, the top price and every
 * band price, then flags a full update. Update builds the ladder on first data, then either
 * refills the bands from a snapshot or adds grouped incremental updates; each price is mapped to a
 * band through NormalizePrice and then GetIndex. RefreshSettings rebuilds around the market mid or
 * the current centre band. GetCombined and Get read bands back, and indexes outside the ladder get
 * a priced band with no volume.
 */
namespace VirtualMarket
{
    using Shared.Interfaces;
    using Shared.Models;
    using Shared.Services;

    public partial class CombinedVirtualMarketDepthUpgrade : IVirtualMarketDepth
    {
        private readonly SwIntegrateWrapper swWrapper;
        private readonly ILogger _logger;

        private LaggerScaleSettings _settings;
        private readonly List<LocalPriceLevel> _lagger = new();
        private Instrument _instrument;
        private double _priceIncrement;
        private int _precision;
        private double _middlePx;
        private double _startPrice;
        private bool IsFullUpdateNeeded;
        private const double EPSILON = 1e-10;
        /// <summary>
        /// Gives the top price in band units; EPSILON stops a quotient such as 202.9999999 from
        /// truncating down. For example, start 101.5 with increment 0.5 gives 203.
        /// </summary>
        public int TopIndex => (int)(_startPrice / _priceIncrement + EPSILON);

        public MarketInfo Market { get; private set; }

        public CombinedVirtualMarketDepthUpgrade(LaggerScaleSettings settings, Instrument instrument, ILogger logger)
        {
            _logger = logger;
            _settings = settings;
            swWrapper = new SwIntegrateWrapper(_logger, "RebuildPriceAction");

            _instrument = instrument;
            _precision = instrument.PricePrecision;
            // The bands keep price 0 until the first BuildPriceLine.
            for (int i = 0; i < Count; i++)
                _lagger.Add(new LocalPriceLevel());
        }

        /// <summary>
        /// levels bands above the mid and levels bands from the mid down.
        /// </summary>
        public int Count => _settings.levels * 2;

        public Instrument Instrument => _instrument;

        /// <summary>
        /// An empty list makes the next Update rebuild the ladder.
        /// </summary>
        public void Clear() => _lagger.Clear();

        /// <summary>
        /// Snaps a price to a band boundary, down for bids and up for asks. With increment 0.5, a
        /// price of 100.3 is 200.6 bands: a bid floors to 200, giving 100.0, and an ask ceils to
        /// 201, giving 100.5. Before any BuildPriceLine the increment is 0, so every price maps to
        /// 0.
        /// </summary>
        public double NormalizePrice(double rawPrice, EntryType side)
        {
            if (_priceIncrement == 0)
                return 0;

            double ticks = rawPrice / _priceIncrement;
            if (side == EntryType.Bid)
                ticks = Math.Floor(ticks + EPSILON);             // <= для bid - нижняя точка
            else
                ticks = Math.Ceiling(ticks - EPSILON);           // >= для ask, верхняя точка

            return Math.Round(ticks * _priceIncrement, _precision);
        }



        private void BuildPriceLine(double middlePx)
        {
            _middlePx = middlePx; // middle

            // tickSize is 10^-precision; the band width is that many ticks times combinedLevels.
            // For example, precision 2 and combinedLevels 5 give a width of 0.05.
            double tickSize = 1d;
            for (int i = 0; i < _precision; i++)
                tickSize /= 10.0;

            _priceIncrement = tickSize * _settings.combinedLevels;
            _priceIncrement = Math.Round(_priceIncrement, _precision);

            // Snaps the mid down to a multiple of the width. With a width of 0.05, a mid of
            // 100.037 is 2000.74 bands, which truncates to 2000 and gives 100.00.
            double searchBaseMid = _middlePx / _priceIncrement;
            int baseMid = (int)(searchBaseMid + EPSILON);
            _middlePx = Math.Round(baseMid * _priceIncrement, _precision);

            // The top band sits levels bands above the mid. With 10 levels that is 100.50, and the
            // 20 bands then run from 100.50 down to 99.55.
            double firstLevelPos = (baseMid + _settings.levels) * _priceIncrement;
            double startPrice = Math.Round(firstLevelPos, _precision);
            _startPrice = startPrice;

            // The band list follows the levels setting, so a rebuild with other settings adds or
            // drops bands.
            while (_lagger.Count < Count)
                _lagger.Add(new LocalPriceLevel());
            // When the list already has Count bands this removes nothing.
            _lagger.RemoveRange(Count, _lagger.Count - Count);

            for (int i = 0; i < Count; i++)
            {
                double price = Math.Round(startPrice - _priceIncrement * i, _precision);
                // ResetPrice also zeroes both volumes, so a rebuild empties every band.
                _lagger[i].ResetPrice(price, _precision);
            }

            // Makes the next Update take the full path.
            IsFullUpdateNeeded = true;
        }

        /// <summary>
        /// Returns the distance below the top band in whole bands, rounded. For example, start
        /// 100.50 with a width of 0.05 maps price 100.35 to 3. Prices above the top give -1. The
        /// lower check still lets index Count through, so callers also test against the list size.
        /// </summary>
        private int GetIndex(double price)
        {
            double search = _startPrice - price;

            if (search < 0)
                return -1;

            if (search > _priceIncrement * Count)
                return -1;

            int ind = (int)Math.Round(search / _priceIncrement, 0);

            return ind;
        }

        public void RefreshSettings(LaggerScaleSettings settings, bool centered)
        {
            swWrapper.Start();

            _settings = settings;

            // A centred rebuild uses the market mid when one is known. Otherwise it keeps the
            // price of the band at half the current list size, which BuildPriceLine placed at the
            // snapped mid.
            if (centered && Market.middle > 0)
                _middlePx = Math.Round(Market.middle, _precision);


            if (!centered)
                _middlePx = _lagger.ElementAtOrDefault(_lagger.Count / 2)?.price ?? 0;

            // Falls back to the market mid when no band price is set yet or the bands were cleared.
            if (_middlePx == 0)
                _middlePx = Math.Round(Market.middle, _precision);

            BuildPriceLine(_middlePx);

            swWrapper.Stop();
        }

        public void Update(MarketInfo market, IEnumerable<MarketUpdate> updates, bool fullRefresh, DepthSnapshot? snapshot)
        {
            // The first market data with no prior mid, or after Clear, builds the ladder around the
            // incoming mid.
            if (Market.middle == 0 || _lagger.Count == 0)
                BuildPriceLine(market.middle);

            // Market is assigned after the check above, so the first call still sees a default mid
            // of 0.
            Market = market;
            // topBoundary is one band below the lowest band and bottomBoundary one band above the
            // highest; prices outside this range are skipped.
            double topBoundary = _lagger[_lagger.Count - 1].price - _priceIncrement;
            double bottomBoundary = _lagger[0].price + _priceIncrement;

            if (IsFullUpdateNeeded || fullRefresh)
            {
                if (snapshot != null)
                {
                    // A snapshot replaces the bands' volumes rather than adding to them.
                    foreach (var band in _lagger)
                        band.ResetPrice(band.price, _precision);

                    foreach (var update in snapshot.Value.asks)
                    {
                        // Asks are checked only against the upper limit; asks below the ladder
                        // fall out through GetIndex.
                        if (update.Price > bottomBoundary)
                            continue;

                        var normalizePrice = NormalizePrice(update.Price, update.Type);
                        var index = GetIndex(normalizePrice);
                        if (index >= 0 && index < _lagger.Count)
                        {
                            _lagger[index].UpdateVolume(update);
                        }
                    }

                    foreach (var update in snapshot.Value.bids)
                    {
                        if (update.Price < topBoundary)
                            continue;

                        var normalizePrice = NormalizePrice(update.Price, update.Type);
                        var index = GetIndex(normalizePrice);
                        if (index >= 0 && index < _lagger.Count)
                        {
                            _lagger[index].UpdateVolume(update);
                        }
                    }
                }

                // The flag is cleared even without a snapshot, in which case the bands keep their
                // volumes.
                IsFullUpdateNeeded = false;
            }
            else
            {
                // Groups updates by raw price and side and sums their volumes, so two bid updates
                // at 100.31 for 2 and 3 become one entry of 5. Different raw prices in the same
                // band still add to that band separately, and totals are added to the band's
                // running volume.
                var items = new Dictionary<(double Price, EntryType Type), decimal>();

                foreach (var upd in updates)
                {
                    if (upd.Price > bottomBoundary || upd.Price < topBoundary) continue;

                    var key = (upd.Price, upd.Type);
                    if (!items.ContainsKey(key)) items[key] = 0;
                    items[key] += (decimal)upd.Volume;
                }

                foreach (var kvp in items)
                {
                    double originalPrice = kvp.Key.Price;
                    EntryType type = kvp.Key.Type;
                    decimal totalVolume = kvp.Value;


                    var index = GetIndex(NormalizePrice(originalPrice, type));
                    if (index >= 0 && index < _lagger.Count)
                    {
                        var update = new MarketUpdate
                        {
                            Price = NormalizePrice(originalPrice, type),
                            Volume = (double)totalVolume,
                            Type = type
                        };

                        _lagger[index].UpdateVolume(update);
                    }
                }
            }
        }

        public CombinedPriceLevel GetCombined(int index)
        {
            if (index < 0 || index >= _lagger.Count)
            {
                // Outside the ladder the price is extended by whole bands. For example, index -2
                // with start 100.50 and width 0.05 gives 100.60 with zero volume.
                double virtualPrice = Math.Round(_startPrice - index * _priceIncrement, _precision);

                // Prices below zero are returned as price 0.
                if (virtualPrice < 0)
                    return new CombinedPriceLevel(0, 0, EntryType.Bid);

                var virtualType = virtualPrice > _middlePx ? EntryType.Offer : EntryType.Bid;
                return new CombinedPriceLevel(virtualPrice, 0, virtualType);
            }

            return _lagger[index].GetLevel();
        }

        /// <summary>
        /// The band at index as a PriceLevel: its price, and its volume on the side it holds; an
        /// empty band keeps Side Trade.
        /// </summary>
        public PriceLevel Get(int index)
        {
            var band = GetCombined(index);
            var level = new PriceLevel();
            level.SetupPrice(band.price, _precision);
            // A band holding both sides reports Volume 0, so it stays empty with Side Trade.
            if (band.Volume != 0)
                level.UpdateVolume(new MarketUpdate { Price = band.price, Volume = (double)band.Volume, Type = band.Side });
            return level;
        }
    }
}
