/*
 * Runs a background download of a client update and remembers the staged result, so callers can
 * start a download, follow its progress and later launch the installer. Every mutable field is
 * guarded by _gate. StartDownloadAsync sets up the state and starts DownloadCoreAsync, which
 * reports progress and then marks the release as ready or failed. Results are tied to a release
 * version, so an outcome for a version that is no longer current changes nothing. Events fire
 * after the lock is released and each carries a fresh State snapshot.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TalveRo.Models;

namespace SelneVo.Suki.Services;

public sealed class ClientUpdateDownloadManager
{
    private readonly ClientUpdateService _service;
    /// <summary>
    /// This is the staging routine: the service's DownloadAndStageAsync in normal use, or a
    /// delegate passed to the internal constructor. It returns the path of the staging directory.
    /// </summary>
    private readonly Func<ClientReleaseData, IProgress<double>, CancellationToken, Task<string>> _download;
    private readonly object _gate = new();
    /// <summary>
    /// _release is the version the current state belongs to, and every completion checks it before
    /// writing.
    /// </summary>
    private Task? _activeTask;
    private ClientReleaseData? _release;
    private string? _stagePath;
    private bool _isDownloading;
    private bool _isReady;
    private double _progress;
    private string _status = "";
    private string? _error;

    public ClientUpdateDownloadManager()
    {
        _service = new ClientUpdateService();
        _download = _service.DownloadAndStageAsync;
    }

    internal ClientUpdateDownloadManager(
        Func<ClientReleaseData, IProgress<double>, CancellationToken, Task<string>> download,
        ClientUpdateService service)
    {
        _download = download;
        _service = service;
    }

    public event EventHandler<ClientUpdateDownloadState>? StateChanged;
    public event EventHandler<ClientUpdateDownloadState>? DownloadCompleted;
    public event EventHandler<ClientUpdateDownloadState>? DownloadFailed;

    public ClientUpdateDownloadState State
    {
        get
        {
            lock (_gate) return CreateState();
        }
    }

    public bool IsReadyFor(ClientReleaseData release)
    {
        lock (_gate)
        {
            return _isReady
                && SameVersion(_release, release)
                && !string.IsNullOrWhiteSpace(_stagePath)
                && Directory.Exists(_stagePath);
        }
    }

    public Task StartDownloadAsync(ClientReleaseData release)
    {
        Task task;
        bool completedExisting = false;
        lock (_gate)
        {
            // A second request for the version already downloading shares the running task instead
            // of starting another.
            if (_isDownloading && _activeTask is { IsCompleted: false } active && SameVersion(_release, release))
                return active;
            // A staged copy of the same version whose directory still exists completes at once and
            // raises DownloadCompleted again, without downloading.
            if (IsReadyForLocked(release))
            {
                completedExisting = true;
                task = Task.CompletedTask;
            }
            else
            {
                // Any other case, including a different version while one is still running, resets
                // the state and starts a new download; the older task's late results are then
                // ignored by its version checks.
                _release = release;
                _stagePath = null;
                _isDownloading = true;
                _isReady = false;
                _progress = 0;
                _error = null;
                _status = "正在后台下载更新包...";
                _activeTask = DownloadCoreAsync(release);
                task = _activeTask;
            }
        }
        // Events are raised outside the lock, so handlers never run while _gate is held.
        RaiseStateChanged();
        if (completedExisting)
            RaiseDownloadCompleted();
        return task;
    }

    public void LaunchReadyUpdate()
    {
        string stagePath;
        lock (_gate)
        {
            if (!_isReady || string.IsNullOrWhiteSpace(_stagePath))
                throw new InvalidOperationException("更新包尚未下载完成。");
            stagePath = _stagePath;
        }
        // The staged directory must contain the client executable; if it is missing, this throws
        // instead of starting the installer.
        if (!File.Exists(Path.Combine(stagePath, "SelneVo.Suki.exe")))
            throw new InvalidOperationException("暂存的更新包不完整，请重新下载。");
        _service.StartInstaller(stagePath);
    }

    private async Task DownloadCoreAsync(ClientReleaseData release)
    {
        // DownloadCoreAsync is called while _gate is held, so yielding first returns control to
        // StartDownloadAsync and lets the lock be released before the download runs.
        await Task.Yield();
        try
        {
            var progress = new Progress<double>(value =>
            {
                lock (_gate)
                {
                    if (!_isDownloading || !SameVersion(_release, release)) return;
                    // Reported values are clamped to 0–100, so 104.2 becomes 100. The status shows
                    // whole percents, so 42.6 reads as 43%.
                    _progress = Math.Clamp(value, 0, 100);
                    _status = $"后台下载中 {_progress:F0}%";
                }
                RaiseStateChanged();
            });
            // No cancellation token is passed, so a started download runs until it completes or
            // fails.
            var stagePath = await _download(release, progress, CancellationToken.None);
            // A returned path that does not exist is treated as a failure and handled by the catch
            // below.
            if (!Directory.Exists(stagePath))
                throw new InvalidOperationException("更新包暂存目录不存在。");
            lock (_gate)
            {
                if (!SameVersion(_release, release)) return;
                _stagePath = stagePath;
                _isDownloading = false;
                _isReady = true;
                _progress = 100;
                _status = "更新包下载完成，请重启客户端完成更新。";
                _error = null;
            }
            RaiseStateChanged();
            RaiseDownloadCompleted();
        }
        catch (Exception ex)
        {
            lock (_gate)
            {
                // A failure for a superseded version returns quietly, leaving the newer download's
                // state and events untouched.
                if (!SameVersion(_release, release)) return;
                _isDownloading = false;
                _isReady = false;
                _error = ex.Message;
                _status = "更新包下载失败：" + ex.Message;
            }
            RaiseStateChanged();
            RaiseDownloadFailed();
        }
    }

    private bool IsReadyForLocked(ClientReleaseData release)
    {
        return _isReady
            && SameVersion(_release, release)
            && !string.IsNullOrWhiteSpace(_stagePath)
            && Directory.Exists(_stagePath);
    }

    private static bool SameVersion(ClientReleaseData? left, ClientReleaseData right)
    {
        // The comparison is ordinal and ignores case, so "1.4.0-RC" and "1.4.0-rc" match. A null
        // left side matches only when the right version is also null.
        return string.Equals(left?.Version, right.Version, StringComparison.OrdinalIgnoreCase);
    }

    private ClientUpdateDownloadState CreateState()
        => new(_release, _isDownloading, _isReady, _progress, _status, _error);
    private void RaiseStateChanged() => StateChanged?.Invoke(this, State);
    private void RaiseDownloadCompleted() => DownloadCompleted?.Invoke(this, State);
    private void RaiseDownloadFailed() => DownloadFailed?.Invoke(this, State);
}
