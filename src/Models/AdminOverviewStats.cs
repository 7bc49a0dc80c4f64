/*
 * Plain data holders for the admin dashboard's overview statistics, trend points, top users,
 * system status, today's trade counts and alerts, filled from JSON by System.Text.Json. The stored
 * fields are only set and read, and the extra read-only properties turn them into display strings
 * or flags. The alert types map the raw level and status strings both to Chinese labels and to
 * boolean flags, and the two mappings agree on which strings count.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using TalveRo.Helpers;

namespace SelneVo.Suki.Models;

/// <summary>
/// 管理员总览统计。
/// </summary>
public sealed class AdminOverviewStats
{
    public int TotalUsers { get; set; }
    public int TodayNew { get; set; }
    public int ActiveToday { get; set; }
    public int TotalPositions { get; set; }
    public int TodayClosedCount { get; set; }
    public double TodayProfit { get; set; }
    public double TotalAssets { get; set; }
    public int TotalCodes { get; set; }
    public int UsedCodes { get; set; }
    public double TotalProfit { get; set; }
    public int TotalProfitCount { get; set; }
    public int TotalProfitUsers { get; set; }
    /// <summary>
    /// These initializers keep the three lists empty rather than null when the payload leaves the
    /// key out.
    /// </summary>
    public List<AdminTrendPoint> UserTrend { get; set; } = new();
    public List<AdminPnlPoint> PnlTrend { get; set; } = new();
    public List<AdminTopUser> TopUsers { get; set; } = new();

    // 格式化属性
    public string TodayProfitText => Format.Usdt(TodayProfit, 2);
    public string TotalProfitText => Format.Usdt(TotalProfit, 2);
    public string TotalAssetsText => Format.Usdt(TotalAssets, 2);
}

public sealed class AdminTrendPoint
{
    public string Date { get; set; } = "";
    public int Count { get; set; }
}

public sealed class AdminPnlPoint
{
    public string Date { get; set; } = "";
    public double Profit { get; set; }
    public string ProfitText => Format.Usdt(Profit, 2);
}

public sealed class AdminTopUser
{
    public int UserId { get; set; }
    public string Username { get; set; } = "";
    /// <summary>
    /// Binds this property to the exact JSON key "nickname" whatever naming policy the options
    /// apply.
    /// </summary>
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public double Profit { get; set; }
    public int SubCount { get; set; }
    /// <summary>
    /// Zero counts as a gain and gets the "+" prefix as well.
    /// </summary>
    public string ProfitText => (Profit >= 0 ? "+" : "") + Format.Usdt(Profit, 2);
}

/// <summary>
/// 管理员系统状态。
/// </summary>
public sealed class AdminSystemStatus
{
    public bool ScannerRunning { get; set; }
    public bool LiveTrading { get; set; }
    public bool GateOk { get; set; }
    public int GateLatencyMs { get; set; }
    public bool EmergencyStop { get; set; }
    public int WorkerCount { get; set; }
    public double MemoryMb { get; set; }
    public double MemPct { get; set; }
    public double CpuPct { get; set; }
    public double DiskPct { get; set; }
    public double DiskFreeGb { get; set; }
    public long UptimeSec { get; set; }
    public string UptimeText
    {
        get
        {
            // Only the two largest units are shown, so 90061 seconds is 1 day 1 hour and gives "1
            // 天 1 时", 3700 gives "1 时 1 分", and anything under a minute gives "0 分".
            var ts = TimeSpan.FromSeconds(UptimeSec);
            if (ts.Days > 0) return $"{ts.Days} 天 {ts.Hours} 时";
            if (ts.Hours > 0) return $"{ts.Hours} 时 {ts.Minutes} 分";
            return $"{ts.Minutes} 分";
        }
    }
}

/// <summary>
/// 管理员今日操作统计。
/// </summary>
public sealed class AdminTodayTrades
{
    public int Buy { get; set; }
    public int Add { get; set; }
    public int Sell { get; set; }
    /// <summary>卖出按原因分桶的明细。</summary>
    public Dictionary<string, int> Reasons { get; set; } = new();
}

/// <summary>
/// 管理员告警条目。
/// </summary>
public sealed class AdminAlertItem
{
    public int Id { get; set; }
    public string Level { get; set; } = "info";
    public string Type { get; set; } = "";
    public string Title { get; set; } = "";
    public string Detail { get; set; } = "";
    public string Status { get; set; } = "unhandled"; // unhandled / acked / resolved
    public string CreatedAt { get; set; } = "";

    /// <summary>
    /// Matches are exact and case-sensitive; both "warn" and "warning" give 警告, and any other
    /// level, including the default "info", falls back to 提示.
    /// </summary>
    public string LevelText => Level switch
    {
        "critical" => "严重",
        "error" => "错误",
        "warn" or "warning" => "警告",
        _ => "提示"
    };

    /// <summary>
    /// Any status other than "acked" or "resolved", including unknown ones, reads as 未处理.
    /// </summary>
    public string StatusText => Status switch
    {
        "acked" => "已确认",
        "resolved" => "已解决",
        _ => "未处理"
    };

    /// <summary>
    /// These flags use the same exact string matches as LevelText and StatusText, so a label and
    /// its flag never disagree.
    /// </summary>
    public bool IsCritical => Level == "critical";
    public bool IsWarning => Level is "warn" or "warning";
    public bool IsResolved => Status == "resolved";
    public bool IsAcked => Status == "acked";
}

/// <summary>
/// 告警列表结果包装（含状态统计）。
/// </summary>
public sealed class AdminAlertListData
{
    public int Total { get; set; }
    public List<AdminAlertItem> List { get; set; } = new();
    public Dictionary<string, int> StatusCounts { get; set; } = new();
}
