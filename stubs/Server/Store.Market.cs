// Stand-in store: the scanner's state and the hourly candles it scans (seed keys scanner, klines).
namespace StandIn;

public sealed partial class Store
{
    public ScannerRec Scanner { get; set; } = new();
    public List<KlineRec> Klines { get; set; } = new();
}

public sealed class ScannerRec
{
    public int Version { get; set; }
    /// <summary>A coin whose change over its candles is at or below minus this percentage is a hit.</summary>
    public double FirstDropPct { get; set; }
    public string UpdatedAt { get; set; } = "";
}

/// <summary>A coin's hourly candles, oldest first, each [open, high, low, close, volume]; the last is the current hour.</summary>
public sealed class KlineRec
{
    public string Symbol { get; set; } = "";
    public List<double[]> Candles { get; set; } = new();
}
