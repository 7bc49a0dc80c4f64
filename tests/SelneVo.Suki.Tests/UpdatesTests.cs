/*
 * Headless UI tests for the client update page. Each test logs in as the trader account, opens the
 * shell's "updates" page, clicks its buttons and polls controls with Ui.WaitUntil until the
 * asynchronous loading or download settles. Releases are added to the shared TestApp.Store.
 * Results are checked through the page's texts, progress bar and buttons, through
 * App.ClientUpdates state and events, and through the staging folder under local application data.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using SelneVo.Suki.Services;
using SelneVo.Suki.Views;
using StandIn;
using TalveRo.Models;

namespace SelneVo.Suki.Tests;

public class UpdatesTests
{
    /// <summary>Logs in, offers `version` with an archive folder holding `files` (null: no archive) and opens the page.</summary>
    private static async Task<UpdatesView> OpenWithReleaseAsync(string version, params string[]? files)
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        // Each version gets its own source folder. Each file's content is its own name, which the
        // download test reads back from the staging copy.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "release-" + version);
        // A null argument binds to the params array itself, so no folder is created and the
        // release points at a missing archive; the failed-download test depends on this.
        if (files != null)
        {
            Directory.CreateDirectory(folder);
            foreach (var file in files)
            {
                File.WriteAllText(Path.Combine(folder, file), file);
            }
        }
        TestApp.Store.ClientReleases.Add(new ClientReleaseRec { Version = version, PublishedAt = "2026-12-01T10:00:00", Archive = folder });
        var shell = (ShellView)window.Content!;
        shell.NavigateTo("updates");
        var page = Assert.IsType<UpdatesView>(shell.Get<ContentControl>("PageHost").Content);
        // The page loads releases asynchronously, so the helper returns only once the
        // latest-version text shows the release just added.
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(page, "LatestVersionText").Text!.StartsWith(version));
        return page;
    }

    [AvaloniaFact]
    public async Task Page_lists_the_notes_and_the_latest_release_and_the_badge_shows()
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        var shell = (ShellView)window.Content!;
        // The default store data offers 1.1.0 over the running 1.0.0, so the sidebar badge appears
        // after login without any setup.
        await Ui.WaitUntil(() => shell.Get<Border>("UpdatesBadge").IsVisible);
        shell.NavigateTo("updates");
        var page = (UpdatesView)shell.Get<ContentControl>("PageHost").Content!;
        var notes = Ui.Find<StackPanel>(page, "NotesPanel");
        await Ui.WaitUntil(() => notes.Children.Count == 2);

        Assert.Equal("1.0.0", Ui.Find<TextBlock>(page, "CurrentVersionText").Text);
        Assert.StartsWith("1.1.0", Ui.Find<TextBlock>(page, "LatestVersionText").Text);
        Assert.True(Ui.Find<Button>(page, "DownloadButton").IsEnabled);
        // The note's TextBlocks are joined with "|" so each Contains check matches one line
        // whatever the note's layout.
        var newest = string.Join("|", ((Border)notes.Children[0]).GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
        Assert.Contains("版本 1.1.0  更新中心与后台下载", newest);
        Assert.Contains("后台下载  ·  侧栏更新提示  ·  界面细节优化", newest);
    }

    [AvaloniaFact]
    public async Task Only_a_higher_version_than_the_running_one_is_offered()
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        // This keeps only the running version, so the latest offered equals the current one and
        // the download button must stay disabled.
        TestApp.Store.ClientReleases.RemoveAll(r => r.Version != "1.0.0");
        var shell = (ShellView)window.Content!;
        shell.NavigateTo("updates");
        var page = (UpdatesView)shell.Get<ContentControl>("PageHost").Content!;
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(page, "LatestVersionText").Text!.StartsWith("1.0.0"));
        Assert.False(Ui.Find<Button>(page, "DownloadButton").IsEnabled);

        // The running version is 1.0.0. A pre-release tag on a higher version still counts as
        // newer, while an equal four-part version, a lower one and an empty string do not.
        Assert.True(ClientUpdateService.IsNewer(new ClientReleaseData { Version = "1.0.1" }));
        Assert.True(ClientUpdateService.IsNewer(new ClientReleaseData { Version = "1.1.0-rc" }));
        Assert.False(ClientUpdateService.IsNewer(new ClientReleaseData { Version = "1.0.0.0" }));
        Assert.False(ClientUpdateService.IsNewer(new ClientReleaseData { Version = "0.9.9" }));
        Assert.False(ClientUpdateService.IsNewer(new ClientReleaseData { Version = "" }));
    }

    [AvaloniaFact]
    public async Task Download_stages_the_archive_files_and_raises_completion()
    {
        var page = await OpenWithReleaseAsync("2.0.0", "SelneVo.Suki.exe", "readme.txt");
        ClientUpdateDownloadState? completed = null;
        // The handler is kept in a variable so the finally block can detach it from the app-wide
        // service that later tests also use.
        EventHandler<ClientUpdateDownloadState> onCompleted = (_, state) => completed = state;
        App.ClientUpdates.DownloadCompleted += onCompleted;
        try
        {
            Ui.Click(Ui.Find<Button>(page, "DownloadButton"));
            await Ui.WaitUntil(() => Ui.Find<Button>(page, "InstallButton").IsVisible);
        }
        finally
        {
            App.ClientUpdates.DownloadCompleted -= onCompleted;
        }

        Assert.Equal("2.0.0", completed?.Release?.Version);
        Assert.Equal(100, Ui.Find<ProgressBar>(page, "DownloadProgress").Value);
        Assert.Equal("更新包下载完成，请重启客户端完成更新。", Ui.Find<TextBlock>(page, "UpdateStatusText").Text);
        // Staging extracts into SelneVo/updates/<version>, and no zip file may remain beside that
        // folder.
        var stage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelneVo", "updates", "2.0.0");
        Assert.Equal("readme.txt", File.ReadAllText(Path.Combine(stage, "readme.txt")));
        Assert.True(File.Exists(Path.Combine(stage, "SelneVo.Suki.exe")));
        Assert.False(File.Exists(stage + ".zip"));
    }

    [AvaloniaFact]
    public async Task Archive_without_the_program_is_refused_at_install()
    {
        // Unlike the download test, this archive lacks SelneVo.Suki.exe.
        var page = await OpenWithReleaseAsync("3.0.0", "readme.txt");
        Ui.Click(Ui.Find<Button>(page, "DownloadButton"));
        // Waiting on the service state as well as the button ensures the install click acts on
        // release 3.0.0.
        await Ui.WaitUntil(() => App.ClientUpdates.State is { IsReady: true, Release.Version: "3.0.0" } && Ui.Find<Button>(page, "InstallButton").IsVisible);

        Ui.Click(Ui.Find<Button>(page, "InstallButton"));
        // The message is read with no wait, so the refusal has to be shown synchronously by the
        // click.
        Assert.Equal("暂存的更新包不完整，请重新下载。", Ui.Find<TextBlock>(page, "UpdateMessageText").Text);
    }

    [AvaloniaFact]
    public async Task Failed_download_shows_its_error_and_allows_another_try()
    {
        var page = await OpenWithReleaseAsync("4.0.0", null);
        Ui.Click(Ui.Find<Button>(page, "DownloadButton"));
        var status = Ui.Find<TextBlock>(page, "UpdateStatusText");
        await Ui.WaitUntil(() => status.Text == "更新包下载失败：更新包不存在");

        // After a failure the install button stays hidden and the download button is enabled again
        // for a retry.
        Assert.False(Ui.Find<Button>(page, "InstallButton").IsVisible);
        Assert.True(Ui.Find<Button>(page, "DownloadButton").IsEnabled);
    }
}
