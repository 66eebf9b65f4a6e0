/*
 * Immutable positional record carrying two integer settings, levels and combinedLevels.
 */
namespace VirtualMarket;

public record LaggerScaleSettings(int levels, int combinedLevels);
