/*
 * Models an account's licence expiry as received and derives a remaining-days text, a three-way
 * status and flags a view can bind to.
 */
using System.Text.Json.Serialization;

namespace SelneVo.Suki.Models;

public sealed class AdminExpiryItem
{
    public int Id { get; set; }
    public string Username { get; set; } = "";
    [JsonPropertyName("nickname")]
    public string NickName { get; set; } = "";
    public string DisplayName => !string.IsNullOrWhiteSpace(NickName) ? NickName : Username;
    public string Role { get; set; } = "";
    public bool Enabled { get; set; }
    public int? ParentUserId { get; set; }
    public int DaysLeft { get; set; }
    public bool Expired { get; set; }
    public string ExpireAt { get; set; } = "";

    /// <summary>
    /// For expired accounts DaysLeft is shown unsigned, so -3 becomes the expired label with 3
    /// days.
    /// </summary>
    public string RemainingText => Expired ? $"已过期 {System.Math.Abs(DaysLeft)} 天" : $"{DaysLeft} 天";
    /// <summary>
    /// A non-expired account with 7 or fewer days left, including 0 or a negative count, counts as
    /// soon-expiring, while 8 shows as valid. IsSoon applies the same test.
    /// </summary>
    public string StatusText => Expired ? "已过期" : (DaysLeft <= 7 ? "即将到期" : "有效");
    public bool IsExpired => Expired;
    public bool IsSoon => !Expired && DaysLeft <= 7;
}
