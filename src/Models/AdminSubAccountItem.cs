/*
 * Represents a sub-account with its counts, profit and value, and derives display text and flags
 * from them. The display name prefers the nickname and falls back to the username.
 */
using System.Text.Json.Serialization;
using TalveRo.Helpers;

namespace SelneVo.Suki.Models;

public sealed class AdminSubAccountItem
{
    public int Id { get; set; }
    public bool Enabled { get; set; }
    public int PositionCount { get; set; }
    public double ClosedProfit { get; set; }
    public double TotalValue { get; set; }
    public string Username { get; set; } = "";
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public string? CreatedAt { get; set; }
    public string? LastLoginAt { get; set; }

    // ---- Display helpers ----
    public string DisplayName => !string.IsNullOrWhiteSpace(NickName) ? NickName : Username;
    public string StatusText => Enabled ? "已启用" : "已停用";
    /// <summary>
    /// N0 adds group separators and no decimals, so 1234 reads as 1,234 in cultures that group with
    /// commas.
    /// </summary>
    public string PositionCountText => PositionCount.ToString("N0");
    public string ProfitText => (ClosedProfit >= 0 ? "+" : "") + Format.Usdt(ClosedProfit, 2);
    public string ValueText => Format.Usdt(TotalValue, 2);
    public string LastLoginText => !string.IsNullOrWhiteSpace(LastLoginAt) ? LastLoginAt! : "—";
    public bool IsProfit => ClosedProfit >= 0;
    public bool IsLoss => ClosedProfit < 0;
    public bool IsDisabled => !Enabled;
    /// <summary>
    /// Takes the first character of the display name, or a fixed fallback character when both names
    /// are blank.
    /// </summary>
    public string Initial => !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName[..1] : "账";
    /// <summary>
    /// Gives closed profit as a percentage of total value, and a zero value yields 0 instead of
    /// dividing by zero. For example, a profit of 5 on a value of 200 gives 2.5.
    /// </summary>
    public double ProfitPct => TotalValue != 0 ? ClosedProfit / TotalValue * 100 : 0;
    /// <summary>
    /// The plus sign appears only above zero, unlike ProfitText, which also signs zero.
    /// </summary>
    public string ProfitPctText => (ProfitPct > 0 ? "+" : "") + Format.Percent(ProfitPct, 2);
    public string Text => $"{NickName}（{Username}） · 持仓 {PositionCount} · 累计 {Format.Usdt(ClosedProfit, 2)}";
}
