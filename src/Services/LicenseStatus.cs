/*
 * Turns a license expiry string into a status record with flags, a day count and display text. A
 * blank string means permanent, an unparsable one gives an unknown-expiry status, and a parsed
 * date is compared with the current time.
 */
using System;
using System.Globalization;

namespace SelneVo.Suki.Services;

public sealed record LicenseStatus(
    bool IsPermanent,
    bool IsExpired,
    bool IsExpiringSoon,
    int DaysLeft,
    string ExpireAtText,
    string RemainingText)
{
    public static LicenseStatus From(string expireAt)
    {
        if (string.IsNullOrWhiteSpace(expireAt))
        {
            return new LicenseStatus(
                IsPermanent: true,
                IsExpired: false,
                IsExpiringSoon: false,
                DaysLeft: int.MaxValue,
                ExpireAtText: "永久有效",
                RemainingText: "永久有效");
        }

        // Parsing uses the invariant culture, and a string with no offset is read as local time.
        if (!DateTimeOffset.TryParse(
                expireAt,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal,
                out var expireDate))
        {
            // The raw input is kept as the display text, with zero days and no flags set.
            return new LicenseStatus(false, false, false, 0, expireAt, "到期时间未知");
        }

        var diff = expireDate - DateTimeOffset.Now;
        // Ceiling counts a partial day as a whole one, so 2.1 days left becomes 3.
        var daysLeft = (int)Math.Ceiling(diff.TotalDays);
        var isExpired = diff <= TimeSpan.Zero;
        // Up to seven days counts as soon, so 6.2 days (rounded to 7) qualifies but 7.1 days
        // (rounded to 8) does not.
        var isExpiringSoon = !isExpired && daysLeft <= 7;

        return new LicenseStatus(
            IsPermanent: false,
            IsExpired: isExpired,
            IsExpiringSoon: isExpiringSoon,
            DaysLeft: Math.Max(0, daysLeft),
            ExpireAtText: expireDate.LocalDateTime.ToString("yyyy-MM-dd HH:mm"),
            RemainingText: isExpired ? "已过期" : $"剩余 {Math.Max(0, daysLeft)} 天");
    }
}
