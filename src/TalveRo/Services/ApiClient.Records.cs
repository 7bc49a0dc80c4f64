using TalveRo.Models;

namespace TalveRo.Services;

public sealed partial class ApiClient
{
    public Task<FundFlowData> GetFundFlowAsync(int page = 1, int pageSize = 20, string? currency = null, string? category = null, string? direction = null, int days = 30)
        => GetAsync<FundFlowData>("/v1/fund-flow", Query(("page", page), ("page_size", pageSize), ("currency", currency), ("category", category), ("direction", direction), ("days", days)));
    public Task<LogsData> GetLogsAsync(int page = 1, int pageSize = 20) => GetAsync<LogsData>("/v1/logs", Query(("page", page), ("page_size", pageSize)));
    public Task<List<PendingCandidate>> GetCandidatesAsync() => GetAsync<List<PendingCandidate>>("/v1/candidates");
}
