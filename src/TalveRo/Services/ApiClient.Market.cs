using TalveRo.Models;

namespace TalveRo.Services;

public sealed partial class ApiClient
{
    public Task<TradingCalendarData> GetTradeCalendarAsync(int year, int month) => GetAsync<TradingCalendarData>("/v1/trade-calendar", Query(("year", year), ("month", month)));
    public Task<RealtimeScannerData> GetScannerAsync() => GetAsync<RealtimeScannerData>("/v1/scanner");
    public Task<KlineData> GetKlinesAsync(string symbol) => GetAsync<KlineData>("/v1/klines", Query(("symbol", symbol)));
    public Task<AccountOverviewData> GetAccountOverviewAsync() => GetAsync<AccountOverviewData>("/v1/accounts/overview");
}
