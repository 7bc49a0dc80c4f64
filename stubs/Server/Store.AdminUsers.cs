// Stand-in store: what the admin user pages read of each user, and the invite codes.
namespace StandIn;

public sealed partial class Store
{
    public List<InviteCodeRec> InviteCodes { get; set; } = new();
}

public sealed class InviteCodeRec
{
    public string Code { get; set; } = "";
    /// <summary>The user the code is bound to; null while unused.</summary>
    public int? UsedBy { get; set; }
}

public sealed partial class UserRec
{
    public string? LastLoginAt { get; set; }
    /// <summary>Trading parameters by their snake_case names.</summary>
    public Dictionary<string, double> Config { get; set; } = new();
    public ApiKeyRec ApiKey { get; set; } = new();
    public PushRec Push { get; set; } = new();

    public bool IsExpired => ExpireAt != "" && DateTime.Parse(ExpireAt) < DateTime.Now;

    /// <summary>Days left of the licence, a started day counted whole (negative once expired); null when permanent.</summary>
    public int? DaysLeft => ExpireAt == "" ? null : (DateTime.Parse(ExpireAt) - DateTime.Now).TotalDays is var d && d >= 0 ? (int)Math.Ceiling(d) : (int)Math.Floor(d);
}

public sealed record ApiKeyRec(bool Locked = false, string? LockedReason = null);

public sealed record PushRec(string AdminId = "", string ChannelId = "");
