using TalveRo.Models;

namespace TalveRo.Services;

/// <summary>The licence of the logged-in user: plans, payment orders and renewal by code.</summary>
public sealed partial class ApiClient
{
    public Task<LicensePlanListData> GetLicensePlansAsync() => GetAsync<LicensePlanListData>("/v1/license/plans", userCall: false);
    public Task<LicensePaymentOrderItem> CreateLicenseOrderAsync(string planCode) => PostAsync<LicensePaymentOrderItem>("/v1/license/orders", new { plan_code = planCode }, userCall: false);
    public Task<LicensePaymentOrderItem> GetLicenseOrderAsync(string orderNo) => GetAsync<LicensePaymentOrderItem>($"/v1/license/orders/{Uri.EscapeDataString(orderNo)}", userCall: false);
    public Task<LicenseRenewResult> RenewLicenseAsync(string code) => PostAsync<LicenseRenewResult>("/v1/license/renew", new { code }, userCall: false);
}
