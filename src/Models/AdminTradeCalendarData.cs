/*
 * Carries one month of trade activity for a calendar view. It holds the year, first weekday and
 * length of the month, per-day buy and sell counts with profit and the individual trades, and a
 * month summary. Days are looked up by string key. Each trade classifies its reason so a view can
 * style it, accepting either the English code or the localized label.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

public sealed class AdminTradeCalendarData
{
    public int Year { get; set; }
    public int Month { get; set; }
    public int FirstWeekday { get; set; }
    public int DaysInMonth { get; set; }
    public Dictionary<string, AdminCalendarDay> Days { get; set; } = new();
    public AdminCalendarSummary Summary { get; set; } = new();
}

public sealed class AdminCalendarSummary
{
    public int TotalBuy { get; set; }
    public int TotalSell { get; set; }
    public double TotalProfit { get; set; }
    public double AllTimeProfit { get; set; }
    public int ActiveAccounts { get; set; }

    /// <summary>
    /// Zero profit shows with no sign, because the plus is added only above zero.
    /// </summary>
    public string ProfitText => (TotalProfit > 0 ? "+" : "") + TalveRo.Helpers.Format.Usdt(TotalProfit, 2);
}

public sealed class AdminCalendarDay
{
    public int Buy { get; set; }
    public int Sell { get; set; }
    public double Profit { get; set; }
    public List<AdminCalendarTrade> Trades { get; set; } = new();

    /// <summary>
    /// HasTrades looks only at the trade list, not at the Buy and Sell counts.
    /// </summary>
    public bool HasTrades => Trades.Count > 0;
    public bool IsProfit => Profit > 0;
    public bool IsLoss => Profit < 0;
    public string ProfitText => (Profit > 0 ? "+" : "") + TalveRo.Helpers.Format.Usdt(Profit, 2);
}

public sealed class AdminCalendarTrade
{
    public string Type { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public int UserId { get; set; }
    public string AccountType { get; set; } = "";
    public string Symbol { get; set; } = "";
    /// <summary>成交币数量。</summary>
    public double Amount { get; set; }
    /// <summary>成交价，API 使用 price 表示成交价格。</summary>
    public double Price { get; set; }
    /// <summary>U 额度；买入用来开仓，卖出为实际回收。</summary>
    public double QuoteAmount { get; set; }
    public double Profit { get; set; }
    public double ProfitPct { get; set; }
    public string Reason { get; set; } = "";
    public string Time { get; set; } = "";
    public string CreatedAt { get; set; } = "";

    public bool IsBuy => Type == "buy";
    public bool IsSell => Type == "sell";
    /// <summary>
    /// Any type other than buy, including an empty one, shows the sell label.
    /// </summary>
    public string TypeText => IsBuy ? "买入" : "卖出";
    public string SymbolText => TalveRo.Helpers.Format.Symbol(Symbol);
    public string AmountText => TalveRo.Helpers.Format.Number(Amount, 6);
    public string PriceText => TalveRo.Helpers.Format.Number(Price, 6);
    /// <summary>
    /// Falls back to price times amount when no positive quote amount is given. For example, a
    /// price of 2.5 and an amount of 4 give 10.
    /// </summary>
    public string TradeValueText => "成交额 " + TalveRo.Helpers.Format.Usdt(QuoteAmount > 0 ? QuoteAmount : Price * Amount, 2);
    /// <summary>
    /// The percentage uses a three-section format: 3.456 gives (+3.46%), -1.2 gives (-1.20%), and a
    /// value that rounds to zero gives (0.00%).
    /// </summary>
    public string ProfitText => (Profit > 0 ? "+" : "") + TalveRo.Helpers.Format.Usdt(Profit, 2) + $" ({ProfitPct:+0.00;-0.00;0.00}%)";
    public bool IsProfit => Profit >= 0;
    public bool IsLoss => Profit < 0;
    /// <summary>
    /// Each reason flag accepts both the English code and the localized label for the same reason.
    /// </summary>
    public bool IsFixedReason => Reason is "fixed" or "固定止盈";
    public bool IsTrailingReason => Reason is "trailing" or "移动止损";
    public bool IsManualReason => Reason is "manual" or "manual_close" or "手动完全平仓";
    public bool IsStopReason => Reason is "stop" or "止损";
    public bool IsSwapReason => Reason is "switch" or "换仓";
    /// <summary>
    /// The expiry codes have no case in ReasonText, so they display as their raw text.
    /// </summary>
    public bool IsExpiryReason => Reason is "day" or "max_holding_days" or "超时清仓";
    /// <summary>
    /// Unmapped reasons are returned unchanged.
    /// </summary>
    public string ReasonText => Reason switch
    {
        "first" => "首次买入",
        "add" => "加仓",
        "manual_open" => "手动开仓",
        "manual_add" => "手动加仓",
        "fixed" or "固定止盈" => "固定止盈",
        "移动止损" or "trailing" => "移动止损",
        "switch" or "换仓" => "换仓",
        "manual" or "手动完全平仓" or "manual_close" => "手动平仓",
        "stop" or "止损" => "止损",
        _ => Reason,
    };
}
