/*
 * Describes a candidate symbol with its entry and target prices, remaining days and status, and
 * formats them for display.
 */
namespace SelneVo.Suki.Models;

public sealed class AdminSecondCandidateItem
{
    public int Id { get; set; }
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double TargetPrice { get; set; }
    public double RemainingDays { get; set; }
    public string Status { get; set; } = "";
    public int TriggeredAccountCount { get; set; }

    public string SymbolText => TalveRo.Helpers.Format.Symbol(Symbol);
    /// <summary>
    /// Prices use 8 decimals.
    /// </summary>
    public string EntryPriceText => TalveRo.Helpers.Format.Number(EntryPrice, 8);
    public string TargetPriceText => TalveRo.Helpers.Format.Number(TargetPrice, 8);
    /// <summary>
    /// One decimal place is shown, so 2.46 days reads as 2.5 days.
    /// </summary>
    public string RemainingDaysText => $"{RemainingDays:F1} 天";
}
