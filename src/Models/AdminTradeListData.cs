/*
 * Holds trade records with their side, price, amounts, optional profit and order status, and
 * derives formatted text, labels and flags for display. Profit is nullable, so the text and flags
 * tell apart trades that carry no profit.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

// ── 交易流水 ──
public sealed class AdminTradeItem
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string DisplayName { get; set; } = "";
    public string Symbol { get; set; } = "";
    public string Side { get; set; } = "";
    public double Price { get; set; }
    public double Amount { get; set; }
    public double QuoteAmount { get; set; }
    public double? Profit { get; set; }
    public string Reason { get; set; } = "";
    public string Status { get; set; } = "";
    public string CreatedAt { get; set; } = "";

    public string SymbolText => TalveRo.Helpers.Format.Symbol(Symbol);
    /// <summary>
    /// Anything other than buy shows the sell label, while IsSell needs the exact code sell.
    /// </summary>
    public string SideText => Side == "buy" ? "买入" : "卖出";
    public string PriceText => TalveRo.Helpers.Format.Number(Price, 6);
    public string AmountText => TalveRo.Helpers.Format.Number(Amount, 4);
    public string QuoteText => TalveRo.Helpers.Format.Usdt(QuoteAmount, 2);
    /// <summary>
    /// A missing profit shows as a dash, and zero shows unsigned.
    /// </summary>
    public string ProfitText => Profit.HasValue
        ? (Profit.Value > 0 ? "+" : "") + TalveRo.Helpers.Format.Usdt(Profit.Value, 2)
        : "—";

    /// <summary>
    /// Both spellings of cancelled and both failure codes collapse to one label each, and unknown
    /// statuses show a dash.
    /// </summary>
    public string StatusText => Status switch
    {
        "filled" => "已成交",
        "pending" => "待成交",
        "partial" => "部分成交",
        "failed" or "rejected" => "失败",
        "canceled" or "cancelled" => "已取消",
        _ => "—",
    };

    public string ReasonText => Reason switch
    {
        "first" => "首次买入",
        "add" => "加仓",
        "fixed" => "固定止盈",
        "trailing" => "移动止盈",
        "switch" => "换仓",
        "manual" or "manual_close" => "手动平仓",
        "stop" => "止损",
        "profit" => "止盈",
        _ => Reason,
    };

    public bool IsBuy => Side == "buy";
    public bool IsSell => Side == "sell";
    /// <summary>
    /// With no profit value, the lifted comparisons return false, so IsProfit and IsLoss are both
    /// false and HasProfit tells the cases apart.
    /// </summary>
    public bool IsProfit => Profit >= 0;
    public bool IsLoss => Profit < 0;
    public bool HasProfit => Profit.HasValue;
    public bool IsFilled => Status == "filled";
    public bool IsFailed => Status == "failed" || Status == "rejected";
}

public sealed class AdminTradeListData
{
    public List<AdminTradeItem> List { get; set; } = new();
    public int Total { get; set; }
}
