using TalveRo.Models;

namespace TalveRo.Services;

/// <summary>
/// Account settings: the exchange API key and push config of the account the session acts for,
/// and the logged-in user's own profile.
/// </summary>
public sealed partial class ApiClient
{
    public Task<object> SaveApiKeyAsync(string apiKey, string apiSecret) => PutAsync<object>("/v1/user/api-key", new { api_key = apiKey, api_secret = apiSecret });
    public Task<ApiKeyData> GetApiKeyAsync() => GetAsync<ApiKeyData>("/v1/user/api-key");
    public Task<ApiKeyTestResult> TestApiKeyAsync() => PostAsync<ApiKeyTestResult>("/v1/user/api-key/test");
    public Task<object> UpdatePushConfigAsync(Dictionary<string, object?> config) => PutAsync<object>("/v1/user/push-config", config);
    public Task<PushConfigData> GetPushConfigAsync() => GetAsync<PushConfigData>("/v1/user/push-config");
    public Task<Dictionary<string, bool>> TestPushAsync(string channel) => PostAsync<Dictionary<string, bool>>("/v1/user/push-config/test", new { channel });
    public Task<ProfileData> GetProfileAsync() => GetAsync<ProfileData>("/v1/user/profile", userCall: false);
    public Task<ProfileUpdateResult> UpdateProfileAsync(string nickname, string? username, string? password) => PutAsync<ProfileUpdateResult>("/v1/user/profile", new { nickname, username, password }, userCall: false);
}
