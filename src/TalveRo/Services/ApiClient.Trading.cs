using TalveRo.Models;

namespace TalveRo.Services;

/// <summary>Dashboard and positions of the account that the session selects.</summary>
public sealed partial class ApiClient
{
    public Task<DashboardData> GetDashboardAsync() => GetAsync<DashboardData>("/v1/dashboard");
    public Task<List<Holding>> GetHoldingsAsync() => GetAsync<List<Holding>>("/v1/positions");
    public Task<object> ClosePositionAsync(int id) => PostAsync<object>($"/v1/positions/{id}/close");
}
