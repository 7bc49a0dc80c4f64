/*
 * Defines the JSON shapes exchanged with the server and the display text built from them.
 * Responses arrive wrapped in ApiEnvelope, whose Data holds one of the other types. Properties
 * with JsonPropertyName bind to that exact key, while the rest take their key from the property
 * name under whatever serializer options the caller passes. Read-only computed properties turn raw
 * numbers and status codes into Chinese UI strings through Helpers.Format. Those marked JsonIgnore
 * are skipped when an object is serialized; the unmarked ones are written on serialization but
 * never read back.
 */
using System.Text.Json.Serialization;

namespace TalveRo.Models;

/// <summary>
/// Generic wrapper around a response body: Code and Message carry the server's status and text,
/// Data the payload typed by T, and ExpireAt an optional expiry string sent alongside it. Data is
/// nullable, so callers must handle a response that has no payload.
/// </summary>
public sealed class ApiEnvelope<T>
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("msg")]
    public string? Message { get; set; }

    [JsonPropertyName("data")]
    public T? Data { get; set; }

    [JsonPropertyName("expire_at")]
    public string? ExpireAt { get; set; }
}

public sealed class LoginData
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; } = "";

    [JsonPropertyName("role")]
    public string Role { get; set; } = "";
}

public sealed class UserInfo
{
    [JsonPropertyName("userId")]
    public int UserId { get; set; }

    [JsonPropertyName("userName")]
    public string UserName { get; set; } = "";

    [JsonPropertyName("nickName")]
    public string NickName { get; set; } = "";

    /// <summary>
    /// Roles and Permissions start as empty lists, so IsAdmin and HasAdminPermission still work
    /// when the response omits these keys.
    /// </summary>
    [JsonPropertyName("roles")]
    public List<string> Roles { get; set; } = new();

    [JsonPropertyName("permissions")]
    public List<string> Permissions { get; set; } = new();

    [JsonPropertyName("admin_role_id")]
    public int? AdminRoleId { get; set; }

    [JsonPropertyName("expire_at")]
    public string? ExpireAt { get; set; }

    [JsonIgnore]
    public bool IsAdmin => Roles.Any(role => role == "R_SUPER" || role == "R_ADMIN" || role == "admin");

    /// <summary>
    /// RoleText depends only on IsAdmin, so both labels change together with the role list above.
    /// </summary>
    [JsonIgnore]
    public string RoleText => IsAdmin ? "管理员" : "交易用户";

    /// <summary>
    /// A "*" entry grants every permission. Otherwise the exact string must be present, compared
    /// ordinally, so asking for "Orders.View" does not match a stored "orders.view".
    /// </summary>
    public bool HasAdminPermission(string permission)
    {
        return Permissions.Contains("*", StringComparer.Ordinal) || Permissions.Contains(permission, StringComparer.Ordinal);
    }
}

public sealed class LicenseRenewResult
{
    public string Message { get; set; } = "";
    public string? ExpireAt { get; set; }
}

public sealed class LicensePlanListData
{
    /// <summary>
    /// Plans defaults to an empty list, so a response without plans binds to an empty list rather
    /// than null.
    /// </summary>
    public List<LicensePlanItem> Plans { get; set; } = new();
    public LicensePaymentOrderItem? ActiveOrder { get; set; }
}

public sealed class LicensePlanItem
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// Price is kept as text, defaulting to "0.00", and is shown exactly as sent without numeric
    /// parsing.
    /// </summary>
    public string Price { get; set; } = "0.00";
    public int? DurationDays { get; set; }
    public bool Enabled { get; set; }
    public string DisabledReason { get; set; } = "";
    /// <summary>
    /// An enabled plan shows its price and a disabled one shows its reason instead. For example,
    /// Name "Monthly" with Price "9.90" gives "Monthly · 9.90 USDT".
    /// </summary>
    public string DisplayText => Enabled ? $"{Name} · {Price} USDT" : $"{Name} · {DisabledReason}";
    /// <summary>
    /// ToString returns DisplayText, so any control that renders items through ToString shows the
    /// same label.
    /// </summary>
    public override string ToString() => DisplayText;
}

public sealed class LicensePaymentOrderItem
{
    public string OrderNo { get; set; } = "";
    public string PlanCode { get; set; } = "";
    public string PlanName { get; set; } = "";
    public string PayableAmount { get; set; } = "0.00";
    public string DepositAddress { get; set; } = "";
    public string Chain { get; set; } = "TRC20";
    public string TokenContract { get; set; } = "";
    public string Status { get; set; } = "";
    /// <summary>
    /// Maps the server's status code to a Chinese label. Any code not listed, including the default
    /// empty string, falls to the last arm, which shows the order as still loading.
    /// </summary>
    public string StatusText => Status switch
    {
        "pending" => "等待支付",
        "detected" => "已检测到账，确认中",
        "confirming" => "链上确认中",
        "grace" => "延迟到账监控中",
        "applied" => "支付成功，授权已生效",
        "review" => "到账待人工复核",
        "expired" => "订单已失效",
        _ => "正在读取订单",
    };
    public string QrPayload { get; set; } = "";
    public int RemainingSeconds { get; set; }
    public string ExpiresAt { get; set; } = "";
    public string GraceUntil { get; set; } = "";
    public string? ResultExpireAt { get; set; }
    public int? AppliedDays { get; set; }
    public bool AppliedPermanent { get; set; }
}

public sealed class SubAccount
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("username")]
    public string UserName { get; set; } = "";

    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Falls back to UserName when NickName is null, empty or whitespace.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(NickName) ? UserName : NickName;
}

/// <summary>
/// A flat snapshot of account totals, position counts and engine flags. Keys absent from the
/// response leave numbers at 0 and flags false.
/// </summary>
public sealed class DashboardSummary
{
    [JsonPropertyName("total_value")]
    public double TotalValue { get; set; }

    [JsonPropertyName("spot_balance")]
    public double SpotBalance { get; set; }

    [JsonPropertyName("spot_usdt")]
    public double SpotUsdt { get; set; }

    [JsonPropertyName("spot_asset_market")]
    public double SpotAssetMarket { get; set; }

    [JsonPropertyName("futures_total")]
    public double FuturesTotal { get; set; }

    [JsonPropertyName("futures_pnl")]
    public double FuturesPnl { get; set; }

    [JsonPropertyName("closed_profit")]
    public double ClosedProfit { get; set; }

    [JsonPropertyName("holding_value")]
    public double HoldingValue { get; set; }

    [JsonPropertyName("holding_cost")]
    public double HoldingCost { get; set; }

    [JsonPropertyName("holding_profit")]
    public double HoldingProfit { get; set; }

    [JsonPropertyName("spot_holding_market")]
    public double SpotHoldingMarket { get; set; }

    [JsonPropertyName("spot_holding_cost")]
    public double SpotHoldingCost { get; set; }

    [JsonPropertyName("spot_holding_pnl")]
    public double SpotHoldingPnl { get; set; }

    [JsonPropertyName("contract_margin")]
    public double ContractMargin { get; set; }

    [JsonPropertyName("contract_pnl")]
    public double ContractPnl { get; set; }

    [JsonPropertyName("contract_count")]
    public int ContractCount { get; set; }

    [JsonPropertyName("total_holding_pnl")]
    public double TotalHoldingPnl { get; set; }

    [JsonPropertyName("total_holding_cost")]
    public double TotalHoldingCost { get; set; }

    [JsonPropertyName("total_profit")]
    public double TotalProfit { get; set; }

    [JsonPropertyName("win_rate")]
    public double WinRate { get; set; }

    [JsonPropertyName("closed_count")]
    public int ClosedCount { get; set; }

    [JsonPropertyName("win_count")]
    public int WinCount { get; set; }

    [JsonPropertyName("position_count")]
    public int PositionCount { get; set; }

    [JsonPropertyName("max_positions")]
    public int MaxPositions { get; set; }

    /// <summary>
    /// Starts as an empty list, so an absent key yields an empty list rather than null.
    /// </summary>
    [JsonPropertyName("position_by_account")]
    public List<PositionByAccount> PositionByAccount { get; set; } = new();

    [JsonPropertyName("engine_alive")]
    public bool EngineAlive { get; set; }

    [JsonPropertyName("live_trading")]
    public bool LiveTrading { get; set; }

    [JsonPropertyName("emergency_stop")]
    public bool EmergencyStop { get; set; }

    [JsonPropertyName("exchange_ok")]
    public bool ExchangeOk { get; set; }

    /// <summary>
    /// Starts as an empty object, so an absent key still yields zeroed totals.
    /// </summary>
    [JsonPropertyName("account_asset")]
    public AccountAssetSummary AccountAsset { get; set; } = new();

    [JsonPropertyName("cache_time")]
    public string? CacheTime { get; set; }

    [JsonPropertyName("cache_error")]
    public string? CacheError { get; set; }
}

public sealed class AccountAssetSummary
{
    [JsonPropertyName("total_value")]
    public double TotalValue { get; set; }

    [JsonPropertyName("spot_balance")]
    public double SpotBalance { get; set; }

    [JsonPropertyName("spot_usdt")]
    public double SpotUsdt { get; set; }

    [JsonPropertyName("futures_total")]
    public double FuturesTotal { get; set; }

    [JsonPropertyName("spot_holding_market")]
    public double SpotHoldingMarket { get; set; }

    [JsonPropertyName("contract_pnl")]
    public double ContractPnl { get; set; }

    [JsonPropertyName("total_holding_pnl")]
    public double TotalHoldingPnl { get; set; }
}

public sealed class PositionByAccount
{
    /// <summary>
    /// UserId, Count and Max have no attribute, so their JSON key comes from the property name.
    /// </summary>
    public int UserId { get; set; }

    [JsonPropertyName("username")]
    public string UserName { get; set; } = "";

    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";

    public int Count { get; set; }
    public int Max { get; set; }
}

/// <summary>
/// One open position as returned by the server, plus formatted text for display. Only the
/// properties marked JsonIgnore are kept out of serialized output.
/// </summary>
public sealed class Holding
{
    public int Id { get; set; }
    public int SubUserId { get; set; }
    public string AccountDisplay { get; set; } = "";
    public bool CanClose { get; set; }
    public string CloseBlockReason { get; set; } = "";
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double Amount { get; set; }

    [JsonPropertyName("actual_amount")]
    public double ActualAmount { get; set; }

    [JsonPropertyName("untracked_amount")]
    public double UntrackedAmount { get; set; }

    [JsonPropertyName("untracked_value")]
    public double UntrackedValue { get; set; }

    [JsonPropertyName("balance_shortfall_amount")]
    public double BalanceShortfallAmount { get; set; }

    public double Cost { get; set; }
    public double CurrentPrice { get; set; }
    public double ValueUsdt { get; set; }
    public double Profit { get; set; }
    public double ProfitPct { get; set; }
    public int HoldingDays { get; set; }
    public int AddTimes { get; set; }
    public int MaxAddTimes { get; set; }
    public double LastAddPrice { get; set; }
    public double AddDropPct { get; set; }
    public bool TrailingActive { get; set; }
    public bool FixedSold { get; set; }
    public double StopLinePct { get; set; }
    public double NextAddPrice { get; set; }
    public double NextAddPct { get; set; }
    public double NextAddGap { get; set; }
    public double PeakProfitPct { get; set; }
    public string? EntryTime { get; set; }
    public string DisplaySymbol => Helpers.Format.Symbol(Symbol);
    public string CurrentPriceText => Helpers.Format.Number(CurrentPrice, 6);
    public string EntryPriceText => Helpers.Format.Number(EntryPrice, 6);
    public string EntryPriceUsdText => "$" + Helpers.Format.Number(EntryPrice, 6);
    public string CurrentPriceUsdText => "$" + Helpers.Format.Number(CurrentPrice, 6);
    public string ValueText => Helpers.Format.Usdt(ValueUsdt, 2);
    public string CostText => Helpers.Format.Usdt(Cost, 2);
    /// <summary>
    /// A "+" is added only when Profit is zero or positive; negative values get no prefix here.
    /// </summary>
    public string ProfitText => (Profit >= 0 ? "+" : "") + Helpers.Format.Number(Profit, 2) + " USDT";
    [JsonIgnore]
    public bool IsProfit => Profit >= 0;
    [JsonIgnore]
    public bool IsLoss => Profit < 0;
    public string ProfitPctText => (ProfitPct >= 0 ? "+" : "") + Helpers.Format.Percent(ProfitPct, 2);
    public string HoldingDaysText => $"{HoldingDays} 天";
    public string AddProgressText => $"{AddTimes}/{MaxAddTimes}";
    /// <summary>
    /// Amounts at or below 1e-12 count as none, so floating-point residue such as 5e-13 raises no
    /// balance note.
    /// </summary>
    [JsonIgnore]
    public bool HasUntrackedBalance => UntrackedAmount > 0.000000000001;
    [JsonIgnore]
    public bool HasBalanceShortfall => BalanceShortfallAmount > 0.000000000001;
    [JsonIgnore]
    public string UntrackedAmountText => "未记账 " + Helpers.Format.Number(UntrackedAmount, 4);
    [JsonIgnore]
    public string ActualAmountText => Helpers.Format.Number(ActualAmount, 4);
    [JsonIgnore]
    public string UntrackedDetailText => HasUntrackedBalance
        ? $"{Helpers.Format.Number(UntrackedAmount, 4)} · ${Helpers.Format.Number(UntrackedValue, 2)}"
        : "无";
    /// <summary>
    /// An untracked surplus takes precedence over a shortfall. When neither is present, the note is
    /// empty.
    /// </summary>
    [JsonIgnore]
    public string BalanceNoteText => HasUntrackedBalance
        ? "交易所余额比策略持仓多 " + Helpers.Format.Number(UntrackedAmount, 4) + "，未计入策略成本和止盈。"
        : (HasBalanceShortfall
            ? "交易所余额比策略持仓少 " + Helpers.Format.Number(BalanceShortfallAmount, 4) + "，请核对同步状态。"
            : "");
    /// <summary>
    /// Shows the stop line only while trailing is active; otherwise it shows the "not activated"
    /// label whatever StopLinePct holds.
    /// </summary>
    public string StopLineText => TrailingActive
        ? (StopLinePct >= 0 ? "+" : "") + Helpers.Format.Percent(StopLinePct, 2)
        : "未激活";
    /// <summary>
    /// A NextAddPrice of zero or below shows a dash instead of a price.
    /// </summary>
    public string NextAddPriceText => NextAddPrice > 0 ? "$" + Helpers.Format.Number(NextAddPrice, 6) : "—";
    public string PeakProfitPctText => (PeakProfitPct >= 0 ? "+" : "") + Helpers.Format.Percent(PeakProfitPct, 2);
    /// <summary>
    /// Caps the absolute percentage at 100 for a progress bar. For example, -35.2 gives 35.2 and
    /// 140 gives 100.
    /// </summary>
    public double ProfitProgress => Math.Min(100, Math.Abs(ProfitPct));
}

public sealed class ClosedPosition
{
    public int? Id { get; set; }
    public int SubUserId { get; set; }
    public string AccountDisplay { get; set; } = "";
    public string Symbol { get; set; } = "";
    public string DisplaySymbol => Helpers.Format.Symbol(Symbol);
    public double Profit { get; set; }
    public double ProfitPct { get; set; }
    public string ProfitText => (Profit >= 0 ? "+" : "") + Helpers.Format.Number(Profit, 2) + " USDT";
    public string ProfitPctText => (ProfitPct >= 0 ? "+" : "") + Helpers.Format.Percent(ProfitPct, 2);
    public string Reason { get; set; } = "";
    public string? ClosedTime { get; set; }
    public string ClosedTimeText => Helpers.Format.Date(ClosedTime);
    public string ClosedClockText
    {
        get
        {
            // TryParse uses the current culture. A null or unparsable ClosedTime shows a dash
            // instead of throwing.
            return DateTime.TryParse(ClosedTime, out var dt)
                ? dt.ToString("HH:mm")
                : "—";
        }
    }
    public double? ClosedPrice { get; set; }
    public double? ClosedAmount { get; set; }
    /// <summary>
    /// A missing price or amount is formatted as 0.
    /// </summary>
    public string ClosedPriceText => Helpers.Format.Number(ClosedPrice ?? 0, 6);
    public string ClosedAmountText => Helpers.Format.Number(ClosedAmount ?? 0, 4);
    public string ReasonText
    {
        get
        {
            // Folds English codes and Chinese labels into six display categories. For example,
            // "take_profit" maps to the trailing-stop label and "day" maps to the hold-to-expiry
            // label. A blank reason shows as a strategy close, and any other unknown reason is
            // shown verbatim.
            return Reason switch
            {
                "manual" => "手动平仓",
                "手动完全平仓" => "手动平仓",
                "manual_close" => "手动平仓",
                "手动平仓" => "手动平仓",
                "fixed_profit" => "固定止盈",
                "固定止盈" => "固定止盈",
                "fixed" => "固定止盈",
                "stop" => "止损",
                "stop_loss" => "止损",
                "止损" => "止损",
                "移动止盈止损" => "移动止损",
                "移动止盈" => "移动止损",
                "移动止损" => "移动止损",
                "trailing" => "移动止损",
                "trailing_stop" => "移动止损",
                "take_profit" => "移动止损",
                "swap" => "换仓",
                "换仓" => "换仓",
                "超时清仓" => "持有到期",
                "day" => "持有到期",
                "max_holding_days" => "持有到期",
                _ => string.IsNullOrWhiteSpace(Reason) ? "策略平仓" : Reason,
            };
        }
    }

    /// <summary>
    /// These flags compare against the labels ReasonText produces, so renaming a label in that
    /// switch needs the matching flag changed too. A reason passed through verbatim sets none of
    /// them.
    /// </summary>
    [JsonIgnore]
    public bool IsManualReason => ReasonText == "手动平仓";
    [JsonIgnore]
    public bool IsFixedReason => ReasonText == "固定止盈";
    [JsonIgnore]
    public bool IsTrailingReason => ReasonText == "移动止损";
    [JsonIgnore]
    public bool IsStopReason => ReasonText == "止损";
    [JsonIgnore]
    public bool IsSwapReason => ReasonText == "换仓";
    [JsonIgnore]
    public bool IsExpiryReason => ReasonText == "持有到期";
    /// <summary>
    /// Zero profit counts as profit, not loss.
    /// </summary>
    [JsonIgnore]
    public bool IsProfit => Profit >= 0;
    [JsonIgnore]
    public bool IsLoss => Profit < 0;
}

public sealed class UserLog
{
    public int? Id { get; set; }
    public string? Symbol { get; set; }
    public string Level { get; set; } = "info";
    public string Action { get; set; } = "";
    public string LevelLabel { get; set; } = "";
    public string ActionLabel { get; set; } = "";
    public string Message { get; set; } = "";
    public string AccountDisplay { get; set; } = "";
    public string? CreatedAt { get; set; }
    public string CreatedAtText => Helpers.Format.Date(CreatedAt);
    public string DisplayLevel
    {
        get
        {
            // A non-blank label from the server wins. Otherwise Level is mapped, and any unlisted
            // value, including the default "info", shows as the info label.
            if (!string.IsNullOrWhiteSpace(LevelLabel))
            {
                return LevelLabel;
            }
            return Level switch
            {
                "warning" => "警告",
                "warn" => "警告",
                "error" => "错误",
                "critical" => "严重",
                _ => "信息",
            };
        }
    }
    public string ActionText
    {
        get
        {
            // Follows the same order as DisplayLevel: a server label first, then the mapped
            // Action, then the "other action" label for anything unlisted.
            if (!string.IsNullOrWhiteSpace(ActionLabel))
            {
                return ActionLabel;
            }
            return Action switch
            {
                "manual_close" => "手动平仓",
                "manual_close_fail" => "手动平仓失败",
                "config_update" => "更新策略参数",
                "config_reset" => "恢复默认参数",
                "sub_account_create" => "创建子账户",
                "sub_account_delete" => "删除子账户",
                "api_key_update" => "更新接口密钥",
                "push_config_update" => "更新推送配置",
                "scan_manual" => "手动扫描",
                "heartbeat" => "系统心跳",
                "trade_status_correction" => "交易状态修正",
                "ghost_position_cleanup" => "清理异常持仓",
                "dust_balance_ignored" => "未记账碎仓",
                "license_payment" => "在线续期",
                _ => "其他操作",
            };
        }
    }
}

public sealed class PendingCandidate
{
    public string Symbol { get; set; } = "";
    public string DisplaySymbol => Helpers.Format.Symbol(Symbol);
    public double EntryPrice { get; set; }
    public double CurrentPrice { get; set; }
    public string CurrentPriceText => Helpers.Format.Number(CurrentPrice, 6);
    public double CumulativeDropPct { get; set; }
    /// <summary>
    /// Always prefixes a minus, so CumulativeDropPct is shown as a drop; a stored 12.5 is displayed
    /// with a leading "-".
    /// </summary>
    public string DropText => "-" + Helpers.Format.Percent(CumulativeDropPct, 2);
    public double DistanceToReboundPct { get; set; }
    public string ReboundDistanceText => Helpers.Format.Percent(DistanceToReboundPct, 2);
    public double ReboundLine { get; set; }
    public int PendingDays { get; set; }
    public string PendingDaysText => $"{PendingDays} 天";
    public string? PendingSince { get; set; }
}
