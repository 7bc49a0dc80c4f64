/*
 * Headless tests of the administrator's users page: the main-account list and its summary, the
 * keyword, role and status filters, creating a user, switching one off, resetting a password,
 * deleting with sub-accounts, expanding sub-accounts and the detail page. OpenUsersAsync logs in,
 * navigates to "users" and waits for the first rows; the other helpers read rows from UserItems,
 * find row buttons by caption and item id, drive a row's "更多" flyout and run a search that waits
 * for a new item source. The tests change TestApp.Store directly and check both the page and the
 * store.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using SelneVo.Suki.Models;
using SelneVo.Suki.Views;
using TalveRo.Services;

namespace SelneVo.Suki.Tests;

public class AdminUsersTests
{
    private static StandIn.Store Store => TestApp.Store;

    /// <summary>An administrator's users page, its first load done.</summary>
    private static async Task<(MainWindow Window, AdminShellView Shell, AdminUsersView Page)> OpenUsersAsync()
    {
        // The page counts as open once UserItems has at least one row; UpdateLayout then gives the
        // controls their bounds, which the mouse test needs to find a toggle's center.
        var window = await Ui.LoginAsync("admin", "admin123");
        var shell = Assert.IsType<AdminShellView>(window.Content);
        shell.NavigateTo("users");
        var page = Assert.IsType<AdminUsersView>(shell.Get<ContentControl>("PageHost").Content);
        await Ui.WaitUntil(() => Rows(page).Any());
        window.UpdateLayout();
        return (window, shell, page);
    }

    /// <summary>
    /// A null or differently typed item source yields an empty list, so waits can poll this before
    /// the page has loaded.
    /// </summary>
    private static List<AdminUserItem> Rows(AdminUsersView page)
        => (Ui.Find<ItemsControl>(page, "UserItems").ItemsSource as IEnumerable<AdminUserItem>)?.ToList() ?? new();

    private static string Message(AdminUsersView page) => Ui.Find<TextBlock>(page, "MessageText").Text ?? "";

    /// <summary>The row button with this caption whose item has this id.</summary>
    private static Button RowButton(AdminUsersView page, string caption, int id)
        => page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, caption)
            && (b.Tag is AdminUserItem { Id: var i } && i == id || b.Tag is AdminSubAccountItem { Id: var s } && s == id));

    /// <summary>Opens a row's "更多" menu and clicks one of its entries.</summary>
    private static void MenuClick(AdminUsersView page, int id, string header)
    {
        // The "更多" button is matched through its DataContext rather than its Tag.
        var more = page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "更多") && b.DataContext is AdminUserItem { Id: var i } && i == id);
        // The flyout is opened on its button before an entry is looked up and clicked, as a user
        // would do.
        more.Flyout!.ShowAt(more);
        var item = ((MenuFlyout)more.Flyout!).Items.OfType<MenuItem>().First(m => Equals(m.Header, header));
        // The Click routed event is raised directly on the menu item instead of sending pointer
        // input.
        item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
    }

    private static async Task SearchAsync(AdminUsersView page, Action set)
    {
        set();
        // The item source is recorded after the filters are set and before the click; the wait
        // passes only when the page assigns a different collection, so a search that changed the
        // list in place would wait until timeout.
        var before = Ui.Find<ItemsControl>(page, "UserItems").ItemsSource;
        Ui.Click(page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "查询")));
        await Ui.WaitUntil(() => !ReferenceEquals(before, Ui.Find<ItemsControl>(page, "UserItems").ItemsSource));
    }

    [AvaloniaFact]
    public async Task Users_page_lists_the_parent_accounts_and_the_summary_from_the_store()
    {
        var (_, _, page) = await OpenUsersAsync();

        // Main accounts are the users with no ParentId.
        var parents = Store.Users.Where(u => u.ParentId == null).ToList();
        // Only the expected ids are sorted, so this also asserts that the page lists main accounts
        // in ascending id order.
        Assert.Equal(parents.Select(u => u.Id).Order(), Rows(page).Select(r => r.Id));
        Assert.Equal(parents.Count.ToString(), Ui.Find<TextBlock>(page, "ParentCountText").Text);
        Assert.Equal(parents.Count(u => u.Enabled).ToString(), Ui.Find<TextBlock>(page, "EnabledCountText").Text);
        // The sub-account count is every user in the store minus the main accounts.
        Assert.Equal((Store.Users.Count - parents.Count).ToString(), Ui.Find<TextBlock>(page, "SubCountText").Text);
        Assert.Equal(parents.Count(u => u.IsExpired).ToString(), Ui.Find<TextBlock>(page, "ExpiredCountText").Text);
        Assert.Equal($"共 {parents.Count} 个主账号", Ui.Find<TextBlock>(page, "TotalText").Text);
        var wangwu = Rows(page).Single(r => r.Id == 21);
        // A main account's figures take in its sub-accounts', as its dashboard does: 2 + 1 holdings, 145.25 + 15 closed.
        Assert.Equal((3, 160.25, 15500.5, "2 个子账户"), (wangwu.PositionCount, wangwu.TotalProfit, wangwu.TotalValue, wangwu.SubCountText));
        Assert.Equal("已过期", Rows(page).Single(r => r.Username == "lisi").ExpireText);
    }

    [AvaloniaFact]
    public async Task Keyword_role_and_status_filters_narrow_the_list()
    {
        var (_, _, page) = await OpenUsersAsync();

        // The keyword "王五" is a nickname and finds the account whose username is wangwu.
        await SearchAsync(page, () => Ui.Find<TextBox>(page, "KeywordBox").Text = "王五");
        Assert.Equal(new[] { "wangwu" }, Rows(page).Select(r => r.Username));

        // The keyword is cleared before the next search because all filters apply together.
        Ui.Find<TextBox>(page, "KeywordBox").Text = "";
        // Index 2 of RoleBox is taken as administrators only.
        await SearchAsync(page, () => Ui.Find<ComboBox>(page, "RoleBox").SelectedIndex = 2);
        Assert.Equal(new[] { "admin" }, Rows(page).Select(r => r.Username));

        // Index 0 resets the role filter before the status filter is tried.
        Ui.Find<ComboBox>(page, "RoleBox").SelectedIndex = 0;
        await SearchAsync(page, () => Ui.Find<ComboBox>(page, "StatusBox").SelectedIndex = 2);
        // Index 2 of StatusBox is taken as disabled accounts; store order and page order are
        // compared as they stand.
        Assert.Equal(Store.Users.Where(u => u.ParentId == null && !u.Enabled).Select(u => u.Id), Rows(page).Select(r => r.Id));
    }

    [AvaloniaFact]
    public async Task Create_adds_a_user_and_refuses_bad_names_days_and_invite_codes()
    {
        var (_, _, page) = await OpenUsersAsync();
        Ui.Click(page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "+ 新增主账号")));
        var create = page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "创建账号"));
        // Submit clears MessageText before each click, so the wait sees only the message of this
        // attempt and returns it.
        async Task<string> Submit(string name, string days, string invite)
        {
            Ui.Find<TextBox>(page, "CreateUsernameBox").Text = name;
            Ui.Find<TextBox>(page, "CreateDaysBox").Text = days;
            Ui.Find<TextBox>(page, "CreateInviteBox").Text = invite;
            Ui.Find<TextBlock>(page, "MessageText").Text = "";
            Ui.Click(create);
            await Ui.WaitUntil(() => Message(page) != "");
            return Message(page);
        }

        // A two-letter name is refused for being under three characters; 3651 days is one over the
        // upper limit of 3650.
        Assert.Equal("用户名至少需要 3 位。", await Submit("ab", "30", ""));
        Assert.Equal("授权天数必须在 1 到 3650 之间。", await Submit("newbie", "3651", ""));
        // These three refusals come from the service: a taken name, an unknown invite code and one
        // already used.
        Assert.Equal("用户名已存在", await Submit("trader", "30", ""));
        Assert.Equal("邀请码不存在", await Submit("newbie", "30", "NOPE"));
        Assert.Equal("邀请码已被使用", await Submit("newbie", "30", "VIP2026B"));
        // The create dialog stays open after a refusal so the input can be corrected.
        Assert.True(Ui.Find<Grid>(page, "CreateOverlay").IsVisible);

        // The store holds the code as "VIP2026A", so the lower-case "vip2026a" is accepted without
        // regard to case.
        Assert.Equal("账号 newbie 创建成功，初始密码：123456", await Submit("newbie", "30", "vip2026a"));
        await Ui.WaitUntil(() => Rows(page).Any(r => r.Username == "newbie"));
        var user = Store.Users.Single(u => u.Username == "newbie");
        Assert.Equal(30, user.DaysLeft);
        // Creating the user also marks the invite code as used by the new user's id.
        Assert.Equal(user.Id, Store.InviteCodes.Single(c => c.Code == "VIP2026A").UsedBy);
        // Only a successful create closes the dialog.
        Assert.False(Ui.Find<Grid>(page, "CreateOverlay").IsVisible);
    }

    [AvaloniaFact]
    public async Task Switching_a_user_off_with_the_mouse_disables_it_and_its_login()
    {
        var (window, _, page) = await OpenUsersAsync();
        // The toggle whose Tag is user 2 belongs to the trader account.
        var toggle = page.GetLogicalDescendants().OfType<ToggleSwitch>().First(t => t.Tag is AdminUserItem { Id: 2 });
        // TranslatePoint maps the toggle's center into window coordinates; it gives null when the
        // toggle is not in the window's visual tree, and Value then throws.
        var center = toggle.TranslatePoint(new Point(toggle.Bounds.Width / 2, toggle.Bounds.Height / 2), window)!.Value;

        // A real press and release through the headless window drives the switch the way a user's
        // click does, rather than setting IsChecked.
        window.MouseDown(center, MouseButton.Left);
        window.MouseUp(center, MouseButton.Left);

        await Ui.WaitUntil(() => Message(page) == "账号已停用。");
        Assert.False(Store.FindUser(2)!.Enabled);
        // The disabled account can no longer log in; the service's refusal message arrives as the
        // ApiException's Message.
        var refused = await Assert.ThrowsAsync<ApiException>(() => App.Api.LoginAsync("trader", "trader123"));
        Assert.Equal("账户已被禁用", refused.Message);
    }

    [AvaloniaFact]
    public async Task Reset_password_shows_a_new_one_that_logs_in()
    {
        var (_, _, page) = await OpenUsersAsync();

        MenuClick(page, 2, "重置密码");

        await Ui.WaitUntil(() => Message(page).StartsWith("新密码："));
        // The new password is the text after the "新密码：" prefix.
        var password = Message(page)["新密码：".Length..];
        Assert.NotEqual("trader123", password);
        // Logging in with the new password replaces the administrator's session in App.Api with
        // the trader's.
        await App.Api.LoginAsync("trader", password);
        Assert.Equal("trader", App.Api.Session.UserName);
    }

    [AvaloniaFact]
    public async Task Delete_after_confirmation_removes_the_user_with_its_sub_accounts()
    {
        var (_, _, page) = await OpenUsersAsync();

        MenuClick(page, 21, "删除账号");
        // Choosing delete only opens the confirmation dialog; user 21 is still in the store until
        // it is confirmed.
        Assert.True(Ui.Find<Grid>(page, "ConfirmOverlay").IsVisible);
        Assert.NotNull(Store.FindUser(21));
        Ui.Click(page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "确认删除")));

        await Ui.WaitUntil(() => Rows(page).All(r => r.Id != 21));
        // Confirming removes user 21 and every user whose ParentId is 21.
        Assert.DoesNotContain(Store.Users, u => u.Id == 21 || u.ParentId == 21);
        Assert.Equal("王五 已删除。", Message(page));
    }

    [AvaloniaFact]
    public async Task Expanding_a_user_shows_its_sub_accounts_whose_detail_opens_in_the_shell()
    {
        var (_, shell, page) = await OpenUsersAsync();

        // The row button toggles the sub-account list of user 21.
        Ui.Click(RowButton(page, "查看子账号", 21));

        var wangwu = Rows(page).Single(r => r.Id == 21);
        // The wait is on the row item's own property, since the sub-accounts load after the click.
        await Ui.WaitUntil(() => wangwu.ShowSubAccountsContent);
        Assert.Equal(new[] { "wangwu_a", "wangwu_b" }, wangwu.SubAccounts.Select(s => s.Username));
        Assert.Equal("收起子账号", wangwu.SubAccountsToggleText);

        // The sub-account buttons appear only after the expanded list is rendered, so the wait
        // must pass before one is clicked.
        await Ui.WaitUntil(() => page.GetLogicalDescendants().OfType<Button>().Any(b => b.Tag is AdminSubAccountItem { Id: 22 }));
        Ui.Click(RowButton(page, "详情", 22));
        // Opening a sub-account's detail replaces the shell's page with AdminUserDetailView
        // without changing the shell.
        var detail = Assert.IsType<AdminUserDetailView>(shell.Get<ContentControl>("PageHost").Content);
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(detail, "TitleText").Text!.Contains("王五-子账户A"));
    }

    [AvaloniaFact]
    public async Task User_detail_fills_from_the_store_and_back_returns_to_the_list()
    {
        var (_, shell, page) = await OpenUsersAsync();

        Ui.Click(RowButton(page, "详情", 21));
        var detail = Assert.IsType<AdminUserDetailView>(shell.Get<ContentControl>("PageHost").Content);
        // The title reads "用户详情 ID: " followed by the id and the nickname.
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(detail, "TitleText").Text == "用户详情 ID: 21 · 王五");

        string Text(string name) => Ui.Find<TextBlock>(detail, name).Text ?? "";
        // Assets and profit show two decimals, and the figures take in the sub-accounts as on the
        // list page.
        Assert.Equal(("正常", "15500.50", "160.25"), (Text("StatusText"), Text("AssetsText"), Text("ProfitText")));
        // The win rate is wins over all counted closes: 3 / (3 + 2) = 0.6, shown as "60.00%".
        Assert.Equal(("3", "60.00%", "3 胜 / 2 负"), (Text("PositionsCountText"), Text("WinRateText"), Text("WinRateNoteText")));
        Assert.Contains("授权码：VIP2026B", Text("BasicText"));
        Assert.Contains("API Key：已配置", Text("ApiText"));
        Assert.Contains("最多持仓 8", Text("ConfigText"));
        Assert.Equal(3, Ui.Find<ItemsControl>(detail, "PositionItems").ItemCount);
        // Sub-accounts are listed in id order, 22 then 23.
        Assert.Equal(new[] { 22, 23 }, Ui.Find<ItemsControl>(detail, "SubItems").Items.Cast<AdminSubAccountItem>().Select(s => s.Id));
        // The first log entry carries the "error" level.
        Assert.Equal("error", Ui.Find<ItemsControl>(detail, "LogItems").Items.Cast<AdminUserLog>().First().Level);

        Ui.Click(detail.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "← 返回用户列表")));
        // Going back shows the same users page instance again, not a new one, and the shell's tag
        // returns to "users".
        Assert.Same(page, shell.Get<ContentControl>("PageHost").Content);
        Assert.Equal("users", shell.CurrentTag);
    }
}
