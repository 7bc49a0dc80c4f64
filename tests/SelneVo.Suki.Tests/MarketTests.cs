/*
 * Covers the calendar, scanner and accounts pages after a trader login. The calendar test replaces
 * user 2's trades and closes with a few dated rows, so the day, month and cumulative totals can be
 * checked by hand. The scanner test checks the held and threshold marks, the chart title, and how
 * the marks change on switching to account 3. The accounts test clicks a card and checks that the
 * session and the top-bar selector follow it. Items returns an empty list until data arrives,
 * which keeps the Count polls from failing on null.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using SelneVo.Suki.Views;
using StandIn;
using TalveRo.Models;

namespace SelneVo.Suki.Tests;

public class MarketTests
{
    private static List<T> Items<T>(MainWindow window, string name)
        => Ui.Find<ItemsControl>(window, name).ItemsSource as List<T> ?? new();

    [AvaloniaFact]
    public async Task Calendar_day_shows_its_buys_sells_profit_and_trades()
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        // Builds local timestamps in the same fixed-width format the Store holds.
        string At(DateTime time) => time.ToString("yyyy-MM-ddTHH:mm:ss");
        var store = TestApp.Store;
        // Clearing user 2's records first makes the added rows the only data, so every total below
        // can be traced.
        store.Trades.RemoveAll(t => t.UserId == 2);
        store.Closes.RemoveAll(c => c.UserId == 2);
        store.Trades.Add(new TradeRec { UserId = 2, Symbol = "ETH/USDT", Side = "buy", Price = 3400, Amount = 0.05, Reason = "add", Time = At(first.AddHours(9)) });
        // This buy belongs to user 3 and must not appear in user 2's calendar.
        store.Trades.Add(new TradeRec { UserId = 3, Symbol = "SOL/USDT", Side = "buy", Price = 180, Amount = 1, Reason = "first", Time = At(first.AddHours(9)) });
        store.Closes.Add(new CloseRec { UserId = 2, Symbol = "ETH/USDT", Profit = 17.5, ProfitPct = 5.1, Reason = "trailing", ClosedPrice = 3625, ClosedAmount = 0.1, ClosedTime = At(first.AddHours(10)) });
        // This close falls at 21:00 on the previous month's last day. It is out of this month, but
        // counts toward the cumulative total: 17.50 − 4.25 = +13.25.
        store.Closes.Add(new CloseRec { UserId = 2, Symbol = "BTC/USDT", Profit = -4.25, Reason = "stop", ClosedTime = At(first.AddHours(-3)) });

        ((ShellView)window.Content!).NavigateTo("calendar");
        var grid = Ui.Find<UniformGrid>(window, "DayGrid");
        await Ui.WaitUntil(() => grid.Children.Count > 0);
        // Day buttons carry their day number in Tag.
        Ui.Click(grid.Children.OfType<Button>().First(b => Equals(b.Tag, 1)));

        // Weeks start on Monday, so blanks before day 1 are (DayOfWeek + 6) % 7. For example, a
        // Sunday first day (0) gives 6 blanks and a Monday (1) gives none.
        Assert.Equal(((int)first.DayOfWeek + 6) % 7, grid.Children.TakeWhile(c => c is not Button).Count());
        Assert.Equal($"{first.Month} 月 1 日 · 买入 1 笔 · 卖出 1 笔 · 盈亏 +17.50 USDT", Ui.Find<TextBlock>(window, "DayTitle").Text);
        // The buy row shows its add reason and a fixed text in the profit column. The sell row
        // shows the trailing reason and its signed profit.
        Assert.Equal(new[] { ("买入", "ETH", "加仓", "建仓"), ("卖出", "ETH", "移动止损", "+17.50 USDT") },
            Items<CalendarTrade>(window, "DayTrades").Select(t => (t.TypeText, t.DisplaySymbol, t.ReasonText, t.ProfitText)));
        Assert.Equal("本月买入 1 笔 · 卖出 1 笔 · 盈亏 +17.50 USDT · 累计盈亏 +13.25 USDT", Ui.Find<TextBlock>(window, "SummaryText").Text);
    }

    [AvaloniaFact]
    public async Task Scanner_marks_the_signals_that_the_chosen_account_holds()
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        var shell = (ShellView)window.Content!;
        shell.NavigateTo("scanner");
        // Looks up the current signal list and returns null until it has loaded.
        RealtimeSignal? Signal(string coin) => (Ui.Find<ListBox>(window, "SignalList").ItemsSource as List<RealtimeSignal>)?.FirstOrDefault(s => s.DisplaySymbol == coin);
        await Ui.WaitUntil(() => Signal("BTC") != null);
        // BTC is both held and over threshold, ARB only over threshold, and ETH only held.
        Assert.Equal(("已持有 · 达到阈值", "达到阈值", "已持有"), (Signal("BTC")!.StatusText, Signal("ARB")!.StatusText, Signal("ETH")!.StatusText));

        Ui.Find<ListBox>(window, "SignalList").SelectedItem = Signal("BTC");
        // Selecting a signal loads its candles, and the title prefix reports the symbol, interval
        // and candle count.
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(window, "ChartTitle").Text!.StartsWith("BTC · 1h K 线 · 20 根"));

        // After the switch, held marks are recomputed for account 3: BTC is no longer held and
        // DOGE is.
        shell.SwitchAccount(3);
        await Ui.WaitUntil(() => Signal("BTC") is { IsHeld: false });
        Assert.True(Signal("DOGE")!.IsHeld);
    }

    [AvaloniaFact]
    public async Task Account_card_click_switches_the_account_and_the_selector_follows()
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        ((ShellView)window.Content!).NavigateTo("accounts");
        await Ui.WaitUntil(() => Items<AccountOverview>(window, "AccountCards").Count == 2);
        var cards = Items<AccountOverview>(window, "AccountCards");
        // The main account card is current and shows its position quota and holding PnL. The
        // sub-account card shows the click hint instead.
        Assert.Equal(("主账户", true, "4 / 5", "-19.40 USDT"), (cards[0].AccountType, cards[0].IsCurrent, cards[0].PositionText, cards[0].HoldingPnlText));
        Assert.Equal(("子账户", false, "单击卡片切换账户"), (cards[1].AccountType, cards[1].IsCurrent, cards[1].CardHint));

        // Tag is compared by reference, so the button must carry this exact AccountOverview
        // instance.
        Ui.Click(Ui.Find<ItemsControl>(window, "AccountCards").GetLogicalDescendants().OfType<Button>().First(b => b.Tag == cards[1]));
        // The list pattern waits for a reloaded list of exactly two cards with the second one
        // current.
        await Ui.WaitUntil(() => Items<AccountOverview>(window, "AccountCards") is [_, { IsCurrent: true }]);

        Assert.Equal(3, App.Api.Session.SubUserId);
        Assert.Equal(3, (Ui.Find<ComboBox>(window, "AccountSelector").SelectedItem as ComboBoxItem)?.Tag);
    }
}
