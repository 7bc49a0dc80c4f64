/*
 * Headless tests of where each role lands after login: an administrator gets AdminShellView with
 * the overview page, a newly shown MainWindow also reaches the admin shell, and a trader gets
 * ShellView. They also check the overview's figures and leaderboard against TestApp.Store and that
 * App.AdminApi answers a trader's session with code 403.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SelneVo.Suki.Models;
using SelneVo.Suki.Views;
using TalveRo.Services;

namespace SelneVo.Suki.Tests;

public class AdminShellTests
{
    [AvaloniaFact]
    public async Task Administrator_lands_in_the_admin_shell_at_login_and_restore_and_a_trader_does_not()
    {
        var window = await Ui.LoginAsync("admin", "admin123");
        var shell = Assert.IsType<AdminShellView>(window.Content);
        Assert.IsType<AdminOverviewView>(shell.Get<ContentControl>("PageHost").Content);
        shell.NavigateTo("trades");
        // Navigating by tag also replaces the shell's page title.
        Assert.Equal("交易记录", shell.Get<TextBlock>("PageTitleText").Text);

        // A new window shown without a login must pick up the administrator's session from the
        // login above and open the admin shell by itself.
        var restored = new MainWindow();
        restored.Show();
        await Ui.WaitUntil(() => restored.Content is AdminShellView);

        // A trader logging in afterwards gets the ordinary ShellView, not the admin shell.
        Assert.IsType<ShellView>((await Ui.LoginAsync("trader", "trader123")).Content);
    }

    [AvaloniaFact]
    public async Task Overview_fills_its_figures_and_leaderboard_from_the_store()
    {
        var window = await Ui.LoginAsync("admin", "admin123");
        var page = (AdminOverviewView)((AdminShellView)window.Content!).Get<ContentControl>("PageHost").Content!;
        // The "更新于" prefix on UpdatedText marks the end of the overview's load.
        await Ui.WaitUntil(() => page.Get<TextBlock>("UpdatedText").Text!.StartsWith("更新于"));

        // Today's closes are those whose parsed ClosedTime is at or after midnight today; the
        // count and profit below are computed from the same list.
        var todayCloses = TestApp.Store.Closes.Where(c => DateTime.Parse(c.ClosedTime) >= DateTime.Today).ToList();
        // The total users figure counts only users that are not administrators.
        Assert.Equal(TestApp.Store.Users.Count(u => !u.IsAdmin).ToString(), page.Get<TextBlock>("TotalUsersText").Text);
        Assert.Equal(todayCloses.Count.ToString(), page.Get<TextBlock>("TodayClosedText").Text);
        Assert.Equal(TalveRo.Helpers.Format.Usdt(todayCloses.Sum(c => c.Profit)), page.Get<TextBlock>("TodayProfitText").Text);
        // The asset total and the code usage are fixed values of the seeded data.
        Assert.Equal(("47,518.70 USDT", "1/3"), (page.Get<TextBlock>("AllAssetsText").Text, page.Get<TextBlock>("CodesText").Text));
        // The main account takes in its sub-account's closes (184.73 + 106.03), which puts it above wangwu's 160.25.
        var rows = page.Get<ItemsControl>("LeaderboardItems").ItemsSource!.Cast<AdminLeaderboardRow>().ToList();
        Assert.Equal(new[] { "张三", "王五" }, rows.Take(2).Select(r => r.DisplayName));
        Assert.Equal("+290.76 USDT", rows[0].ProfitText);
        Assert.Equal("2 条未处理", page.Get<TextBlock>("AlertSummaryText").Text);
    }

    [AvaloniaFact]
    public async Task A_traders_token_is_refused_on_an_admin_endpoint()
    {
        await Ui.LoginAsync("trader", "trader123");
        // The call runs while the trader's session from the login above is current, and the
        // service refuses it with code 403.
        var ex = await Assert.ThrowsAsync<ApiException>(() => App.AdminApi.GetOverviewStatsAsync());
        Assert.Equal(403, ex.Code);
    }
}
