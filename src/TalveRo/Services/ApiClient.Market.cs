using TalveRo.Models;

namespace TalveRo.Services;

public sealed partial class ApiClient
{
    public Task<TradingCalendarData> GetTradeCalendarAsync(int year, int month) => GetAsync<TradingCalendarData>("/v1/trade-calendar", Query(("year", year), ("month", month)));
}
