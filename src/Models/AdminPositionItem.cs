/*
 * Describes one open position as sent, with prices, cost and profit figures, and turns these into
 * formatted text and flags for display. The close and cleanup flags combine the server's
 * permission with whether the balance is missing.
 */
namespace SelneVo.Suki.Models;

public sealed class AdminPositionItem
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string DisplayName { get; set; } = "";
    public string AccountType { get; set; } = "";
    public string Role { get; set; } = "";
    public bool CanClose { get; set; }
    public string CloseBlockReason { get; set; } = "";
    public string Symbol { get; set; } = "";
    public double Amount { get; set; }
    public double ActualAmount { get; set; }
    public bool BalanceMissing { get; set; }
    public bool CanCleanup { get; set; }
    public double EntryPrice { get; set; }
    public double CurrentPrice { get; set; }
    public bool PriceStale { get; set; }
    public double MarketValue { get; set; }
    public double Cost { get; set; }
    public double UnrealizedProfit { get; set; }
    public double ProfitPct { get; set; }
    public int AddTimes { get; set; }
    public int HoldingDays { get; set; }
    public string? EntryTime { get; set; }

    public string SymbolText => TalveRo.Helpers.Format.Symbol(Symbol);
    /// <summary>
    /// Amounts are formatted with 4 decimals and prices with 6.
    /// </summary>
    public string AmountText => TalveRo.Helpers.Format.Number(Amount, 4);
    public string EntryPriceText => TalveRo.Helpers.Format.Number(EntryPrice, 6);
    public string CurrentPriceText => TalveRo.Helpers.Format.Number(CurrentPrice, 6);
    public string MarketValueText => TalveRo.Helpers.Format.Usdt(MarketValue, 2);
    /// <summary>
    /// Zero profit still gets the plus sign, because the test is &gt;= 0.
    /// </summary>
    public string ProfitText => (UnrealizedProfit >= 0 ? "+" : "") + TalveRo.Helpers.Format.Usdt(UnrealizedProfit, 2);
    public string ProfitPctText => (ProfitPct >= 0 ? "+" : "") + TalveRo.Helpers.Format.Percent(ProfitPct, 2);
    /// <summary>
    /// Only the exact account type sub adds the sub-account suffix.
    /// </summary>
    public string AccountText => AccountType == "sub" ? $"{DisplayName} · 子账户" : DisplayName;
    public bool IsProfit => UnrealizedProfit >= 0;
    public bool IsLoss => UnrealizedProfit < 0;
    /// <summary>
    /// Closing is offered only when the balance is present, and cleanup only when it is missing, so
    /// the two are never both true.
    /// </summary>
    public bool CanClosePosition => CanClose && !BalanceMissing;
    public bool CanCleanupPosition => CanCleanup && BalanceMissing;
}
