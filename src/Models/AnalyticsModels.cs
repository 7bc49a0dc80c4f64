namespace SelneVo.Suki.Models;

/// <summary>One closed trade as the analytics page reads it (made from a ClosedPosition).</summary>
public sealed record AnalyticsTrade
{
    public string? Id { get; init; }
    public string? Symbol { get; init; }
    public string? Side { get; init; }
    public string? SettlementStrategy { get; init; }
    public string? SettlementStrategyLabel { get; init; }
    public DateTimeOffset? OpenedAt { get; init; }
    public DateTimeOffset? ClosedAt { get; init; }
    public decimal? NetRealizedPnl { get; init; }
    public decimal? RealizedPnlFromAllQty { get; init; }
}

/// <summary>Profit and win/loss counts over 7 days, 30 days and all time, with the 30 daily totals.</summary>
public sealed record AnalyticsSummary
{
    public decimal Profit7dUsdt { get; init; }
    public decimal Profit30dUsdt { get; init; }
    public decimal ProfitAllUsdt { get; init; }
    public int WinningTrades7d { get; init; }
    public int LosingTrades7d { get; init; }
    public int WinningTrades30d { get; init; }
    public int LosingTrades30d { get; init; }
    public int WinningTradesAll { get; init; }
    public int LosingTradesAll { get; init; }
    public AnalyticsDailyProfit[] DailyProfit30d { get; init; } = [];
}

public sealed record AnalyticsDailyProfit
{
    /// <summary>yyyy-MM-dd.</summary>
    public string Day { get; init; } = string.Empty;
    public decimal ProfitUsdt { get; init; }
    public int TradeCount { get; init; }
}

public sealed record AnalyticsTradeQuality
{
    public int TradeCount { get; init; }
    public int WinCount { get; init; }
    public int LossCount { get; init; }
    public decimal? WinRatePct { get; init; }
    public decimal? AverageWinUsdt { get; init; }
    public decimal? AverageLossUsdt { get; init; }
    public decimal? ProfitFactor { get; init; }
    public decimal? AverageTradeUsdt { get; init; }
    public decimal? BestTradeUsdt { get; init; }
    public decimal? WorstTradeUsdt { get; init; }
    public AnalyticsTradeReason? BestTrade { get; init; }
    public AnalyticsTradeReason? WorstTrade { get; init; }
    public AnalyticsTradeReason[] RecentTrades { get; init; } = [];
}

public sealed record AnalyticsTradeReason
{
    public string Id { get; init; } = string.Empty;
    public string Symbol { get; init; } = string.Empty;
    public string Side { get; init; } = string.Empty;
    public string ReasonCode { get; init; } = string.Empty;
    public string ReasonText { get; init; } = string.Empty;
    public DateTimeOffset? ClosedAt { get; init; }
    public decimal RealizedPnl { get; init; }
}
