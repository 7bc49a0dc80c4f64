/*
 * Checks the shell's theme selector, account selector, refresh button and licence dialog. The
 * theme test applies a theme, fakes a restart through ThemeManager and restores Ocean afterwards.
 * Because the saved choice outlives the test, later tests would otherwise start on another theme.
 * The account test shows the chosen sub-account is saved and sent on later calls. The licence
 * tests cover an expired login, whose dialog opens by itself, and a valid one that opens it by
 * hand. They also show order creation, a paid order updating the badge, and the messages for a
 * disabled plan, a blank code and a refused code.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using SelneVo.Suki.Services;
using SelneVo.Suki.Views;
using TalveRo.Services;

namespace SelneVo.Suki.Tests;

public class ShellTests
{
    private static async Task<ShellView> ShellAsync(string user, string password)
        => (ShellView)(await Ui.LoginAsync(user, password)).Content!;

    [AvaloniaFact]
    public async Task Theme_switch_restyles_under_the_same_keys_and_is_kept_for_the_next_start()
    {
        var shell = await ShellAsync("trader", "trader123");
        var selector = shell.Get<ComboBox>("ThemeSelector");
        // The trader starts on the Ocean theme.
        Assert.Equal(ThemeManager.Ocean, ((ComboBoxItem)selector.SelectedItem!).Tag);

        selector.SelectedIndex = 0;
        // Selecting index 0 restyles at once: the shell grid's background brush changes without a
        // reload.
        Assert.Equal(Color.Parse("#EEF2F7"), ((ISolidColorBrush)((Grid)shell.Content!).Background!).Color);

        // The next start: App.axaml's palette again, then Initialize reads the saved choice.
        ThemeManager.Apply(ThemeManager.Ocean, save: false);
        // Initialize reads the Pearl choice saved by the selector, overriding the Ocean palette
        // applied just before.
        ThemeManager.Initialize();
        Assert.Equal(ThemeManager.Pearl, ThemeManager.Current);
        Assert.Equal(ThemeManager.Pearl, ((ComboBoxItem)new ShellView().Get<ComboBox>("ThemeSelector").SelectedItem!).Tag);
        // Applying Ocean again without save: false stores it, so later tests start from Ocean.
        ThemeManager.Apply(ThemeManager.Ocean);
    }

    [AvaloniaFact]
    public async Task Account_switch_sets_the_account_that_the_next_user_call_carries()
    {
        var shell = await ShellAsync("trader", "trader123");
        var selector = shell.Get<ComboBox>("AccountSelector");
        // The selector lists the main account and one sub-account once loaded, and starts on the
        // main one.
        await Ui.WaitUntil(() => selector.ItemCount == 2);
        Assert.Equal(0, selector.SelectedIndex);

        selector.SelectedIndex = 1;
        Assert.Equal(3, App.Api.Session.SubUserId);
        // The choice goes both into the live session and into the stored session file.
        Assert.Equal(3, SessionStore.Load().SubUserId);
        // Once the stand-in no longer knows sub-account 3, a call that carries it is refused.
        TestApp.Store.Users.RemoveAll(u => u.Id == 3);
        var ex = await Assert.ThrowsAsync<ApiException>(() => App.Api.GetAsync<object>("/v1/user/info"));
        Assert.Equal("子账户不存在", ex.Message);

        // Switching back to the main account resets the selector. The call that follows succeeds
        // because it no longer carries the removed sub-account.
        shell.SwitchAccount(null);
        Assert.Equal(0, selector.SelectedIndex);
        await App.Api.GetAsync<object>("/v1/user/info");
    }

    [AvaloniaFact]
    public async Task Refresh_rereads_the_licence_into_the_badge()
    {
        var shell = await ShellAsync("trader", "trader123");
        // An expiry 2.5 days ahead is shown as 3 days left.
        TestApp.Store.FindUser(2)!.ExpireAt = DateTime.Now.AddDays(2.5).ToString("s");
        // The refresh button has no name, so it is found by its tooltip.
        Ui.Click(shell.GetLogicalDescendants().OfType<Button>().First(b => ToolTip.GetTip(b) as string == "刷新当前页面"));
        await Ui.WaitUntil(() => shell.Get<TextBlock>("LicenseTopText").Text == "授权剩余 3 天");
    }

    [AvaloniaFact]
    public async Task Expired_licence_opens_the_dialog_and_an_order_marked_paid_updates_the_badge()
    {
        // This login's licence has expired, so the overlay opens right after login with no call to
        // ShowLicenseDialog.
        var shell = await ShellAsync("lisi", "lisi123");
        Assert.True(shell.Get<Grid>("LicenseOverlay").IsVisible);
        Assert.Equal("授权已过期", shell.Get<TextBlock>("LicenseTopText").Text);
        var plans = shell.Get<ComboBox>("LicensePlanSelector");
        await Ui.WaitUntil(() => plans.ItemCount == 3);

        plans.SelectedIndex = 0;
        Ui.Click(shell.Get<Button>("LicenseCreateOrderButton"));
        // Creating an order shows the payment panel with the amount, the Store's deposit address
        // and a waiting status.
        await Ui.WaitUntil(() => shell.Get<Border>("LicensePaymentPanel").IsVisible);
        Assert.Equal("29.9006 USDT", shell.Get<TextBlock>("LicensePaymentAmountText").Text);
        Assert.Equal(TestApp.Store.LicenseDepositAddress, shell.Get<TextBox>("LicensePaymentAddressBox").Text);
        Assert.Equal("等待支付", shell.Get<TextBlock>("LicensePaymentStatusText").Text);

        // The order is marked paid in the Store with no click. The shell must notice this on its
        // own while WaitUntil runs the dispatcher.
        TestApp.Store.MarkOrderPaid(TestApp.Store.LicenseOrders.Last().OrderNo);
        await Ui.WaitUntil(() => shell.Get<TextBlock>("LicenseTopText").Text == "授权剩余 30 天");
        Assert.Equal("支付成功，授权已生效", shell.Get<TextBlock>("LicensePaymentStatusText").Text);
    }

    [AvaloniaFact]
    public async Task Disabled_plan_blank_code_and_refused_code_show_their_reasons()
    {
        var shell = await ShellAsync("trader", "trader123");
        // The trader's licence is valid, so the overlay stays hidden until ShowLicenseDialog opens
        // it.
        Assert.False(shell.Get<Grid>("LicenseOverlay").IsVisible);
        shell.ShowLicenseDialog();
        var plans = shell.Get<ComboBox>("LicensePlanSelector");
        await Ui.WaitUntil(() => plans.ItemCount == 3);
        plans.SelectedIndex = 2;
        // Choosing a plan that is not on sale hides the order button and shows a hint in its
        // place.
        Assert.False(shell.Get<Button>("LicenseCreateOrderButton").IsVisible);
        Assert.Equal("永久授权暂停销售", shell.Get<TextBlock>("LicensePurchaseHintText").Text);

        var message = shell.Get<TextBlock>("LicenseMessageText");
        Ui.Click(shell.Get<Button>("LicenseSubmitButton"));
        // A blank code is rejected without a server call, so the message is checked at once. The
        // made-up code below needs the server's refusal, hence WaitUntil.
        Assert.Equal("请输入授权码", message.Text);
        shell.Get<TextBox>("LicenseCodeBox").Text = "ABCD-1234";
        Ui.Click(shell.Get<Button>("LicenseSubmitButton"));
        await Ui.WaitUntil(() => message.Text == "授权码无效或已被使用");

        // For a valid licence, the secondary button closes the dialog.
        Ui.Click(shell.Get<Button>("LicenseSecondaryButton"));
        Assert.False(shell.Get<Grid>("LicenseOverlay").IsVisible);
    }
}
