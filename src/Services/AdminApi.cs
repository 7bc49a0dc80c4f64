/*
 * Wraps the backend's admin endpoints so that each operation is one typed method with a fixed
 * path, handed to the injected ApiClient's admin GET, POST, PUT, DELETE, download or upload call.
 * Optional filters pass through Query, which drops null or blank values, so only the parameters a
 * caller supplies reach the query string. Most methods are one-line forwards.
 * CreateChannelPostAsync is the exception: it assembles a multipart form with image files before
 * uploading. The small classes at the end are the response shapes for calls that return more than
 * an untyped object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TalveRo.Services;
using SelneVo.Suki.Models;

namespace SelneVo.Suki.Services;

public sealed class AdminApi
{
    /// <summary>
    /// All requests go through this client, and AdminApi keeps no state of its own between calls.
    /// </summary>
    private readonly ApiClient _api;
    public AdminApi(ApiClient api) { _api = api; }

    public Task<AdminOverviewStats> GetOverviewStatsAsync() => _api.AdminGetAsync<AdminOverviewStats>("/v1/admin/overview-stats");
    public Task<AdminSystemStatus> GetSystemStatusAsync() => _api.AdminGetAsync<AdminSystemStatus>("/v1/admin/system-status");
    public Task<AdminTodayTrades> GetTodayTradesAsync() => _api.AdminGetAsync<AdminTodayTrades>("/v1/admin/today-trades");
    /// <summary>
    /// Page and page size are ints, so they always reach the query, while status and level are sent
    /// only when they are not blank; for example, GetAlertsAsync(2) yields page=2 and page_size=20
    /// alone.
    /// </summary>
    public Task<AdminAlertListData> GetAlertsAsync(int page = 1, int pageSize = 20, string? status = null, string? level = null)
        => _api.AdminGetAsync<AdminAlertListData>("/v1/admin/alerts", Query(("page", page), ("page_size", pageSize), ("status", status), ("level", level)));
    /// <summary>
    /// The alert id goes straight into the path because an int needs no escaping, unlike the
    /// invite-code string routes further down.
    /// </summary>
    public Task<object> AckAlertAsync(int id) => _api.AdminPostAsync<object>($"/v1/admin/alerts/{id}/ack");
    public Task<object> ResolveAlertAsync(int id) => _api.AdminPostAsync<object>($"/v1/admin/alerts/{id}/resolve");
    /// <summary>
    /// The two bools become a string or null so that Query drops the false case: parentOnly true
    /// adds filter_mode=parent_only, and includeCount false omits include_count instead of sending
    /// false. This endpoint uses the key size, not the page_size used by alerts and positions.
    /// </summary>
    public Task<AdminUserListData> GetUsersAsync(int page = 1, int size = 20, string? keyword = null, string? role = null, string? enabled = null, bool parentOnly = true, bool includeCount = false)
        => _api.AdminGetAsync<AdminUserListData>("/v1/admin/users", Query(("page", page), ("size", size), ("keyword", keyword), ("role", role), ("enabled", enabled), ("filter_mode", parentOnly ? "parent_only" : null), ("include_count", includeCount ? "true" : null)));
    /// <summary>
    /// The payload object is handed on as is, so its field names come from the caller's object and
    /// the client's serialization.
    /// </summary>
    public Task<AdminCreateUserResult> CreateUserAsync(object payload) => _api.AdminPostAsync<AdminCreateUserResult>("/v1/admin/users", payload);
    public Task<object> UpdateUserAsync(int id, object payload) => _api.AdminPutAsync<object>($"/v1/admin/users/{id}", payload);
    public Task<object> DeleteUserAsync(int id) => _api.AdminDeleteAsync<object>($"/v1/admin/users/{id}");
    public Task<AdminPasswordResult> ResetPasswordAsync(int id) => _api.AdminPostAsync<AdminPasswordResult>($"/v1/admin/users/{id}/reset-password");
    /// <summary>
    /// The anonymous object produces a body with a single code member.
    /// </summary>
    public Task<object> BindInviteAsync(int id, string code) => _api.AdminPostAsync<object>($"/v1/admin/users/{id}/bind-invite", new { code });
    public Task<AdminUserDetailData> GetUserDetailAsync(int id) => _api.AdminGetAsync<AdminUserDetailData>($"/v1/admin/users/{id}/detail");
    public Task<AdminSubAccountListData> GetSubAccountsAsync(int id) => _api.AdminGetAsync<AdminSubAccountListData>($"/v1/admin/users/{id}/sub-accounts");
    /// <summary>
    /// Unlike the other flags, include_admin is always sent, as "true" or "false". sortBy and order
    /// have defaults, but passing null for either drops that key through Query.
    /// </summary>
    public Task<AdminPositionListData> GetPositionsAsync(int page = 1, int pageSize = 30, string? userId = null, string? symbol = null, bool includeAdmin = false, string? sortBy = "unrealized_profit", string? order = "desc")
        => _api.AdminGetAsync<AdminPositionListData>("/v1/admin/positions", Query(("page", page), ("page_size", pageSize), ("user_id", userId), ("symbol", symbol), ("include_admin", includeAdmin ? "true" : "false"), ("sort_by", sortBy), ("order", order)));
    public Task<List<AdminSecondCandidateItem>> GetSecondCandidatesAsync()
        => _api.AdminGetAsync<List<AdminSecondCandidateItem>>("/v1/admin/second-candidates");
    public Task<object> ClosePositionAsync(int id) => _api.AdminPostAsync<object>($"/v1/admin/positions/{id}/close");
    public Task<object> CleanupGhostPositionAsync(int id) => _api.AdminPostAsync<object>($"/v1/admin/positions/{id}/cleanup-ghost");
    /// <summary>
    /// The date strings are passed through exactly as given, with no parsing or formatting here.
    /// </summary>
    public Task<AdminTradeListData> GetTradesAsync(int page = 1, int pageSize = 50, string? userId = null, string? symbol = null, string? side = null, string? reason = null, string? dateFrom = null, string? dateTo = null)
        => _api.AdminGetAsync<AdminTradeListData>("/v1/admin/trades", Query(("page", page), ("page_size", pageSize), ("user_id", userId), ("symbol", symbol), ("side", side), ("reason", reason), ("date_from", dateFrom), ("date_to", dateTo)));
    public Task<AdminTradeCalendarData> GetTradeCalendarAsync(int year, int month)
        => _api.AdminGetAsync<AdminTradeCalendarData>("/v1/admin/trade-calendar", Query(("year", year), ("month", month)));
    /// <summary>
    /// Takes the same filters as GetTradesAsync minus paging and returns the raw response bytes
    /// instead of a parsed object.
    /// </summary>
    public Task<byte[]> ExportTradesAsync(string? userId = null, string? symbol = null, string? side = null, string? reason = null, string? dateFrom = null, string? dateTo = null)
        => _api.AdminDownloadAsync("/v1/admin/trades/export", Query(("user_id", userId), ("symbol", symbol), ("side", side), ("reason", reason), ("date_from", dateFrom), ("date_to", dateTo)));
    public Task<AdminInviteCodeListData> GetInviteCodesAsync(int page = 1, int size = 100)
        => _api.AdminGetAsync<AdminInviteCodeListData>("/v1/admin/invite-codes", Query(("page", page), ("size", size)));
    public Task<List<string>> CreateInviteCodesAsync(object payload)
        => _api.AdminPostAsync<List<string>>("/v1/admin/invite-codes", payload);
    /// <summary>
    /// Invite codes are free strings, so each is escaped with Uri.EscapeDataString before being
    /// joined to the path; a code such as "a/b" becomes "a%2Fb" and stays a single path segment.
    /// </summary>
    public Task<object> UpdateInviteCodeAsync(string code, object payload)
        => _api.AdminPutAsync<object>("/v1/admin/invite-codes/" + Uri.EscapeDataString(code), payload);
    public Task<object> DeleteInviteCodeAsync(string code)
        => _api.AdminDeleteAsync<object>("/v1/admin/invite-codes/" + Uri.EscapeDataString(code));
    public Task<List<AdminExpiryItem>> GetExpiryListAsync() => _api.AdminGetAsync<List<AdminExpiryItem>>("/v1/admin/expiry-list");
    /// <summary>
    /// Only the license calls accept a cancellation token, which they forward to the client.
    /// </summary>
    public Task<AdminLicensePaymentListData> GetLicensePaymentsAsync(int page = 1, int pageSize = 100, string? status = null, System.Threading.CancellationToken cancellationToken = default)
        => _api.AdminGetAsync<AdminLicensePaymentListData>("/v1/admin/license-payment-orders", Query(("page", page), ("page_size", pageSize), ("status", status)), cancellationToken);
    /// <summary>
    /// Paging is fixed to page 1 with 100 items, so callers cannot reach further events.
    /// </summary>
    public Task<AdminLicensePaymentEventListData> GetLicensePaymentEventsAsync(System.Threading.CancellationToken cancellationToken = default)
        => _api.AdminGetAsync<AdminLicensePaymentEventListData>("/v1/admin/license-payment-events", Query(("page", 1), ("page_size", 100)), cancellationToken);
    /// <summary>
    /// The status filter is hard-wired to unmatched, so this asks for the first 100 unmatched chain
    /// transactions.
    /// </summary>
    public Task<AdminLicenseChainTransactionListData> GetUnmatchedLicenseTransactionsAsync(System.Threading.CancellationToken cancellationToken = default)
        => _api.AdminGetAsync<AdminLicenseChainTransactionListData>("/v1/admin/license-chain-transactions", Query(("page", 1), ("page_size", 100), ("status", "unmatched")), cancellationToken);
    /// <summary>
    /// No query is built; the named argument skips the query parameter and passes only the token.
    /// </summary>
    public Task<AdminLicensePaymentWatcherData> GetLicensePaymentWatcherAsync(System.Threading.CancellationToken cancellationToken = default)
        => _api.AdminGetAsync<AdminLicensePaymentWatcherData>("/v1/admin/license-payment-watcher", cancellationToken: cancellationToken);
    /// <summary>
    /// The keyword is sent under the short key q rather than keyword.
    /// </summary>
    public Task<AdminLogListData> GetLogsAsync(int page = 1, int pageSize = 50, string? userId = null, string? action = null, string? level = null, string? symbol = null, string? keyword = null, string? dateFrom = null, string? dateTo = null)
        => _api.AdminGetAsync<AdminLogListData>("/v1/admin/logs", Query(("page", page), ("page_size", pageSize), ("user_id", userId), ("action", action), ("level", level), ("symbol", symbol), ("q", keyword), ("date_from", dateFrom), ("date_to", dateTo)));
    public Task<AdminAuditListData> GetAuditLogsAsync(int page = 1, int size = 20)
        => _api.AdminGetAsync<AdminAuditListData>("/v1/admin/audit-logs", Query(("page", page), ("size", size)));
    public Task<AdminSlippageData> GetSlippageAsync() => _api.AdminGetAsync<AdminSlippageData>("/v1/admin/slippage-stats");
    public Task<AdminGlobalConfigData> GetGlobalConfigAsync() => _api.AdminGetAsync<AdminGlobalConfigData>("/v1/admin/global-config");
    /// <summary>
    /// The whole dictionary becomes the request body, with string keys and string values.
    /// </summary>
    public Task<object> UpdateGlobalConfigAsync(Dictionary<string, string> payload) => _api.AdminPutAsync<object>("/v1/admin/global-config", payload);
    public Task<EmergencyStopData> GetEmergencyStopAsync() => _api.AdminGetAsync<EmergencyStopData>("/v1/admin/emergency-stop");
    /// <summary>
    /// The reply is read as EmergencyStopData, the same shape GetEmergencyStopAsync returns.
    /// </summary>
    public Task<EmergencyStopData> SetEmergencyStopAsync(bool enabled) => _api.AdminPostAsync<EmergencyStopData>("/v1/admin/emergency-stop", new { enabled });
    public Task<AdminBotConfigData> GetBotConfigAsync() => _api.AdminGetAsync<AdminBotConfigData>("/v1/admin/bot-config");
    public Task<object> UpdateBotConfigAsync(object payload) => _api.AdminPutAsync<object>("/v1/admin/bot-config", payload);
    public Task<BotTestData> TestBotAsync() => _api.AdminPostAsync<BotTestData>("/v1/admin/bot-config/test");
    public Task<BotChannelTestData> TestBotChannelAsync() => _api.AdminPostAsync<BotChannelTestData>("/v1/admin/bot-config/channel-test");
    public Task<object> PublishBotChannelNoticeAsync(string message) => _api.AdminPostAsync<object>("/v1/admin/bot-config/channel-notice", new { message });
    public Task<List<AdminChannelPostData>> GetChannelPostsAsync() => _api.AdminGetAsync<List<AdminChannelPostData>>("/v1/admin/channel-posts");
    /// <summary>
    /// Builds a multipart form and hands it to the upload call, whose request disposes the content and
    /// the file streams it wraps. Every path is opened immediately, so a missing or locked file
    /// disposes the streams opened so far and throws before any request is sent.
    /// </summary>
    public Task<AdminChannelPostCreateResult> CreateChannelPostAsync(string title, string caption, DateTimeOffset? scheduledAt, bool autoPin, bool sendNow, string repeatType, IReadOnlyList<string> imagePaths)
    {
        // Text fields are added first. Bools are spelled as lowercase "true"/"false" rather than
        // bool.ToString()'s "True"/"False".
        var content = new MultipartFormDataContent();
        content.Add(new StringContent(title), "title");
        content.Add(new StringContent(caption), "caption");
        content.Add(new StringContent(autoPin ? "true" : "false"), "auto_pin");
        content.Add(new StringContent(sendNow ? "true" : "false"), "send_now");
        content.Add(new StringContent(repeatType), "repeat_type");
        // scheduled_at is left out when null. Otherwise it is converted to UTC and written in
        // round-trip ISO 8601 form, so a time at offset +08:00 is sent as a Z time eight hours
        // earlier.
        if (scheduledAt.HasValue)
            content.Add(new StringContent(scheduledAt.Value.ToUniversalTime().ToString("O")), "scheduled_at");
        try
        {
            // Each file becomes its own part under the repeated field name images, and only the
            // file name is sent, not its directory. An empty list yields a form with no image
            // parts.
            foreach (var path in imagePaths)
            {
                var stream = new StreamContent(File.OpenRead(path));
                // The content type comes from the lowercased extension, so .PNG maps to image/png.
                // Any extension not listed, including .gif or no extension, falls back to
                // image/jpeg.
                stream.Headers.ContentType = new MediaTypeHeaderValue(Path.GetExtension(path).ToLowerInvariant() switch
                {
                    ".png" => "image/png",
                    ".webp" => "image/webp",
                    _ => "image/jpeg",
                });
                content.Add(stream, "images", Path.GetFileName(path));
            }
        }
        catch
        {
            // Disposing the form disposes the parts already added, which closes the files opened
            // in earlier iterations before the exception is rethrown unchanged.
            content.Dispose();
            throw;
        }
        return _api.AdminUploadAsync<AdminChannelPostCreateResult>("/v1/admin/channel-posts", content);
    }
    public Task<AdminChannelPostSendResult> SendChannelPostAsync(int id) => _api.AdminPostAsync<AdminChannelPostSendResult>($"/v1/admin/channel-posts/{id}/send");
    /// <summary>
    /// This route builds its query by hand in the path instead of using Query, so delete_telegram
    /// is always present.
    /// </summary>
    public Task<object> DeleteChannelPostAsync(int id, bool deleteTelegram = false) => _api.AdminDeleteAsync<object>($"/v1/admin/channel-posts/{id}?delete_telegram={(deleteTelegram ? "true" : "false")}");
    public Task<object> ReloadBotAsync() => _api.AdminPostAsync<object>("/v1/admin/bot-config/reload");
    /// <summary>
    /// category is the only optional filter here; with the defaults, the query is just page=1 and
    /// page_size=20.
    /// </summary>
    public Task<AdminTimelineListData> GetTimelineAsync(int page = 1, int pageSize = 20, string? category = null) => _api.AdminGetAsync<AdminTimelineListData>("/v1/admin/timeline", Query(("page", page), ("page_size", pageSize), ("category", category)));
    public Task<TimelineCreateResult> CreateTimelineAsync(object payload) => _api.AdminPostAsync<TimelineCreateResult>("/v1/admin/timeline", payload);
    public Task<object> UpdateTimelineAsync(int id, object payload) => _api.AdminPutAsync<object>($"/v1/admin/timeline/{id}", payload);
    public Task<object> DeleteTimelineAsync(int id) => _api.AdminDeleteAsync<object>($"/v1/admin/timeline/{id}");

    /// <summary>
    /// Keeps a pair only when its value is non-null and its ToString is not blank: (page, 1) stays
    /// as "1", while (status, null) and (keyword, "  ") are dropped. ToDictionary throws on a
    /// repeated key, so each call site must list every key only once.
    /// </summary>
    private static Dictionary<string, string> Query(params (string Key, object? Value)[] values) => values.Where(item => item.Value != null && !string.IsNullOrWhiteSpace(item.Value.ToString())).ToDictionary(item => item.Key, item => item.Value!.ToString()!);
}

/// <summary>
/// In these response shapes, string and list members start as an empty string or empty list rather
/// than null.
/// </summary>
public sealed class AdminPasswordResult { public string Password { get; set; } = ""; }
public sealed class AdminCreateUserResult { public int Id { get; set; } public string Username { get; set; } = ""; public string Password { get; set; } = ""; }
public sealed class EmergencyStopData { public bool Enabled { get; set; } }
public sealed class BotTestData { public long Id { get; set; } public string Username { get; set; } = ""; public string FirstName { get; set; } = ""; }
public sealed class BotChannelTestData { public long MessageId { get; set; } }
/// <summary>
/// MessageIds is a list of longs, matching the long MessageId in BotChannelTestData.
/// </summary>
public sealed class AdminChannelPostCreateResult { public int Id { get; set; } public List<long> MessageIds { get; set; } = []; }
public sealed class AdminChannelPostSendResult { public List<long> MessageIds { get; set; } = []; }
public sealed class TimelineCreateResult { public int Id { get; set; } }
