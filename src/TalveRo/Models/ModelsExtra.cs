/*
 * Plain data classes that System.Text.Json fills from server payloads for a trading dashboard: a
 * realtime scanner, candles, holdings, fund flows, profit and loss, alerts, account overviews and
 * a trading calendar. Stored fields are settable properties. The display strings are get-only
 * properties built on demand from those fields, mostly through the Format helpers. Properties
 * marked JsonIgnore are never read from or written to JSON, so flags such as IsHeld and
 * IsMainAccount stay false until the caller assigns them. Get-only display properties without
 * JsonIgnore are still written out if an instance is serialized, but are skipped on
 * deserialization because they have no setter.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using TalveRo.Helpers;

namespace TalveRo.Models
{
    public sealed class RealtimeScannerData
    {
        public int Version { get; set; }
        public string UpdatedAt { get; set; } = "";
        public int Count { get; set; }
        public double FirstDropPct { get; set; }
        public List<RealtimeSignal> Signals { get; set; } = new();
    }
    public sealed class RealtimeSignal
    {
        public string Symbol { get; set; } = "";
        public double Price { get; set; }
        public double ChangePct { get; set; }
        public double QuoteVolume { get; set; }
        public bool Hit { get; set; }
        /// <summary>
        /// Set by the caller after deserialization, because JsonIgnore keeps it out of the payload;
        /// StatusText reads it, so assign it before binding or every row shows the unheld text.
        /// </summary>
        [JsonIgnore] public bool IsHeld { get; set; }
        public string DisplaySymbol => Format.Symbol(Symbol);
        public string PriceText => Format.Number(Price, 6);
        /// <summary>
        /// No sign is added for positive values; N2 already prints the minus for negatives and uses
        /// the current culture's separators.
        /// </summary>
        public string ChangeText => $"{ChangePct:N2}%";
        /// <summary>
        /// Zero and positive values get an explicit plus, so 3.456 gives "+3.46%", 0 gives "+0.00%"
        /// and -1.2 gives "-1.20%".
        /// </summary>
        public string SignedChangeText => $"{(ChangePct >= 0 ? "+" : "")}{ChangePct:N2}%";
        public string VolumeText => Format.Usdt(QuoteVolume, 2);
        public string HitText => Hit ? "达到阈值" : "观察中";
        /// <summary>
        /// Held rows use the held label, with the threshold label appended when Hit is also true;
        /// unheld rows fall back to HitText.
        /// </summary>
        public string StatusText => IsHeld ? (Hit ? "已持有 · 达到阈值" : "已持有") : HitText;
        /// <summary>
        /// Zero counts as rising, so IsRising and IsFalling are always opposite and exactly one is
        /// true.
        /// </summary>
        [JsonIgnore] public bool IsRising => ChangePct >= 0;
        [JsonIgnore] public bool IsFalling => ChangePct < 0;
    }

    public sealed class KlineData
    {
        public bool Cached { get; set; }
        public string Symbol { get; set; } = "";
        public string Interval { get; set; } = "";
        public List<KlineCandle> Candles { get; set; } = new();
        public string UpdatedAt { get; set; } = "";
    }
    public sealed class KlineCandle
    {
        public long Time { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Volume { get; set; }
        /// <summary>
        /// Time is Unix milliseconds and is shown in the machine's local zone;
        /// FromUnixTimeMilliseconds throws ArgumentOutOfRangeException for values outside the
        /// DateTimeOffset range.
        /// </summary>
        [JsonIgnore] public DateTimeOffset Timestamp => DateTimeOffset.FromUnixTimeMilliseconds(Time).ToLocalTime();
        /// <summary>
        /// A candle whose Close equals its Open counts as rising.
        /// </summary>
        [JsonIgnore] public bool IsRising => Close >= Open;
    }
    public sealed class DashboardData
    {
        public DashboardSummary Summary { get; set; } = new();
        /// <summary>
        /// Config values stay as raw JsonElement, so numbers, strings and objects pass through
        /// undecoded and readers must check ValueKind before extracting a value.
        /// </summary>
        public Dictionary<string, JsonElement> Config { get; set; } = new();
        public List<Holding> Holdings { get; set; } = new();
        public List<ClosedPosition> RecentClosed { get; set; } = new();
        public List<UserLog> RecentLogs { get; set; } = new();
        public List<PendingCandidate> PendingCandidates { get; set; } = new();
    }
    public sealed class HistoryData
    {
        public int Total { get; set; }
        public List<ClosedPosition> List { get; set; } = new();
    }
    public sealed class FundFlowData
    {
        public int Total { get; set; }
        public int Page { get; set; }
        /// <summary>
        /// The JsonPropertyName attributes pin these snake_case keys regardless of any naming
        /// policy in the serializer options.
        /// </summary>
        [JsonPropertyName("page_size")] public int PageSize { get; set; }
        public string Currency { get; set; } = "";
        public string Category { get; set; } = "";
        public string Direction { get; set; } = "";
        public int Days { get; set; }
        /// <summary>
        /// Unlike the other nested objects this has no initializer, so it stays null when the key
        /// is missing or null in the JSON.
        /// </summary>
        public FundFlowTotal Summary { get; set; }
        [JsonPropertyName("currency_totals")] public Dictionary<string, FundFlowTotal> CurrencyTotals { get; set; } = new();
        public bool Available { get; set; }
        [JsonPropertyName("read_only")] public bool ReadOnly { get; set; }
        public string Notice { get; set; } = "";
        [JsonPropertyName("account_label")] public string AccountLabel { get; set; } = "";
        public List<FundFlowItem> Items { get; set; } = new();
    }
    public sealed class FundFlowTotal
    {
        [JsonPropertyName("in_amount")] public double InAmount { get; set; }
        [JsonPropertyName("out_amount")] public double OutAmount { get; set; }
        [JsonPropertyName("net_amount")] public double NetAmount { get; set; }
        public int Count { get; set; }
    }
    public sealed class FundFlowItem
    {
        public string Id { get; set; } = "";
        public string Direction { get; set; } = "";
        [JsonPropertyName("direction_label")] public string DirectionLabel { get; set; } = "";
        public string Category { get; set; } = "";
        [JsonPropertyName("category_label")] public string CategoryLabel { get; set; } = "";
        public string Type { get; set; } = "";
        [JsonPropertyName("type_label")] public string TypeLabel { get; set; } = "";
        public string Currency { get; set; } = "";
        public double Amount { get; set; }
        public string Status { get; set; } = "";
        public long? Timestamp { get; set; }
        /// <summary>
        /// Datetime and ReferenceId have no default and may be null; TimeText passes Datetime to
        /// Format.Date only when Timestamp is unusable.
        /// </summary>
        public string Datetime { get; set; }
        [JsonPropertyName("balance_after")] public double? BalanceAfter { get; set; }
        [JsonPropertyName("reference_id")] public string ReferenceId { get; set; }
        public double? Fee { get; set; }
        /// <summary>
        /// The match is exact and case-sensitive, so a Direction other than "in" or "out" makes
        /// both flags false.
        /// </summary>
        [JsonIgnore] public bool IsInflow => Direction == "in";
        [JsonIgnore] public bool IsOutflow => Direction == "out";
        [JsonIgnore]
        public string TimeText
        {
            get
            {
                // A positive millisecond Timestamp wins and is formatted locally to the second;
                // null, zero or negative values fall back to the server's Datetime string.
                if (Timestamp.HasValue && Timestamp.Value > 0)
                {
                    return DateTimeOffset.FromUnixTimeMilliseconds(Timestamp.Value).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
                return Format.Date(Datetime);
            }
        }
        /// <summary>
        /// The sign depends only on IsInflow, so outflows and unknown directions both get "-". For
        /// example, Direction "in", Amount 1.5 and Currency "USDT" give "+" plus Format.Number(1.5,
        /// 8) plus " USDT".
        /// </summary>
        [JsonIgnore] public string AmountText => (IsInflow ? "+" : "-") + Format.Number(Amount, 8) + " " + Currency;
        /// <summary>
        /// A missing balance shows an em dash instead of a number.
        /// </summary>
        [JsonIgnore] public string BalanceAfterText => BalanceAfter.HasValue ? Format.Number(BalanceAfter.Value, 8) + " " + Currency : "—";
    }
    public sealed class PnlData
    {
        public string Period { get; set; } = "";
        public double TotalProfit { get; set; }
        public int ClosedCount { get; set; }
        public int WinCount { get; set; }
        public int LossCount { get; set; }
        public double WinRate { get; set; }
    }
    public sealed class LogsData
    {
        public int Total { get; set; }
        public int RetentionDays { get; set; }
        public List<UserLog> List { get; set; } = new();
    }
    public sealed class AlertItem
    {
        public int Id { get; set; }
        public string Type { get; set; } = "";
        /// <summary>
        /// These defaults apply when the payload omits Level or Status.
        /// </summary>
        public string Level { get; set; } = "info";
        public string Title { get; set; } = "";
        public string TargetId { get; set; } = "";
        public string Detail { get; set; }
        public string Status { get; set; } = "unhandled";
        public string CreatedAt { get; set; } = "";
        /// <summary>
        /// Both "warn" and "warning" map to the same label, and any unrecognised level, including
        /// the default "info", shows the lowest-severity label.
        /// </summary>
        public string DisplayLevel => Level switch { "critical" => "严重", "error" => "错误", "warn" or "warning" => "警告", _ => "提示" };
        /// <summary>
        /// Only the three listed statuses have labels; anything else shows the unknown-status text.
        /// </summary>
        public string StatusText => Status switch { "unhandled" => "未处理", "acked" => "已确认", "resolved" => "已解决", _ => "未知状态" };
    }
    public sealed class AlertsData
    {
        public List<AlertItem> List { get; set; } = new();
        public AlertCounts Counts { get; set; } = new();
    }
    public sealed class AlertCounts
    {
        public int Unhandled { get; set; }
        public int Acked { get; set; }
    }
    public sealed class UpdateNote
    {
        public int Id { get; set; }
        public string Version { get; set; } = "";
        public string Title { get; set; } = "";
        public string Summary { get; set; } = "";
        public string Content { get; set; } = "";
        public List<string> Highlights { get; set; } = new();
        public string CreatedAt { get; set; } = "";
        public string CreatedAtText => Format.Date(CreatedAt);
        /// <summary>
        /// An empty Highlights list yields an empty string.
        /// </summary>
        public string HighlightText => string.Join("  ·  ", Highlights);
        public string VersionText => "版本 " + Version;
    }
    public sealed class AccountOverview
    {
        public int UserId { get; set; }
        [JsonPropertyName("username")] public string UserName { get; set; } = "";
        public bool IsCurrent { get; set; }
        public double TotalValue { get; set; }
        public double SpotUsdt { get; set; }
        public double SpotAssetMarket { get; set; }
        public double HoldingCost { get; set; }
        public double HoldingPnl { get; set; }
        public double ClosedProfit { get; set; }
        public int PositionCount { get; set; }
        public int MaxPositions { get; set; }
        /// <summary>
        /// Not part of the payload; the caller decides which card is the main account, and
        /// AccountType reads this flag.
        /// </summary>
        [JsonIgnore] public bool IsMainAccount { get; set; }
        [JsonIgnore] public bool IsSecondSub { get; set; }
        public string AccountType => IsMainAccount ? "主账户" : "子账户";
        public string CardHint => IsCurrent ? "当前正在查看" : "单击卡片切换账户";
        public string TotalValueText => Format.Usdt(TotalValue, 2);
        public string SpotUsdtText => Format.Usdt(SpotUsdt, 2);
        public string HoldingPnlText => Format.Usdt(HoldingPnl, 2);
        public string ClosedProfitText => Format.Usdt(ClosedProfit, 2);
        /// <summary>
        /// Shows open slots against the limit, e.g. 3 open of 5 allowed gives "3 / 5".
        /// </summary>
        public string PositionText => $"{PositionCount} / {MaxPositions}";
    }
    public sealed class AccountOverviewData
    {
        public List<AccountOverview> List { get; set; } = new();
    }
    public sealed class TradingCalendarData
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int FirstWeekday { get; set; }
        public int DaysInMonth { get; set; }
        /// <summary>
        /// Keys stay the strings used in the JSON object, so lookups must use the same text form of
        /// the day.
        /// </summary>
        public Dictionary<string, CalendarDay> Days { get; set; } = new();
        public CalendarSummary Summary { get; set; } = new();
    }
    public sealed class CalendarSummary
    {
        public int TotalBuy { get; set; }
        public int TotalSell { get; set; }
        public double TotalProfit { get; set; }
        public double AllTimeProfit { get; set; }
    }
    public sealed class CalendarDay
    {
        public int Buy { get; set; }
        public int Sell { get; set; }
        public double Profit { get; set; }
        public List<CalendarTrade> Trades { get; set; } = new();
    }
    public sealed class CalendarTrade
    {
        public string Type { get; set; } = "buy";
        [JsonPropertyName("sub_username")] public string SubUserName { get; set; } = "";
        public string Symbol { get; set; } = "";
        public double Amount { get; set; }
        public double Price { get; set; }
        public double Profit { get; set; }
        public double ProfitPct { get; set; }
        public string Reason { get; set; } = "";
        public string Time { get; set; } = "";
        /// <summary>
        /// Only the exact string "sell" counts as a sale; any other Type, including empty or
        /// unknown values, is treated as a buy by IsBuy, TypeText and ProfitText.
        /// </summary>
        public bool IsSell => Type == "sell";
        [JsonIgnore] public bool IsBuy => !IsSell;
        /// <summary>
        /// Buys are neither profit nor loss, and a sale with exactly zero profit counts as profit.
        /// </summary>
        [JsonIgnore] public bool IsProfit => IsSell && Profit >= 0;
        [JsonIgnore] public bool IsLoss => IsSell && Profit < 0;
        public string TypeText => IsSell ? "卖出" : "买入";
        public string DisplaySymbol => Format.Symbol(Symbol);
        public string PriceText => Format.Number(Price, 6);
        public string AmountText => Format.Number(Amount, 4);
        /// <summary>
        /// Buys show the position-opening label instead of a figure; a sale with Profit 12.3 gives
        /// "+" plus Format.Number(12.3, 2) plus " USDT".
        /// </summary>
        public string ProfitText => IsSell ? ((Profit >= 0 ? "+" : "") + Format.Number(Profit, 2) + " USDT") : "建仓";
        /// <summary>
        /// English codes and several Chinese labels fold into one canonical label per exit kind, so
        /// all trailing-stop variants share one label. Unrecognised reasons pass through unchanged,
        /// which leaves every Is...Reason flag below false.
        /// </summary>
        public string ReasonText => Reason switch
        {
            "first" => "首次买入",
            "add" => "加仓",
            "fixed" or "固定止盈" => "固定止盈",
            "trailing" or "移动止盈止损" or "移动止损" or "移动止盈" => "移动止损",
            "stop" or "止损" or "stop_loss" => "止损",
            "swap" or "换仓" => "换仓",
            "day" or "超时清仓" or "max_holding_days" => "持有到期",
            "手动平仓" or "manual" or "手动完全平仓" or "manual_close" => "手动平仓",
            _ => Reason,
        };
        /// <summary>
        /// The flags compare against the canonical label, so each alias listed in ReasonText sets
        /// the same flag.
        /// </summary>
        [JsonIgnore] public bool IsManualReason => ReasonText == "手动平仓";
        [JsonIgnore] public bool IsFixedReason => ReasonText == "固定止盈";
        [JsonIgnore] public bool IsTrailingReason => ReasonText == "移动止损";
        [JsonIgnore] public bool IsStopReason => ReasonText == "止损";
        [JsonIgnore] public bool IsSwapReason => ReasonText == "换仓";
        [JsonIgnore] public bool IsExpiryReason => ReasonText == "持有到期";
    }
    public sealed class ProfileData
    {
        [JsonPropertyName("username")] public string UserName { get; set; } = "";
        [JsonPropertyName("nickname")] public string NickName { get; set; } = "";
        public string Role { get; set; } = "";
        /// <summary>
        /// CreatedAt and LastLoginAt have no default and stay null when the payload omits them.
        /// </summary>
        public string CreatedAt { get; set; }
        public string LastLoginAt { get; set; }
    }
    public sealed class ProfileUpdateResult
    {
        /// <summary>
        /// Read from the server's reply to a profile change; callers should check it before reusing
        /// the current session.
        /// </summary>
        public bool ReloginRequired { get; set; }
        [JsonPropertyName("nickname")] public string NickName { get; set; } = "";
        [JsonPropertyName("username")] public string UserName { get; set; } = "";
    }
}
