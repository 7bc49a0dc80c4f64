using Avalonia.Controls;
using Avalonia.Threading;
using SelneVo.Suki.Services;
using TalveRo.Models;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

/// <summary>
/// UpdatesBadge shows while the service offers a newer release or one is staged to install. The
/// download manager's events come from other threads and are handed to the UI thread.
/// </summary>
public partial class ShellView
{
    private bool _newerRelease;

    private void WatchUpdates()
    {
        EventHandler<ClientUpdateDownloadState> changed = (_, state) => Dispatcher.UIThread.Post(() => ShowUpdatesBadge(state));
        AttachedToVisualTree += async (_, _) =>
        {
            App.ClientUpdates.StateChanged += changed;
            try
            {
                _newerRelease = ClientUpdateService.IsNewer(await App.Api.GetLatestClientReleaseAsync());
            }
            catch (ApiException)
            {
            }
            ShowUpdatesBadge(App.ClientUpdates.State);
        };
        DetachedFromVisualTree += (_, _) => App.ClientUpdates.StateChanged -= changed;
    }

    private void ShowUpdatesBadge(ClientUpdateDownloadState state)
        => this.Get<Border>("UpdatesBadge").IsVisible = _newerRelease || state.IsReady;
}
