/*
 * Carries the admin views of licence payments: order lists with an optional summary, the event
 * trail of order status changes, chain transactions and the payment watcher's state. Amounts,
 * hashes and times stay as the strings received. The order item turns its raw status and result
 * fields into display text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SelneVo.Suki.Models;

public sealed class AdminLicensePaymentListData
{
    public List<AdminLicensePaymentItem> List { get; set; } = new();
    public int Total { get; set; }
    /// <summary>
    /// This may be null when the response carries no summary, so readers must check it before use.
    /// </summary>
    public AdminLicensePaymentSummary? Summary { get; set; }
}

public sealed class AdminLicensePaymentSummary
{
    public int TodayCount { get; set; }
    public string TodayAmount { get; set; } = "0";
    public int Pending { get; set; }
    public int Expired { get; set; }
    public int Review { get; set; }
}

public sealed class AdminLicensePaymentItem
{
    public long Id { get; set; }
    public string OrderNo { get; set; } = "";
    public string BuyerUsername { get; set; } = "";
    public string BuyerNickname { get; set; } = "";
    public string TargetUsername { get; set; } = "";
    public string TargetNickname { get; set; } = "";
    public string UserText
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(BuyerUsername))
            {
                return string.IsNullOrWhiteSpace(BuyerNickname) ? BuyerUsername : BuyerNickname + " / @" + BuyerUsername;
            }
            return "—";
        }
    }
    public string PlanName { get; set; } = "";
    public string PayableAmount { get; set; } = "";
    public string Status { get; set; } = "";
    /// <summary>
    /// Unlisted or empty statuses map to the unknown label rather than failing.
    /// </summary>
    public string StatusText => Status switch
    {
        "pending" => "待支付",
        "grace" => "延迟到账监控",
        "confirming" => "确认中",
        "applied" => "已续期",
        "expired" => "已过期",
        "review" => "人工复核",
        _ => "未知",
    };
    public string TxHash { get; set; } = "";
    public string CreatedAt { get; set; } = "";
    public bool AppliedPermanent { get; set; }
    public string ResultExpireAt { get; set; } = "";
    /// <summary>
    /// A permanent result takes precedence over any expiry time. Otherwise the expiry time is
    /// shown, or a not-yet-effective label when it is blank.
    /// </summary>
    public string ResultText
    {
        get
        {
            if (AppliedPermanent)
            {
                return "永久有效";
            }
            return !string.IsNullOrWhiteSpace(ResultExpireAt) ? ResultExpireAt : "尚未生效";
        }
    }
}

public sealed class AdminLicensePaymentEventListData
{
    public List<AdminLicensePaymentEventItem> List { get; set; } = new();
    public int Total { get; set; }
}

/// <summary>
/// Each event records an order's status before and after a step. OrderId is nullable, so an event
/// may be tied to no order.
/// </summary>
public sealed class AdminLicensePaymentEventItem
{
    public long Id { get; set; }
    public long? OrderId { get; set; }
    public string EventType { get; set; } = "";
    public string StatusBefore { get; set; } = "";
    public string StatusAfter { get; set; } = "";
    public string Message { get; set; } = "";
    public string TxHash { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

public sealed class AdminLicenseChainTransactionListData
{
    public List<AdminLicenseChainTransactionItem> List { get; set; } = new();
    public int Total { get; set; }
}

public sealed class AdminLicenseChainTransactionItem
{
    public long Id { get; set; }
    public string TxHash { get; set; } = "";
    public string FromAddress { get; set; } = "";
    public string Amount { get; set; } = "";
    public string BlockTimestamp { get; set; } = "";
    public string Status { get; set; } = "";
    public int Confirmations { get; set; }
}

/// <summary>
/// Status, LastScan and Error are text as received, with empty strings as their defaults.
/// </summary>
public sealed class AdminLicensePaymentWatcherData
{
    public bool Enabled { get; set; }
    public int PendingOrders { get; set; }
    public string WalletAddress { get; set; } = "";
    public string Status { get; set; } = "";
    public string LastScan { get; set; } = "";
    public string Error { get; set; } = "";
}
