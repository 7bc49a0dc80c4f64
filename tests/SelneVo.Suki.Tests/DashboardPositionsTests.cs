/*
 * Checks the dashboard and positions pages after a trader login. It covers the metrics, the to-do
 * list, a reload for sub-account 3, closing a holding through its detail overlay, and a holding
 * the server refuses to close. Pages load asynchronously, so each test first polls an item count
 * before asserting. PressCard sends real mouse down and up events at a card. This lets the card's
 * own pointer handling open the details, whereas Ui.Click only raises a button's Click event.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SelneVo.Suki.Models;
using SelneVo.Suki.Views;
using TalveRo.Models;
using TalveRo.Services;

namespace SelneVo.Suki.Tests;

public class DashboardPositionsTests
{
    private static async Task<ShellView> OpenAsync(string tag)
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        var shell = (ShellView)window.Content!;
        shell.NavigateTo(tag);
        return shell;
    }

    private static ItemsControl Items(ShellView shell, string name) => Ui.Find<ItemsControl>(shell, name);

    /// <summary>Presses the position card of a symbol with the mouse, as a user opens its details.</summary>
    private static async Task PressCard(ShellView shell, string symbol)
    {
        Border? card = null;
        // The lambda assigns card as a side effect, so the polling both waits for the card to
        // render and hands it back. The match uses the Holding held in the card's Tag.
        await Ui.WaitUntil(() => (card = shell.GetVisualDescendants().OfType<Border>()
            .FirstOrDefault(b => b.Classes.Contains("position-card") && b.Tag is Holding h && h.Symbol == symbol)) != null);
        // The card is scrolled into view and the dispatcher is flushed before coordinates are
        // taken. Otherwise the point could fall outside the visible area.
        card.BringIntoView();
        Dispatcher.UIThread.RunJobs();
        var window = (Window)TopLevel.GetTopLevel(shell)!;
        // MouseDown and MouseUp take window coordinates, so a point 30,30 inside the card is
        // translated to the window.
        var point = card!.TranslatePoint(new Point(30, 30), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
    }

    [AvaloniaFact]
    public async Task Dashboard_fills_metrics_snapshot_and_a_shortfall_todo()
    {
        var shell = await OpenAsync("dashboard");
        // Waiting for all six positions ensures the totals below come from loaded data, not from
        // the empty first render.
        await Ui.WaitUntil(() => Items(shell, "PositionItems").ItemCount == 6);

        // Seed: 9420.55 USDT spot + coins at current price 20446.855 + 2150.80 futures.
        Assert.Equal("32,018.20", Ui.Find<TextBlock>(shell, "TotalValueText").Text);
        Assert.Equal("+61.60 USDT", Ui.Find<TextBlock>(shell, "HoldingPnlHeroText").Text);
        Assert.Equal("+290.76 USDT", Ui.Find<TextBlock>(shell, "TotalProfitText").Text);
        Assert.Equal("持仓额度 6/8", Ui.Find<TextBlock>(shell, "HeroPositionText").Text);
        var todos = Items(shell, "TodoItems").ItemsSource!.Cast<DashboardTodoItem>().ToList();
        // Exactly one to-do must carry this description. The count text is compared with the whole
        // list, which may hold other kinds of items.
        var shortfall = Assert.Single(todos, t => t.Description == "余额不足");
        Assert.Equal(("ETH", 1), (shortfall.Symbol, shortfall.Level));
        Assert.Equal($"{todos.Count} 项", Ui.Find<TextBlock>(shell, "TodoCountText").Text);
        Assert.False(Ui.Find<TextBlock>(shell, "TodoEmptyText").IsVisible);
    }

    [AvaloniaFact]
    public async Task Account_switch_reloads_the_dashboard_for_the_sub_account()
    {
        var shell = await OpenAsync("dashboard");
        await Ui.WaitUntil(() => Items(shell, "PositionItems").ItemCount == 6);

        // This sets the session's sub-account directly instead of going through the selector.
        // ReloadPages then makes the dashboard fetch again for account 3, which holds two
        // positions.
        App.Api.Session.SubUserId = 3;
        shell.ReloadPages();
        await Ui.WaitUntil(() => Items(shell, "PositionItems").ItemCount == 2);
        Assert.Equal("子账户 张三-子账户", Ui.Find<TextBlock>(shell, "ScopeText").Text);
        Assert.Equal("持仓额度 2/3", Ui.Find<TextBlock>(shell, "HeroPositionText").Text);
    }

    [AvaloniaFact]
    public async Task Closing_a_position_through_the_page_removes_it_and_records_the_close()
    {
        var shell = await OpenAsync("positions");
        await Ui.WaitUntil(() => Items(shell, "PositionList").ItemCount == 6);

        await PressCard(shell, "BTC/USDT");
        Assert.True(Ui.Find<Grid>(shell, "DetailOverlay").IsVisible);
        Ui.Click(Ui.Find<Button>(shell, "ClosePositionButton"));
        Ui.Click(Ui.Find<Button>(shell, "ConfirmCloseButton"));
        // The close completes asynchronously; the list shrinking from six to five marks that the
        // server has answered.
        await Ui.WaitUntil(() => Items(shell, "PositionList").ItemCount == 5);

        // Holding 1 is the BTC/USDT card pressed above.
        Assert.DoesNotContain(TestApp.Store.Holdings, h => h.Id == 1);
        var close = TestApp.Store.Closes.Last();
        // 0.05 BTC at 99180 less its cost of 4825.
        Assert.Equal(("BTC/USDT", "manual", 134.0), (close.Symbol, close.Reason, Math.Round(close.Profit, 2)));
        // The close also writes a sell trade carrying the same 134 profit. That is 0.05 × 99180 =
        // 4959, less 4825. Profit is nullable on trades, hence the .Value.
        var sell = TestApp.Store.Trades.Last();
        Assert.Equal(("BTC/USDT", "sell", 134.0), (sell.Symbol, sell.Side, Math.Round(sell.Profit!.Value, 2)));
    }

    [AvaloniaFact]
    public async Task A_blocked_holding_shows_its_reason_and_is_not_closed()
    {
        var shell = await OpenAsync("positions");
        await Ui.WaitUntil(() => Items(shell, "PositionList").ItemCount == 6);
        // The same text must appear as the button content and as the API's refusal message.
        const string reason = "加仓订单尚未成交，成交或撤单后才能平仓";

        await PressCard(shell, "SOL/USDT");
        var button = Ui.Find<Button>(shell, "ClosePositionButton");
        Assert.Equal((reason, false), (button.Content, button.IsEnabled));
        // Ui.Click raises Click even on a disabled button. The confirm panel staying hidden
        // therefore shows the page itself refuses a blocked holding.
        Ui.Click(button);
        Assert.False(Ui.Find<StackPanel>(shell, "ConfirmPanel").IsVisible);

        // Calling the API directly for holding 3, the SOL card, shows the server refuses too. The
        // holding stays in the Store afterwards.
        var refused = await Assert.ThrowsAsync<ApiException>(() => App.Api.ClosePositionAsync(3));
        Assert.Equal(reason, refused.Message);
        Assert.Contains(TestApp.Store.Holdings, h => h.Id == 3);
    }
}
