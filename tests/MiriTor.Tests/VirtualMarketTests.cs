/*
 * Pins the price ladder of CombinedVirtualMarketDepthUpgrade to worked numbers. Each test builds a
 * ladder with Update, which takes a market of bid and ask, a list of updates, a full-refresh flag
 * and an optional depth snapshot. It then reads the bands back through GetCombined, Get,
 * NormalizePrice and TopIndex. Band prices follow the market last passed to Update and the scale
 * given to RefreshSettings, so the calls run in order on one ladder.
 */
using Shared.Models;
using VirtualMarket;
using Xunit;

namespace MiriTor.Tests;

public class VirtualMarketTests
{
    /// <summary>
    /// RefreshKeepsTheLadderInPlaceOrRecentresOnTheLiveMid shows that (8, 5) gives 16 bands where
    /// (5, 5) gives 10, so the first value counts bands on each side of the mid.
    /// </summary>
    static readonly LaggerScaleSettings Scale = new(5, 5);

    // Precision 2 and 5 ticks a band: bands 0.05 wide, 10 of them from 4.60 down to 4.15 around mid 4.35.
    static CombinedVirtualMarketDepthUpgrade Ladder(params MarketUpdate[] book)
    {
        var ladder = new CombinedVirtualMarketDepthUpgrade(Scale, new Instrument { Symbol = "X", PricePrecision = 2 }, null);
        var snapshot = new DepthSnapshot
        {
            asks = book.Where(u => u.Type == EntryType.Offer).ToList(),
            bids = book.Where(u => u.Type == EntryType.Bid).ToList()
        };
        // With no updates and no full refresh, this one call lays the ladder out around 4.35 and
        // fills it from the snapshot.
        ladder.Update(new MarketInfo(4.35, 4.35), [], false, snapshot);
        return ladder;
    }

    static MarketUpdate U(double price, double volume, EntryType type) => new() { Price = price, Volume = volume, Type = type };

    [Fact]
    public void LadderIsBuiltAroundTheMid()
    {
        var ladder = Ladder();

        Assert.Equal(10, ladder.Count);
        Assert.Equal(4.60, ladder.GetCombined(0).price);
        Assert.Equal(4.35, ladder.GetCombined(ladder.Count / 2).price);
        // TopIndex is the top price in band widths: 4.60 / 0.05 = 92.
        Assert.Equal(92, ladder.TopIndex);
        // A bid rounds down to its band and an offer rounds up, so 4.33 lands at 4.30 or 4.35,
        // while a price on a band edge stays put.
        Assert.Equal(4.30, ladder.NormalizePrice(4.33, EntryType.Bid));
        Assert.Equal(4.35, ladder.NormalizePrice(4.33, EntryType.Offer));
        Assert.Equal(4.35, ladder.NormalizePrice(4.35, EntryType.Offer));
    }

    [Fact]
    public void TopIndexCountsAWholeIncrement()
    {
        var ladder = new CombinedVirtualMarketDepthUpgrade(Scale, new Instrument { PricePrecision = 2 }, null);
        // Before the first Update the ladder has no bands, so NormalizePrice gives 0.
        Assert.Equal(0, ladder.NormalizePrice(1.23, EntryType.Bid));

        ladder.Update(new MarketInfo(0.90, 0.90), [], false, null);

        Assert.Equal(1.15, ladder.GetCombined(0).price);
        // Mid 0.90 plus five bands of 0.05 puts the top at 1.15, and 1.15 / 0.05 = 23.
        Assert.Equal(23, ladder.TopIndex);
    }

    [Fact]
    public void SnapshotFillsBandsAndSkipsLevelsPastEitherEnd()
    {
        var ladder = Ladder(U(4.37, 2, EntryType.Offer), U(4.36, 1, EntryType.Offer), U(5.00, 9, EntryType.Offer),
            U(4.33, 4, EntryType.Bid), U(4.12, 9, EntryType.Bid), U(3.00, 9, EntryType.Bid));

        // Offers 4.37 and 4.36 both round up into 4.40, band 4, giving 2 + 1, and bid 4.33 rounds
        // down into 4.30, band 6.
        Assert.Equal(3m, ladder.GetCombined(4).Volume);
        Assert.Equal(4m, ladder.GetCombined(6).Volume);
        // 5.00 lies above the top 4.60, and 4.12 and 3.00 lie below the bottom 4.15, so only 3 + 4
        // = 7 is counted.
        Assert.Equal(7m, Enumerable.Range(0, ladder.Count).Sum(i => ladder.GetCombined(i).Volume));
    }

    [Fact]
    public void UpdatesAddToTheirBandsOutsideAFullRefresh()
    {
        var ladder = Ladder(U(4.33, 4, EntryType.Bid));

        ladder.Update(new MarketInfo(4.35, 4.35), [U(4.33, 1, EntryType.Bid), U(4.33, 2, EntryType.Bid), U(4.41, 5, EntryType.Offer), U(9, 9, EntryType.Offer)], false, null);

        // Without a full refresh, updates add to their band: 4 + 1 + 2 = 7 at 4.30, and offer 4.41
        // rounds up into 4.45, band 3, while the offer at 9 falls past the top.
        Assert.Equal(7m, ladder.GetCombined(6).Volume);
        Assert.Equal(5m, ladder.GetCombined(3).Volume);
        Assert.Equal(12m, Enumerable.Range(0, ladder.Count).Sum(i => ladder.GetCombined(i).Volume));
    }

    [Fact]
    public void OutsideTheLadderBandsAreEmptyAndNeverBelowZero()
    {
        var ladder = Ladder(U(4.62, 3, EntryType.Offer));

        // Indices past either end still get a price one band beyond 4.60 or 4.15 but no volume, so
        // the offer at 4.62 is not counted in band -1.
        Assert.Equal((4.65, 0m), (ladder.GetCombined(-1).price, ladder.GetCombined(-1).Volume));
        Assert.Equal((4.10, 0m), (ladder.GetCombined(10).price, ladder.GetCombined(10).Volume));
        // Index 1000 would price at 4.60 − 50 = −45.40, which is reported as 0.
        Assert.Equal((0d, 0m), (ladder.GetCombined(1000).price, ladder.GetCombined(1000).Volume));
    }

    [Fact]
    public void RefreshKeepsTheLadderInPlaceOrRecentresOnTheLiveMid()
    {
        var ladder = Ladder(U(4.33, 4, EntryType.Bid));
        ladder.Update(new MarketInfo(5.00, 5.02), [], false, null);

        // Without recentring, the ladder stays around 4.35 although the market moved to 5.00/5.02,
        // and the refresh empties the 4.30 band.
        ladder.RefreshSettings(Scale, false);
        Assert.Equal(4.35, ladder.GetCombined(5).price);
        Assert.Equal(0m, ladder.GetCombined(6).Volume);

        // Recentring puts the mid band at 5.00, so bid 4.98 rounds down to 4.95, band 6.
        ladder.RefreshSettings(Scale, true);
        Assert.Equal(5.00, ladder.GetCombined(5).price);
        ladder.Update(ladder.Market, [], false, new DepthSnapshot { asks = [], bids = [U(4.98, 2, EntryType.Bid)] });
        Assert.Equal(2m, ladder.GetCombined(6).Volume);

        ladder.RefreshSettings(new LaggerScaleSettings(8, 5), false);
        // Sixteen bands keep 5.00 at index 8: top 5.00 + 8 × 0.05 = 5.40, and bottom 5.40 − 15 ×
        // 0.05 = 4.65.
        Assert.Equal((16, 5.40, 4.65), (ladder.Count, ladder.GetCombined(0).price, ladder.GetCombined(15).price));
        ladder.RefreshSettings(Scale, false);
        // Back at 10 bands the top is 5.25, so index 10, one past the bottom, prices at 4.75.
        Assert.Equal((10, 4.75), (ladder.Count, ladder.GetCombined(10).price));
    }

    [Fact]
    public void FullRefreshReplacesVolumesAndAClearedLadderIsRebuilt()
    {
        var ladder = Ladder(U(4.33, 4, EntryType.Bid));

        // A full refresh replaces the band's 4 with the snapshot's 3 instead of adding to it.
        ladder.Update(ladder.Market, [], true, new DepthSnapshot { asks = [], bids = [U(4.33, 3, EntryType.Bid)] });
        Assert.Equal(3m, ladder.GetCombined(6).Volume);

        ladder.Clear();
        ladder.Update(new MarketInfo(4.35, 4.35), [], false, new DepthSnapshot { asks = [], bids = [U(4.33, 1, EntryType.Bid)] });
        Assert.Equal((4.60, 1m), (ladder.GetCombined(0).price, ladder.GetCombined(6).Volume));
        ladder.Clear();
        // After Clear, a refresh still puts band 5 at 4.35, the market last given to Update.
        ladder.RefreshSettings(Scale, false);
        Assert.Equal(4.35, ladder.GetCombined(5).price);
    }

    [Fact]
    public void GetGivesPriceVolumeAndSide()
    {
        var ladder = Ladder(U(4.37, 2, EntryType.Offer), U(4.33, 4, EntryType.Bid));

        var ask = ladder.Get(4);
        var bid = ladder.Get(6);
        var empty = ladder.Get(5);

        Assert.Equal((4.40, 2d, EntryType.Offer), (ask.price, ask.volume, ask.Side));
        Assert.Equal((4.30, 4d, EntryType.Bid), (bid.price, bid.volume, bid.Side));
        // Get returns volume as double where GetCombined returns decimal, and a band with no
        // volume reports side Trade.
        Assert.Equal((4.35, 0d, EntryType.Trade), (empty.price, empty.volume, empty.Side));
    }
}
