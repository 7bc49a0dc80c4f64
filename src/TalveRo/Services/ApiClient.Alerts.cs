using TalveRo.Models;

namespace TalveRo.Services;

/// <summary>The risk alerts of the account the session acts for.</summary>
public sealed partial class ApiClient
{
    public Task<AlertsData> GetAlertsAsync(string? status) => GetAsync<AlertsData>("/v1/user/alerts", Query(("status", status)));
    public Task<object> AckAlertAsync(int id) => PostAsync<object>($"/v1/user/alerts/{id}/ack");
}
