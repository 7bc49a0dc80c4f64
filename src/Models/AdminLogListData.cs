/*
 * Holds log rows carrying raw level and action codes together with optional server-supplied
 * labels. Each item prefers those labels and falls back to its own mappings when they are blank.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

public sealed class AdminLogItem
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string DisplayName { get; set; } = "";
    public string AccountType { get; set; } = "";
    public string Level { get; set; } = "";
    public string Action { get; set; } = "";
    public string LevelLabel { get; set; } = "";
    public string ActionLabel { get; set; } = "";
    public string Message { get; set; } = "";
    public string? Symbol { get; set; }
    public string CreatedAt { get; set; } = "";

    /// <summary>
    /// A blank LevelLabel falls back to mapping Level, and any unknown or empty level shows as
    /// info.
    /// </summary>
    public string LevelText => !string.IsNullOrWhiteSpace(LevelLabel)
        ? LevelLabel
        : Level switch
        {
            "error" or "critical" => "错误",
            "warn" or "warning" => "警告",
            "debug" => "调试",
            _ => "信息",
        };

    /// <summary>
    /// Actions use the same fallback, and unmapped codes show a generic other-operation label.
    /// </summary>
    public string ActionText => !string.IsNullOrWhiteSpace(ActionLabel)
        ? ActionLabel
        : Action switch
        {
            "buy" => "自动买入",
            "add" => "自动加仓",
            "sell" => "自动卖出",
            "manual_close" => "手动平仓",
            "manual_close_fail" => "平仓失败",
            "slippage_reject" => "滑点拦截",
            "slippage_warn" => "滑点告警",
            "heartbeat" => "系统心跳",
            "config_update" => "配置更新",
            "trade_status_correction" => "交易状态修正",
            "ghost_position_cleanup" => "清理异常持仓",
            "license_payment" => "在线续期",
            _ => "其他操作",
        };

    /// <summary>
    /// These flags test the raw Level rather than the label, so a custom label does not change
    /// them.
    /// </summary>
    public bool IsError => Level is "error" or "critical";
    public bool IsWarning => Level is "warn" or "warning";
    public bool HasSymbol => !string.IsNullOrWhiteSpace(Symbol);
}

public sealed class AdminLogListData
{
    public List<AdminLogItem> List { get; set; } = new();
    public int Total { get; set; }
}
