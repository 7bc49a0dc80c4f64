/*
 * Picks a display colour for a trading symbol from its base asset, the text before the first '/',
 * upper-cased. Listed assets get a fixed colour; any other name is hashed into one of six fallback
 * colours.
 */
using System;
using Avalonia.Media;

namespace SelneVo.Suki.Services;

/// <summary>
/// 资产专属色：常见币种品牌色 + 名称哈希兜底。
/// </summary>
internal static class AssetPalette
{
    private static readonly Color[] FallbackColors =
    {
        Color.Parse("#2563EB"), Color.Parse("#7C3AED"), Color.Parse("#0891B2"),
        Color.Parse("#DB2777"), Color.Parse("#EA580C"), Color.Parse("#0F766E")
    };

    internal static Color Resolve(string symbol)
    {
        // "eth/usdt " gives "ETH", and null is treated as an empty name.
        string name = (symbol ?? "").Split('/', 2)[0].Trim().ToUpperInvariant();
        string? hex = name switch
        {
            "BTC" => "#F7931A", "ETH" => "#627EEA", "SOL" => "#9945FF",
            "BNB" => "#D69E00", "XRP" => "#2563EB", "DOGE" => "#B47716",
            "ADA" => "#1D4ED8", "TRX" => "#E02D3C", "LINK" => "#2F5BE8",
            "AVAX" => "#E84142", "SUI" => "#2F80ED", "LTC" => "#345D9D",
            "DOT" => "#D60073", "SHIB" => "#D97706", "USDT" => "#159A74",
            _ => null
        };
        if (!string.IsNullOrEmpty(hex))
        {
            return Color.Parse(hex);
        }
        // Masking with int.MaxValue clears the sign bit so the modulo index is never negative; the
        // choice is stable within one process.
        int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(name) & int.MaxValue;
        return FallbackColors[hash % FallbackColors.Length];
    }
}
