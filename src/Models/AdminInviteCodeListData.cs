/*
 * Lists invite codes with their duration, use limits and creator, plus a total, and derives
 * display text from each code's counters and enabled flag.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

public sealed class AdminInviteCodeItem
{
    public string Code { get; set; } = "";
    public int DurationDays { get; set; }
    public int MaxUses { get; set; }
    public int UsedCount { get; set; }
    public string? ExpiresAt { get; set; }
    public bool Enabled { get; set; }
    public string CreatedBy { get; set; } = "";

    /// <summary>
    /// Shows uses against the limit, so 3 used of 10 reads as 3 / 10.
    /// </summary>
    public string UsageText => $"{UsedCount} / {MaxUses}";
    /// <summary>
    /// The status comes only from Enabled. ExpiresAt and the use counts do not affect it.
    /// </summary>
    public string StatusText => Enabled ? "正常可用" : "已停用";
    public bool IsDisabled => !Enabled;
}

public sealed class AdminInviteCodeListData
{
    public List<AdminInviteCodeItem> List { get; set; } = new();
    public int Total { get; set; }
}
