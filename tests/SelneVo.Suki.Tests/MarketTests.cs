using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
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
        string At(DateTime time) => time.ToString("yyyy-MM-ddTHH:mm:ss");
        var store = TestApp.Store;
        store.Trades.RemoveAll(t => t.UserId == 2);
        store.Closes.RemoveAll(c => c.UserId == 2);
        store.Trades.Add(new TradeRec { UserId = 2, Symbol = "ETH/USDT", Side = "buy", Price = 3400, Amount = 0.05, Reason = "add", Time = At(first.AddHours(9)) });
        store.Trades.Add(new TradeRec { UserId = 3, Symbol = "SOL/USDT", Side = "buy", Price = 180, Amount = 1, Reason = "first", Time = At(first.AddHours(9)) });
        store.Closes.Add(new CloseRec { UserId = 2, Symbol = "ETH/USDT", Profit = 17.5, ProfitPct = 5.1, Reason = "trailing", ClosedPrice = 3625, ClosedAmount = 0.1, ClosedTime = At(first.AddHours(10)) });
        store.Closes.Add(new CloseRec { UserId = 2, Symbol = "BTC/USDT", Profit = -4.25, Reason = "stop", ClosedTime = At(first.AddHours(-3)) });

        ((ShellView)window.Content!).NavigateTo("calendar");
        var grid = Ui.Find<UniformGrid>(window, "DayGrid");
        await Ui.WaitUntil(() => grid.Children.Count > 0);
        Ui.Click(grid.Children.OfType<Button>().First(b => Equals(b.Tag, 1)));

        Assert.Equal(((int)first.DayOfWeek + 6) % 7, grid.Children.TakeWhile(c => c is not Button).Count());
        Assert.Equal($"{first.Month} 月 1 日 · 买入 1 笔 · 卖出 1 笔 · 盈亏 +17.50 USDT", Ui.Find<TextBlock>(window, "DayTitle").Text);
        Assert.Equal(new[] { ("买入", "ETH", "加仓", "建仓"), ("卖出", "ETH", "移动止损", "+17.50 USDT") },
            Items<CalendarTrade>(window, "DayTrades").Select(t => (t.TypeText, t.DisplaySymbol, t.ReasonText, t.ProfitText)));
        Assert.Equal("本月买入 1 笔 · 卖出 1 笔 · 盈亏 +17.50 USDT · 累计盈亏 +13.25 USDT", Ui.Find<TextBlock>(window, "SummaryText").Text);
    }
}
