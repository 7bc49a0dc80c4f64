/*
 * Models for the admin user list and the user-detail view, read from JSON. AdminUserItem is the
 * one bindable type: its stored fields are plain properties with no change notification, while
 * expansion and loading of its sub-accounts go through notifying setters. Each setter re-raises
 * the four derived Show* visibility flags through NotifySubAccountState, so the panel switches
 * between loading, content and empty. FlexibleCountJsonConverter lets the list total arrive as an
 * integer, a decimal, a numeric string or null, and records whether rounding was needed. The
 * remaining classes are payload shapes with small formatting helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using TalveRo.Helpers;

namespace SelneVo.Suki.Models;

/// <summary>
/// 管理员用户列表中的单个用户项。
/// </summary>
public sealed class AdminUserItem : System.ComponentModel.INotifyPropertyChanged
{
    // ---- 后端字段 ----
    public int Id { get; set; }
    /// <summary>
    /// None of these stored fields raise PropertyChanged, so changing them after binding does not
    /// refresh anything derived from them.
    /// </summary>
    public string Username { get; set; } = "";
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public string Role { get; set; } = "user";
    public bool Enabled { get; set; }
    public int? ParentUserId { get; set; }
    public string? ParentUsername { get; set; }
    public int SubCount { get; set; }
    public int PositionCount { get; set; }
    public double TotalProfit { get; set; }
    public double TotalValue { get; set; }
    public string? ExpireAt { get; set; }
    public int? DaysLeft { get; set; }
    public string? CreatedAt { get; set; }
    public string? LastLoginAt { get; set; }
    /// <summary>
    /// The collection is filled in place and its Count feeds ShowSubAccountsContent and
    /// ShowSubAccountsEmpty. Changing its items does not re-raise those flags, so call
    /// NotifySubAccountState afterwards unless a flag setter that calls it follows.
    /// </summary>
    public ObservableCollection<AdminSubAccountItem> SubAccounts { get; } = new();

    // ---- 格式化辅助 ----
    public string DisplayName => !string.IsNullOrWhiteSpace(NickName) ? NickName : Username;
    /// <summary>
    /// Takes the first UTF-16 char of the nickname, or of the username when the nickname is blank,
    /// so "alice" gives "a"; "用" is used when both are blank.
    /// </summary>
    public string Initial => !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName[..1] : "用";
    /// <summary>
    /// Only these three role strings count as admin; "user" and any other value show 普通用户.
    /// </summary>
    public string RoleText => Role is "admin" or "R_SUPER" or "R_ADMIN" ? "管理员" : "普通用户";
    public string StatusText => Enabled ? "已启用" : "已停用";
    /// <summary>
    /// No expiry date means 永久. With a date, DaysLeft -3 gives 已过期, 5 gives "5 天", and null gives
    /// "0 天".
    /// </summary>
    public string ExpireText => ExpireAt is not null
        ? (DaysLeft is < 0 ? "已过期" : $"{Math.Max(0, DaysLeft ?? 0)} 天")
        : "永久";
    public string ProfitText => (TotalProfit >= 0 ? "+" : "") + Format.Usdt(TotalProfit, 2);
    public string ValueText => Format.Usdt(TotalValue, 2);
    public string SubCountText => SubCount > 0 ? $"{SubCount} 个子账户" : "无子账户";
    /// <summary>
    /// Zero counts as profit, so at most one of IsProfit and IsLoss is true, and exactly one always
    /// is.
    /// </summary>
    public bool IsProfit => TotalProfit >= 0;
    public bool IsLoss => TotalProfit < 0;

    private bool _isExpanded;
    /// <summary>
    /// The setter returns early when the value is unchanged. Otherwise it notifies itself, the
    /// toggle caption and all four visibility flags, because each of them reads IsExpanded.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (_isExpanded == value) return;
            _isExpanded = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(SubAccountsToggleText));
            NotifySubAccountState();
        }
    }

    private bool _isSubAccountsLoading;
    /// <summary>
    /// Same pattern as IsExpanded. No toggle text is raised because the caption depends only on
    /// IsExpanded.
    /// </summary>
    public bool IsSubAccountsLoading
    {
        get => _isSubAccountsLoading;
        set
        {
            if (_isSubAccountsLoading == value) return;
            _isSubAccountsLoading = value;
            OnPropertyChanged();
            NotifySubAccountState();
        }
    }

    private bool _isSubAccountsLoaded;
    public bool IsSubAccountsLoaded
    {
        get => _isSubAccountsLoaded;
        set
        {
            if (_isSubAccountsLoaded == value) return;
            _isSubAccountsLoaded = value;
            OnPropertyChanged();
            NotifySubAccountState();
        }
    }

    public bool ShowSubAccountsPanel => IsExpanded;
    public bool ShowSubAccountsLoading => IsExpanded && IsSubAccountsLoading;
    /// <summary>
    /// Content and empty both require loading to have finished, so while IsSubAccountsLoading is
    /// true only the loading state shows. When expanded but neither loading nor loaded, the panel
    /// shows with none of the three inner states.
    /// </summary>
    public bool ShowSubAccountsContent => IsExpanded && IsSubAccountsLoaded && !IsSubAccountsLoading && SubAccounts.Count > 0;
    public bool ShowSubAccountsEmpty => IsExpanded && IsSubAccountsLoaded && !IsSubAccountsLoading && SubAccounts.Count == 0;
    public string SubAccountsToggleText => IsExpanded ? "收起子账号" : "查看子账号";

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Public so callers can refresh the visibility flags after changing SubAccounts, which the
    /// property setters cannot see.
    /// </summary>
    public void NotifySubAccountState()
    {
        OnPropertyChanged(nameof(ShowSubAccountsLoading));
        OnPropertyChanged(nameof(ShowSubAccountsPanel));
        OnPropertyChanged(nameof(ShowSubAccountsContent));
        OnPropertyChanged(nameof(ShowSubAccountsEmpty));
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name when no name is passed.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}

/// <summary>
/// 用户管理汇总统计。
/// </summary>
public sealed class AdminUserSummary
{
    public int ParentCount { get; set; }
    public int EnabledParent { get; set; }
    public int SubCount { get; set; }
    public int ExpiredParent { get; set; }
}

/// <summary>
/// 管理员用户列表 API 包装 — 含分页与汇总。
/// </summary>
public sealed class AdminUserListData
{
    /// <summary>
    /// The converter accepts several token kinds; with no total in the payload, the default is an
    /// exact 0.
    /// </summary>
    [JsonConverter(typeof(FlexibleCountJsonConverter))]
    public FlexibleCount Total { get; set; } = new(0, IsExact: true);
    public List<AdminUserItem> List { get; set; } = new();
    public AdminUserSummary Summary { get; set; } = new();
}

/// <summary>
/// 计数值；由非整数数值换算而来时为近似值（IsExact 为 false）。
/// </summary>
public readonly record struct FlexibleCount(int Value, bool IsExact);

public sealed class FlexibleCountJsonConverter : JsonConverter<FlexibleCount>
{
    /// <summary>
    /// Integral JSON numbers that fit in an int are exact. Others, such as 12.5, are rounded away
    /// from zero to 13 and marked inexact.
    /// </summary>
    public override FlexibleCount Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            if (reader.TryGetInt32(out int exact)) return new FlexibleCount(exact, IsExact: true);
            return new FlexibleCount((int)Math.Round(reader.GetDouble(), MidpointRounding.AwayFromZero), IsExact: false);
        }
        // Strings are parsed with the invariant culture. "1,234" parses as exact 1234 because
        // thousands separators are allowed, and "12.5" falls through to decimal and becomes an
        // inexact 13. A decimal outside the int range makes the cast throw OverflowException.
        if (reader.TokenType == JsonTokenType.String)
        {
            string text = reader.GetString()!;
            if (int.TryParse(text, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out int value))
                return new FlexibleCount(value, IsExact: true);
            if (decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal decimalValue))
                return new FlexibleCount((int)Math.Round(decimalValue, MidpointRounding.AwayFromZero), IsExact: false);
        }
        // A JSON null becomes an exact 0. Booleans, objects, arrays and unparseable strings end in
        // JsonException.
        if (reader.TokenType == JsonTokenType.Null) return new FlexibleCount(0, IsExact: true);
        throw new JsonException($"无法把 {reader.TokenType} 转换为整数。");
    }

    /// <summary>
    /// Only the number is written, so IsExact is lost and reading the value back marks it exact.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, FlexibleCount value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value.Value);
}

/// <summary>
/// 用户详情 API 包装。
/// </summary>
public sealed class AdminUserDetailData
{
    public AdminUserBasic Basic { get; set; } = new();
    public AdminUserConfig Config { get; set; } = new();
    public AdminApiKeyStatus ApiKey { get; set; } = new();
    public AdminPushStatus Push { get; set; } = new();
    public AdminPnlSummary Pnl { get; set; } = new();
    public List<AdminUserPosition> Positions { get; set; } = new();
    public List<AdminUserLog> Logs { get; set; } = new();
}

/// <summary>
/// 用户基础信息。
/// </summary>
public sealed class AdminUserBasic
{
    public int Id { get; set; }
    public string Username { get; set; } = "";
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public string Role { get; set; } = "";
    public bool Enabled { get; set; }
    public string? InviteCode { get; set; }
    public string? CreatedAt { get; set; }
    public string? LastLoginAt { get; set; }

    public string DisplayName => !string.IsNullOrWhiteSpace(NickName) ? NickName : Username;
}

/// <summary>
/// 用户交易配置。
/// </summary>
public sealed class AdminUserConfig
{
    public double FirstDropPct { get; set; }
    public double FirstBuyAmount { get; set; }
    public double AddDropPct { get; set; }
    public double DeepDropPct { get; set; }
    public double ReboundPct { get; set; }
    public int ReboundDurationSec { get; set; }
    public int PendingMaxDays { get; set; }
    public double ProfitTargetPct { get; set; }
    public double FixedProfitRatio { get; set; }
    public double TrailingFloorPct { get; set; }
    public int MaxPositions { get; set; }
    public int MaxHoldingDays { get; set; }
}

/// <summary>
/// API Key 状态。
/// </summary>
public sealed class AdminApiKeyStatus
{
    public bool Configured { get; set; }
    public bool Locked { get; set; }
    public string? LockedReason { get; set; }
}

/// <summary>
/// 推送渠道状态。
/// </summary>
public sealed class AdminPushStatus
{
    public string AdminId { get; set; } = "";
    public string ChannelId { get; set; } = "";
    public bool TelegramEnabled { get; set; }
    public bool BarkEnabled { get; set; }
}

/// <summary>
/// 用户盈亏摘要。
/// </summary>
public sealed class AdminPnlSummary
{
    public double TotalProfit { get; set; }
    public int TotalClosed { get; set; }
    public int WinCount { get; set; }
    public double WinRate { get; set; }
    public double TotalAssets { get; set; }

    /// <summary>
    /// Percentage of profit over assets: 50 profit on 1000 assets gives 5. Zero assets gives 0
    /// instead of dividing.
    /// </summary>
    public double ProfitPct => TotalAssets != 0 ? TotalProfit / TotalAssets * 100.0 : 0;

    /// <summary>
    /// Unlike AdminUserItem.ProfitText, zero gets no "+" here, although IsProfit is still true at
    /// zero.
    /// </summary>
    public string ProfitDisplayText => (TotalProfit > 0 ? "+" : "") + Format.Usdt(TotalProfit, 2);
    public string ProfitPctText => (ProfitPct > 0 ? "+" : "") + Format.Percent(ProfitPct, 2);
    public bool IsProfit => TotalProfit >= 0;
    public bool IsLoss => TotalProfit < 0;
}

/// <summary>
/// 用户当前持仓。
/// </summary>
public sealed class AdminUserPosition
{
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double Amount { get; set; }
    public double Cost { get; set; }
    public int AddTimes { get; set; }
    public string? EntryTime { get; set; }

    /// <summary>
    /// Puts the symbol, the amount to 4 places, the cost to 2 places and the add count on one line;
    /// the three properties below expose the same pieces separately.
    /// </summary>
    public string Text =>
        $"{Format.Symbol(Symbol)} · 数量 {Format.Number(Amount, 4)} · 成本 {Format.Usdt(Cost, 2)} · 加仓 {AddTimes} 次";

    public string DisplaySymbol => Format.Symbol(Symbol);
    public string AmountText => Format.Number(Amount, 4);
    public string CostText => Format.Usdt(Cost, 2);
}

/// <summary>
/// 用户运行日志。
/// </summary>
public sealed class AdminUserLog
{
    public int Id { get; set; }
    public string Level { get; set; } = "";
    public string Action { get; set; } = "";
    public string Message { get; set; } = "";
    public string? Symbol { get; set; }
    public string CreatedAt { get; set; } = "";

    public string Text => CreatedAt + " · " + Message;
    /// <summary>
    /// "error" and "critical" both show 错误, and any unrecognised level shows 信息.
    /// </summary>
    public string LevelText => Level switch
    {
        "error" or "critical" => "错误",
        "warn" or "warning" => "警告",
        _ => "信息"
    };
    public bool IsError => Level is "error" or "critical";
    public bool IsWarning => Level is "warn" or "warning";
}

/// <summary>
/// 子账号列表结果。
/// </summary>
public sealed class AdminSubAccountListData
{
    public int ParentId { get; set; }
    public string ParentUsername { get; set; } = "";
    public List<AdminSubAccountItem> List { get; set; } = new();
}
