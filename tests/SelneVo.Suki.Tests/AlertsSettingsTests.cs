/*
 * Headless tests of the trader's alerts and settings pages: the alert list, its status filter and
 * acknowledging, saving and testing the exchange API key, saving push event flags, testing push
 * channels and changing nickname and username. OpenAsync logs in as the trader and navigates the
 * shell to the page's tag. ButtonOf picks the button with a given caption, skipping earlier ones
 * with the same caption. The tests change TestApp.Store and then check the page, the store or
 * both.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using SelneVo.Suki.Views;
using TalveRo.Models;

namespace SelneVo.Suki.Tests;

public class AlertsSettingsTests
{
    private static async Task<T> OpenAsync<T>(string tag) where T : Control
    {
        var shell = (ShellView)(await Ui.LoginAsync("trader", "trader123")).Content!;
        shell.NavigateTo(tag);
        return (T)shell.Get<ContentControl>("PageHost").Content!;
    }

    /// <summary>
    /// The skip count chooses among buttons with the same caption, such as the second "测试" button,
    /// which belongs to Bark.
    /// </summary>
    private static Button ButtonOf(Control root, string text, int skip = 0)
        => root.GetLogicalDescendants().OfType<Button>().Where(b => Equals(b.Content, text)).Skip(skip).First();

    /// <summary>
    /// The cast gives null while the item source is unset, so callers wait for a non-null source
    /// before reading Count.
    /// </summary>
    private static List<AlertItem> Alerts(AlertsView view) => (List<AlertItem>)Ui.Find<ItemsControl>(view, "AlertItems").ItemsSource!;

    [AvaloniaFact]
    public async Task Alerts_list_the_unhandled_ones_with_the_counts()
    {
        var view = await OpenAsync<AlertsView>("alerts");
        await Ui.WaitUntil(() => Ui.Find<ItemsControl>(view, "AlertItems").ItemsSource != null);

        // The default filter lists only unhandled alerts, ids 1 to 3; alert 4 is the one already
        // acknowledged.
        Assert.Equal(new[] { 1, 2, 3 }, Alerts(view).Select(a => a.Id));
        Assert.Equal("严重", Alerts(view)[0].DisplayLevel);
        Assert.Equal("未处理 3 条 · 已确认 1 条", Ui.Find<TextBlock>(view, "SummaryText").Text);
    }

    [AvaloniaFact]
    public async Task Alerts_status_filter_shows_all_or_acked()
    {
        var view = await OpenAsync<AlertsView>("alerts");
        var box = Ui.Find<ComboBox>(view, "StatusBox");
        await Ui.WaitUntil(() => Ui.Find<ItemsControl>(view, "AlertItems").ItemsSource != null);
        // Index 0 of StatusBox is taken as all four alerts and index 2 as the acknowledged ones,
        // which leaves only alert 4.
        box.SelectedIndex = 0;
        await Ui.WaitUntil(() => Ui.Find<ItemsControl>(view, "AlertItems").ItemsSource is List<AlertItem> { Count: 4 });
        box.SelectedIndex = 2;
        await Ui.WaitUntil(() => Alerts(view).Count == 1);
        Assert.Equal(4, Alerts(view)[0].Id);
    }

    [AvaloniaFact]
    public async Task Acknowledging_moves_an_alert_out_of_the_unhandled_list()
    {
        var view = await OpenAsync<AlertsView>("alerts");
        // The acknowledge buttons exist only after the list has rendered, so the wait must pass
        // before the first one is clicked.
        await Ui.WaitUntil(() => view.GetLogicalDescendants().OfType<Button>().Any(b => Equals(b.Content, "确认告警")));
        // The first acknowledge button belongs to alert 1.
        Ui.Click(ButtonOf(view, "确认告警"));

        await Ui.WaitUntil(() => Alerts(view).Count == 2);
        Assert.DoesNotContain(Alerts(view), a => a.Id == 1);
        // One acknowledge moves the counts from 3 unhandled and 1 acknowledged to 2 and 2.
        Assert.Equal("未处理 2 条 · 已确认 2 条", Ui.Find<TextBlock>(view, "SummaryText").Text);

        // A refused acknowledge shows the service's message on the page.
        TestApp.Store.UserAlerts.RemoveAll(a => a.Id == 2);
        // After the first acknowledge the first button belongs to alert 2, which was just removed
        // from the store, so the service refuses it.
        Ui.Click(ButtonOf(view, "确认告警"));
        await Ui.WaitUntil(() => Ui.Find<Border>(view, "ErrorPanel").IsVisible);
        Assert.Equal("告警不存在", Ui.Find<TextBlock>(view, "ErrorText").Text);
    }

    [AvaloniaFact]
    public async Task Saving_an_empty_api_key_is_refused_with_the_message()
    {
        var view = await OpenAsync<SettingsView>("settings");
        // Only the key is filled and the secret is left empty.
        Ui.Find<TextBox>(view, "ApiKeyBox").Text = "abcd1234efgh5678";
        Ui.Click(ButtonOf(view, "保存密钥"));

        // The message is checked right after the click without waiting, so the empty secret is
        // refused before any request is sent.
        Assert.Equal("接口密钥和私钥都不能为空。", Ui.Find<TextBlock>(view, "MessageText").Text);
        Assert.True(Ui.Find<Border>(view, "MessagePanel").IsVisible);
        Assert.DoesNotContain(TestApp.Store.UserApiKeys, k => k.UserId == 2);
    }

    [AvaloniaFact]
    public async Task Api_key_test_fails_without_a_key_and_passes_after_saving_one()
    {
        var view = await OpenAsync<SettingsView>("settings");
        var status = Ui.Find<TextBlock>(view, "ApiKeyStatusText");
        // With no key stored the status says none is configured.
        await Ui.WaitUntil(() => status.Text == "尚未配置交易所接口密钥。");
        var tiles = Ui.Find<ItemsControl>(view, "ApiPermissionItems");
        // Testing without a key still completes, and every permission tile shows "✕".
        Ui.Click(ButtonOf(view, "检测权限"));
        await Ui.WaitUntil(() => status.Text == "检测完成：部分权限需要检查。");
        Assert.All((List<ApiPermissionItem>)tiles.ItemsSource!, p => Assert.Equal("✕", p.StatusSymbol));

        Ui.Find<TextBox>(view, "ApiKeyBox").Text = "abcd1234efgh5678";
        Ui.Find<TextBox>(view, "ApiSecretBox").Text = "secret";
        Ui.Click(ButtonOf(view, "保存密钥"));
        await Ui.WaitUntil(() => Ui.Find<Grid>(view, "SuccessOverlay").IsVisible);
        // The saved key is shown masked, keeping its first four and last four characters:
        // "abcd1234efgh5678" becomes "abcd****5678".
        Assert.StartsWith("已配置：abcd****5678", status.Text);
        Ui.Click(ButtonOf(view, "检测权限"));
        await Ui.WaitUntil(() => status.Text == "检测完成：接口连接正常。");
        Assert.Equal(new[] { "正常", "正常", "正常" }, ((List<ApiPermissionItem>)tiles.ItemsSource!).Select(p => p.StatusText));
    }

    [AvaloniaFact]
    public async Task Saving_push_config_round_trips_the_event_flags()
    {
        var view = await OpenAsync<SettingsView>("settings");
        var events = Ui.Find<ItemsControl>(view, "PushEventItems");
        // The wait for 24 check boxes makes sure every event row has rendered; the indexes below
        // run two per event, Telegram then Bark.
        await Ui.WaitUntil(() => events.GetLogicalDescendants().OfType<CheckBox>().Count() == 24);
        var boxes = events.GetLogicalDescendants().OfType<CheckBox>().ToList();
        Assert.True(boxes[2].IsChecked);  // order executed, Telegram, from the seed
        // Clears Telegram on the second event and sets Bark on the third, leaving every other flag
        // as loaded.
        boxes[2].IsChecked = false;
        boxes[5].IsChecked = true;        // trading report, Bark
        Ui.Click(ButtonOf(view, "保存推送配置"));
        await Ui.WaitUntil(() => Ui.Find<Grid>(view, "SuccessOverlay").IsVisible);

        var stored = TestApp.Store.UserPushConfigs.Single(c => c.UserId == 2).Events;
        Assert.False(stored["not_sent_order_executed"].Telegram);
        // The order-executed event keeps its Bark flag on, so unchanged flags survive the save.
        Assert.True(stored["not_sent_order_executed"].Bark);
        Assert.True(stored["not_sent_trading_report"].Bark);
        var shown = (List<PushEventSetting>)events.ItemsSource!;
        // After saving, the first three events with a channel on are the first three in the page's
        // order.
        Assert.Equal(new[] { "not_sent_trading_signal", "not_sent_order_executed", "not_sent_trading_report" }, shown.Where(e => e.Telegram || e.Bark).Take(3).Select(e => e.Key));
    }

    [AvaloniaFact]
    public async Task Push_test_passes_only_an_enabled_configured_channel()
    {
        var view = await OpenAsync<SettingsView>("settings");
        var message = Ui.Find<TextBlock>(view, "MessageText");
        // The first "测试" button sends the Telegram test and the second sends the Bark test, which
        // fails.
        Ui.Click(ButtonOf(view, "测试"));
        await Ui.WaitUntil(() => message.Text == "Telegram 测试消息已发送。");
        Ui.Click(ButtonOf(view, "测试", 1));
        await Ui.WaitUntil(() => message.Text == "Bark 未发送成功，请检查 Key、服务器和设备通知权限。");
    }

    [AvaloniaFact]
    public async Task Profile_rename_needs_the_right_password_and_a_free_name_then_a_new_login()
    {
        var view = await OpenAsync<SettingsView>("settings");
        var shell = view.FindLogicalAncestorOfType<ShellView>()!;
        var card = shell.Get<TextBlock>("SidebarUserNameText");
        // The wait ensures the profile has loaded before the nickname is changed.
        await Ui.WaitUntil(() => Ui.Find<TextBox>(view, "NicknameBox").Text == "张三");
        Ui.Find<TextBox>(view, "NicknameBox").Text = "张三丰";
        Ui.Click(ButtonOf(view, "保存资料"));
        // Saving the nickname also updates the user card in the shell's sidebar.
        await Ui.WaitUntil(() => card.Text == "张三丰");

        // A change made elsewhere shows in the card and the greeting after the top bar's refresh.
        TestApp.Store.FindUser(2)!.Nickname = "张三";
        shell.NavigateTo("dashboard");
        // The top bar's refresh button has no caption and is found by its tooltip.
        Ui.Click(shell.GetLogicalDescendants().OfType<Button>().First(b => Equals(ToolTip.GetTip(b), "刷新当前页面")));
        await Ui.WaitUntil(() => card.Text == "张三" && Ui.Find<TextBlock>((Control)shell.Get<ContentControl>("PageHost").Content!, "GreetingText").Text!.EndsWith("，张三"));
        shell.NavigateTo("settings");
        // The settings page is read again from PageHost after navigating back.
        view = (SettingsView)shell.Get<ContentControl>("PageHost").Content!;
        var name = Ui.Find<TextBox>(view, "UserNameBox");
        var password = Ui.Find<TextBox>(view, "UsernamePasswordBox");
        var message = Ui.Find<TextBlock>(view, "MessageText");
        await Ui.WaitUntil(() => name.Text == "trader");
        name.Text = "trader2";
        Ui.Click(ButtonOf(view, "保存资料"));
        // The message is checked without waiting, so a username change with no current password is
        // refused before any request.
        Assert.Equal("修改用户名需要输入当前密码。", message.Text);

        password.Text = "wrong";
        Ui.Click(ButtonOf(view, "保存资料"));
        // A wrong current password is refused by the service.
        await Ui.WaitUntil(() => message.Text == "当前密码错误");
        name.Text = "admin";
        password.Text = "trader123";
        Ui.Click(ButtonOf(view, "保存资料"));
        await Ui.WaitUntil(() => message.Text == "用户名已被占用");
        // A refusal for a taken name leaves the password in its box, so the next attempt reuses
        // it.
        Assert.Equal("trader123", password.Text);

        name.Text = "trader2";
        Ui.Click(ButtonOf(view, "保存资料"));
        // A successful rename ends the session, asks for a new login and changes the username in
        // the store.
        await Ui.WaitUntil(() => !App.Api.HasSession);
        Assert.Equal("用户名已修改，请重新登录。", message.Text);
        Assert.Equal("trader2", TestApp.Store.FindUser(2)!.Username);
    }
}
