/*
 * Data shapes for admin API results: channel posts, release timeline entries and slippage
 * statistics. Their settable properties are filled from JSON, and read-only computed properties
 * turn raw status codes, timestamps and numbers into Chinese display text. Empty-string and
 * new-list defaults keep that computed text from hitting null when a field is absent from the
 * payload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using TalveRo.Helpers;

namespace SelneVo.Suki.Models;

public sealed class AdminChannelPostData
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Caption { get; set; } = "";
    public List<string> ImageUrls { get; set; } = new();
    public string? ScheduledAt { get; set; }
    public string RepeatType { get; set; } = "none";
    public bool AutoPin { get; set; }
    public string Status { get; set; } = "";
    public List<long> MessageIds { get; set; } = new();
    public string Error { get; set; } = "";
    public string CreatedBy { get; set; } = "";
    public string? CreatedAt { get; set; }
    public string? SentAt { get; set; }

    /// <summary>
    /// Only "scheduled" splits further by RepeatType; an unrecognised status is shown as its raw
    /// string.
    /// </summary>
    public string StatusText => Status switch
    {
        "scheduled" => RepeatType == "daily" ? "每日循环" : "待发送",
        "sending" => "发送中",
        "sent" => "已发送",
        "failed" => "发送失败",
        _ => Status,
    };

    public string TimeText
    {
        get
        {
            // Scheduled posts show their planned time. Other posts prefer SentAt and fall back to
            // ScheduledAt, so a failed post that never went out still shows when it was due.
            var time = Status == "scheduled" ? ScheduledAt : (SentAt ?? ScheduledAt);
            // The text is flattened by swapping T for a space and dropping Z, so "…T09:30:00Z"
            // becomes "… 09:30:00". A null time shows a dash, and a daily scheduled post gets the
            // next-run prefix.
            return (Status == "scheduled" && RepeatType == "daily" ? "下次 " : "")
                + (time?.Replace("T", " ").Replace("Z", "") ?? "—");
        }
    }

    public string ImageCountText => $"{ImageUrls.Count} 张图片";
    public string RepeatText => RepeatType == "daily" ? "每天" : "仅一次";
    /// <summary>
    /// Only scheduled or failed posts can be sent; posts that are sending or already sent are
    /// excluded.
    /// </summary>
    public bool CanSend => Status is "scheduled" or "failed";
}

public sealed class AdminTimelineItem
{
    public int Id { get; set; }
    public string Version { get; set; } = "";
    public string Title { get; set; } = "";
    public string Category { get; set; } = "feature";
    public string Summary { get; set; } = "";
    public string Content { get; set; } = "";
    public string DeployPlan { get; set; } = "";
    public List<AdminTimelineChange> Changes { get; set; } = new();
    public string CreatedBy { get; set; } = "";
    public string CreatedAt { get; set; } = "";

    /// <summary>
    /// Both "feature" and any unrecognised category fall through to the default label.
    /// </summary>
    public string CategoryText => Category switch
    {
        "fix" => "修复",
        "release" => "发布",
        "ops" => "运维",
        "refactor" => "重构",
        _ => "功能",
    };

    public string VersionText => $"v{Version}";
    /// <summary>
    /// Only the T separator is replaced here; unlike TimeText, a trailing Z is kept.
    /// </summary>
    public string CreatedAtText => CreatedAt.Replace("T", " ");
    /// <summary>
    /// An empty change list yields an empty string.
    /// </summary>
    public string ChangeText => string.Join("  ·  ", Changes.Select(item => item.Text));
}

public sealed class AdminTimelineChange
{
    public string Type { get; set; } = "feature";
    public string Text { get; set; } = "";
}

public sealed class AdminTimelineListData
{
    public int Total { get; set; }
    public List<AdminTimelineItem> List { get; set; } = new();
}

public sealed class AdminSlippageData
{
    public int Total { get; set; }
    public Dictionary<string, int> ByKind { get; set; } = new();
    public List<AdminSlippageUser> ByUser { get; set; } = new();
    public List<AdminSlippageSymbol> BySymbol { get; set; } = new();
    public List<AdminSlippageRecent> Recent { get; set; } = new();
}

public sealed class AdminSlippageUser
{
    public int UserId { get; set; }
    public string Username { get; set; } = "";
    /// <summary>
    /// Maps the lowercase JSON key explicitly onto the NickName property.
    /// </summary>
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public int Count { get; set; }
    public int Reject { get; set; }
    public int Warn { get; set; }
    public double AvgSlip { get; set; }
    public double MaxSlip { get; set; }
    /// <summary>
    /// The nickname wins unless it is null, empty or whitespace, in which case Username is shown.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(NickName) ? Username : NickName;
    public string Text => $"{DisplayName} · {Count} 次 · 平均 {Format.Percent(AvgSlip, 2)}";
}

public sealed class AdminSlippageSymbol
{
    public string Symbol { get; set; } = "";
    public int Count { get; set; }
    public double AvgSlip { get; set; }
    public string Text => $"{Format.Symbol(Symbol)} · {Count} 次 · 平均 {Format.Percent(AvgSlip, 2)}";
}

public sealed class AdminSlippageRecent
{
    public long Id { get; set; }
    public string Username { get; set; } = "";
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public string Symbol { get; set; } = "";
    public string Side { get; set; } = "";
    public double SlipPct { get; set; }
    public string Kind { get; set; } = "";
    public string CreatedAt { get; set; } = "";
    /// <summary>
    /// Any Side other than "buy", including an empty one, is labelled as a sell.
    /// </summary>
    public string Text => $"{Format.Symbol(Symbol)} · {(Side == "buy" ? "买入" : "卖出")} · {Format.Percent(SlipPct, 2)}";
}

public sealed class AdminPagedResult
{
    /// <summary>
    /// Carries only the total count of a paged response.
    /// </summary>
    public int Total { get; set; }
}
