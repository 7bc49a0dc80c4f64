using TalveRo.Models;

namespace TalveRo.Services;

/// <summary>The update center's calls: release notes, the latest client release and its archive.</summary>
public sealed partial class ApiClient
{
    public Task<List<UpdateNote>> GetUpdateNotesAsync() => GetAsync<List<UpdateNote>>("/v1/client/update-notes", userCall: false);
    public Task<ClientReleaseData> GetLatestClientReleaseAsync() => GetAsync<ClientReleaseData>("/v1/client/releases/latest", userCall: false);

    /// <summary>Writes the archive of a release to destination, reporting 0-100 as it arrives.</summary>
    public async Task DownloadClientArchiveAsync(string version, Stream destination, IProgress<double> progress, CancellationToken cancellationToken)
    {
        using var request = CreateRequest(HttpMethod.Get, $"/v1/client/releases/{Uri.EscapeDataString(version)}/archive", null, false);
        HttpResponseMessage response;
        try
        {
            response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        }
        catch (HttpRequestException ex)
        {
            throw new ApiException("无法连接服务器：" + ex.Message);
        }
        using (response)
        {
            if (!response.IsSuccessStatusCode || response.Content.Headers.ContentType?.MediaType == "application/json")
            {
                await ReadEnvelopeAsync<object>(response, cancellationToken);
            }
            var total = response.Content.Headers.ContentLength ?? 0;
            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                received += read;
                if (total > 0)
                {
                    progress.Report(received * 100.0 / total);
                }
            }
        }
    }
}
