// Stand-in store: the risk alerts of each trading account (seed key user_alerts).
namespace StandIn;

public sealed partial class Store
{
    public List<UserAlertRec> UserAlerts { get; set; } = new();
}

public sealed class UserAlertRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Type { get; set; } = "";
    public string Level { get; set; } = "info";
    public string Title { get; set; } = "";
    public string TargetId { get; set; } = "";
    public string Detail { get; set; } = "";
    /// <summary>"unhandled" or "acked".</summary>
    public string Status { get; set; } = "unhandled";
    public string CreatedAt { get; set; } = "";
}
