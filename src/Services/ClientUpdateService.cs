using System.Diagnostics;
using System.IO.Compression;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using TalveRo.Models;

namespace SelneVo.Suki.Services;

/// <summary>
/// Downloads and stages a client release for ClientUpdateDownloadManager, starts a staged one,
/// and compares a release with the running version (the assembly's).
/// </summary>
public sealed class ClientUpdateService
{
    /// <summary>Stage folders live here, one per version.</summary>
    private static readonly string StageRoot = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelneVo", "updates");

    public static Version CurrentVersion { get; } = Normalize(typeof(App).Assembly.GetName().Version!);

    public static string CurrentVersionText => CurrentVersion.ToString(3);

    /// <summary>True when the release's version (any "-suffix" left out) is above the running one.</summary>
    public static bool IsNewer(ClientReleaseData? release)
        => release != null && Version.TryParse(release.Version.Split('-', '+')[0], out var version) && Normalize(version) > CurrentVersion;

    private static Version Normalize(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    public async Task<string> DownloadAndStageAsync(ClientReleaseData release, IProgress<double> progress, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(StageRoot);
        var archive = Path.Combine(StageRoot, release.Version + ".zip");
        var stage = Path.Combine(StageRoot, release.Version);
        await using (var file = File.Create(archive))
        {
            await App.Api.DownloadClientArchiveAsync(release.Version, file, progress, cancellationToken).ConfigureAwait(false);
        }
        await Task.Run(() =>
        {
            if (Directory.Exists(stage))
            {
                Directory.Delete(stage, true);
            }
            ZipFile.ExtractToDirectory(archive, stage);
            File.Delete(archive);
        }, cancellationToken).ConfigureAwait(false);
        return stage;
    }

    public void StartInstaller(string stagePath)
    {
        Process.Start(new ProcessStartInfo(Path.Combine(stagePath, "SelneVo.Suki.exe")) { WorkingDirectory = stagePath });
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }
}
