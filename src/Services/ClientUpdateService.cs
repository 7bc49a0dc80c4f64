using TalveRo.Models;

namespace SelneVo.Suki.Services;

/// <summary>
/// Downloads and stages a client release for ClientUpdateDownloadManager, and starts a staged
/// one. The download itself comes with the update-center issue.
/// </summary>
public sealed class ClientUpdateService
{
    public Task<string> DownloadAndStageAsync(ClientReleaseData release, IProgress<double> progress, CancellationToken cancellationToken)
        => throw new NotSupportedException("客户端更新尚未接入");

    public void StartInstaller(string stagePath)
        => throw new NotSupportedException("客户端更新尚未接入");
}
