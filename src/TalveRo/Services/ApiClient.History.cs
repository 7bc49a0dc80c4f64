using TalveRo.Models;

namespace TalveRo.Services;

public sealed partial class ApiClient
{
    public Task<HistoryData> GetHistoryAsync(int page, int pageSize, string? symbol = null, string? reason = null, string? dateFrom = null, string? dateTo = null)
        => GetAsync<HistoryData>("/v1/trading/history", Query(("page", page), ("page_size", pageSize), ("symbol", symbol), ("reason", reason), ("date_from", dateFrom), ("date_to", dateTo)));
}
