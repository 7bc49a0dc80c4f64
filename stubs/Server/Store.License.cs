// Stand-in for the trading service's HTTP API: licence plans and payment orders.
using System.Globalization;

namespace StandIn;

public sealed partial class Store
{
    public List<LicensePlanRec> LicensePlans { get; set; } = new();
    public List<LicenseOrderRec> LicenseOrders { get; set; } = new();
    /// <summary>The one fixed address that every order is paid to.</summary>
    public string LicenseDepositAddress { get; set; } = "";

    /// <summary>
    /// Marks an order paid and applies its plan to the user's licence. Only tests call this: the
    /// stand-in never sees a payment, so on its own an order stays pending until it expires.
    /// </summary>
    public void MarkOrderPaid(string orderNo)
    {
        var order = LicenseOrders.First(o => o.OrderNo == orderNo);
        var plan = LicensePlans.First(p => p.Code == order.PlanCode);
        var user = FindUser(order.UserId)!;
        var from = DateTime.TryParse(user.ExpireAt, CultureInfo.InvariantCulture, out var at) && at > DateTime.Now ? at : DateTime.Now;
        user.ExpireAt = plan.DurationDays is int days ? from.AddDays(days).ToString("yyyy-MM-ddTHH:mm:ss") : "";
        order.Status = "applied";
        order.AppliedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        order.ResultExpireAt = user.ExpireAt;
        order.AppliedDays = plan.DurationDays;
        order.AppliedPermanent = plan.DurationDays == null;
    }
}

public sealed class LicensePlanRec
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string Price { get; set; } = "0.00";
    /// <summary>Null is permanent.</summary>
    public int? DurationDays { get; set; }
    public bool Enabled { get; set; } = true;
    public string DisabledReason { get; set; } = "";
}

/// <summary>A payment order, written as the reply as it stands.</summary>
public sealed class LicenseOrderRec
{
    public int Id { get; set; }
    public string OrderNo { get; set; } = "";
    public int UserId { get; set; }
    /// <summary>The account the licence is for, when not the buyer.</summary>
    public int? TargetUserId { get; set; }
    public string PlanCode { get; set; } = "";
    public string PlanName { get; set; } = "";
    public string PayableAmount { get; set; } = "";
    public string DepositAddress { get; set; } = "";
    public string Chain { get; set; } = "TRC20";
    /// <summary>pending, then expired when its time runs out; applied only through MarkOrderPaid.</summary>
    public string Status { get; set; } = "pending";
    public string ExpiresAt { get; set; } = "";
    public string CreatedAt { get; set; } = "";
    public string AppliedAt { get; set; } = "";
    public string TxHash { get; set; } = "";
    public string? ResultExpireAt { get; set; }
    public int? AppliedDays { get; set; }
    public bool AppliedPermanent { get; set; }

    public string QrPayload => $"tron:{DepositAddress}?amount={PayableAmount}";
    /// <summary>The status as of now: a pending order whose time has run out is expired.</summary>
    public string State => Status == "pending" && RemainingSeconds == 0 ? "expired" : Status;
    public int RemainingSeconds => Math.Max(0, (int)(DateTime.Parse(ExpiresAt, CultureInfo.InvariantCulture) - DateTime.Now).TotalSeconds);
}
