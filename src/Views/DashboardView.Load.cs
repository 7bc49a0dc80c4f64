/*
 * Loads the dashboard data, fills the page with it, and builds the row controls and chart that
 * show it. LoadAsync fetches data through App.Api and keeps it in _data. On success it hides the
 * error panel and calls Fill; on failure it shows the exception message. Fill writes the status,
 * license, metric and asset texts, hands holdings and derived to-dos to the item lists, and calls
 * DrawChart. DrawChart reads _data and the canvas size, so resizing redraws it. The row builders
 * bind by property name and show nothing until their DataContext is an item with those properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// Builds one to-do card: an icon column, a body with symbol and description on one row and
    /// wrapping detail below, and a level badge on the right. Every value is a binding resolved at
    /// runtime, so a renamed item property leaves that part blank rather than failing to compile.
    /// </summary>
    private static Control BuildTodoItem()
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10),
            Margin = new Thickness(0, 0, 0, 7)
        };
        card.Bind(Border.BackgroundProperty, new Binding("BackgroundBrush"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 9
        };
        card.Child = grid;

        var icon = new TextBlock
        {
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Top
        };
        icon.Bind(TextBlock.TextProperty, new Binding("Icon"));
        grid.Children.Add(icon);

        var body = new StackPanel { Spacing = 2 };
        Grid.SetColumn(body, 1);
        grid.Children.Add(body);

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        body.Children.Add(header);

        var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
        symbol.Bind(TextBlock.TextProperty, new Binding("Symbol"));
        symbol.Bind(TextBlock.ForegroundProperty, new Binding("AccentBrush"));
        header.Children.Add(symbol);

        var description = new TextBlock { FontSize = 13 };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        // GetResourceObservable keeps this brush following the resource when the theme changes.
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("GARROREX.TextSecondary"));
        header.Children.Add(description);

        var detail = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        detail.Bind(TextBlock.ForegroundProperty, detail.GetResourceObservable("GARROREX.NavText"));
        body.Children.Add(detail);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(badge, 2);
        badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("GARROREX.AccentSoft"));
        grid.Children.Add(badge);

        var level = new TextBlock { FontSize = 10 };
        level.Bind(TextBlock.TextProperty, new Binding("LevelText"));
        level.Bind(TextBlock.ForegroundProperty, new Binding("AccentBrush"));
        badge.Child = level;

        return card;
    }

    /// <summary>
    /// Assigned only when the fetch succeeds, so a failed reload keeps the previous data for
    /// DrawChart.
    /// </summary>
    private DashboardData? _data;

    /// <summary>Reads the dashboard of the account that the session selects and fills the page.</summary>
    private async Task LoadAsync()
    {
        try
        {
            // An exception from the fetch or from Fill reaches the catch; if Fill throws midway,
            // the fields already written stay on the page beneath the error panel.
            _data = await App.Api.GetDashboardAsync();
            ErrorPanel.IsVisible = false;
            Fill(_data);
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    /// <summary>
    /// Only zero and positive values get a leading plus sign; 0 gives "+" followed by the formatted
    /// zero.
    /// </summary>
    private static string Signed(double value) => (value >= 0 ? "+" : "") + Format.Usdt(value);

    /// <summary>
    /// True selects the positive-text brush and false the loss brush.
    /// </summary>
    private static IBrush StateBrush(bool ok) => ThemeManager.GetBrush(ok ? "GARROREX.PositiveText" : "GARROREX.LossText");

    private void Fill(DashboardData data)
    {
        var s = data.Summary;
        var session = App.Api.Session;
        var name = string.IsNullOrWhiteSpace(session.DisplayName) ? session.UserName : session.DisplayName;
        var hour = DateTime.Now.Hour;
        // The greeting depends on the local hour: before 12, from 12 to 17, and from 18 onward;
        // hour 17 still gets the afternoon text.
        GreetingText.Text = (hour < 12 ? "上午好，" : hour < 18 ? "下午好，" : "晚上好，") + name;
        // The avatar shows the name's first character in upper case, or "?" for an empty name.
        AvatarText.Text = name.Length > 0 ? name[..1].ToUpperInvariant() : "?";
        static string AccountName(PositionByAccount a) => string.IsNullOrWhiteSpace(a.NickName) ? a.UserName : a.NickName;
        // The sub-account match by id takes priority; otherwise the account whose user name equals
        // the session's is used for the asset note.
        var sub = s.PositionByAccount.FirstOrDefault(a => a.UserId == session.SubUserId);
        var own = sub ?? s.PositionByAccount.FirstOrDefault(a => a.UserName == session.UserName);
        // Without a sub-account match, several accounts mean a combined scope counting all but one
        // as sub-accounts (3 accounts gives 2); a single or empty list shows the current-account
        // text.
        ScopeText.Text = sub != null
            ? "子账户 " + AccountName(sub)
            : s.PositionByAccount.Count > 1 ? $"主账户及 {s.PositionByAccount.Count - 1} 个子账户汇总" : "当前账户";

        // Emergency stop outranks the heartbeat, and the dot is positive only when the engine is
        // alive and not stopped.
        var engine = s.EmergencyStop ? "紧急停止" : s.EngineAlive ? "运行中" : "已停止";
        HeroEngineText.Text = "引擎 " + engine;
        EngineText.Text = engine;
        HeroEngineDot.Fill = EngineDot.Fill = StateBrush(s.EngineAlive && !s.EmergencyStop);
        TradingText.Text = s.LiveTrading ? "实盘" : "模拟";
        HeroTradeText.Text = "交易模式 " + TradingText.Text;
        // Simulated trading gets the warning brush, not the loss brush.
        TradingDot.Fill = ThemeManager.GetBrush(s.LiveTrading ? "GARROREX.PositiveText" : "GARROREX.WarningText");
        ExchangeText.Text = s.ExchangeOk ? "正常" : "异常";
        HeroExchangeText.Text = "交易所 " + ExchangeText.Text;
        ExchangeDot.Fill = StateBrush(s.ExchangeOk);
        HeroPositionText.Text = $"持仓额度 {s.PositionCount}/{s.MaxPositions}";
        // Any non-blank cache error replaces the update time.
        CacheTimeText.Text = string.IsNullOrWhiteSpace(s.CacheError) ? "数据更新于 " + Format.Date(s.CacheTime) : "数据缓存异常：" + s.CacheError;

        // A null expiry is passed as an empty string; permanent licenses show their expiry text
        // without the prefix.
        var license = LicenseStatus.From(session.ExpireAt ?? "");
        LicenseRemainingText.Text = license.RemainingText;
        LicenseExpireText.Text = license.IsPermanent ? license.ExpireAtText : "到期 " + license.ExpireAtText;

        TotalValueText.Text = Format.Number(s.TotalValue);
        TotalHoldingPnlText.Text = "持仓浮盈亏 " + Signed(s.TotalHoldingPnl);
        HoldingPnlHeroText.Text = Signed(s.TotalHoldingPnl);
        HoldingPnlScopeText.Text = $"现货 {Signed(s.SpotHoldingPnl)} · 合约 {Signed(s.ContractPnl)}";
        FuturesHeroText.Text = Format.Usdt(s.FuturesTotal);
        TotalProfitText.Text = Signed(s.TotalProfit);
        ClosedCountText.Text = $"已平仓 {s.ClosedCount} 笔 · 胜率 {Format.Percent(s.WinRate, 1)}";

        // The asset card shows the selected account alone; the metric cards above sum its scope.
        var asset = s.AccountAsset;
        // Falls back to the session name and the summary's position count when no matching account
        // was found.
        AssetStructureNote.Text = $"{(own == null ? name : AccountName(own))} · 持仓 {own?.Count ?? s.PositionCount} 个";
        CardTotalValueText.Text = Format.Number(asset.TotalValue);
        CardTotalPnlText.Text = "持仓浮盈亏 " + Signed(asset.TotalHoldingPnl);
        SpotUsdtLabel.Text = "现货 USDT";
        SpotUsdtText.Text = Format.Usdt(asset.SpotUsdt);
        FuturesTotalText.Text = Format.Usdt(asset.FuturesTotal);
        HoldingValueText.Text = Format.Usdt(asset.SpotHoldingMarket);
        FuturesPnlText.Text = Signed(asset.ContractPnl);

        PositionItems.ItemsSource = data.Holdings;
        var todos = BuildTodos(data, license);
        TodoItems.ItemsSource = todos;
        TodoCountText.Text = $"{todos.Count} 项";
        TodoEmptyText.IsVisible = todos.Count == 0;
        // Runs last, after LoadAsync has stored this data in _data, which DrawChart reads.
        DrawChart();
    }

    /// <summary>The to-do list from the data the page holds, most urgent first.</summary>
    private static List<DashboardTodoItem> BuildTodos(DashboardData data, LicenseStatus license)
    {
        var s = data.Summary;
        var items = new List<DashboardTodoItem>();
        void Add(int level, string icon, string symbol, string description, string detail) =>
            items.Add(new DashboardTodoItem { Level = level, Icon = icon, Symbol = symbol, Description = description, Detail = detail });

        // An emergency stop is reported instead of a missing heartbeat, never both.
        if (s.EmergencyStop)
            Add(0, "✖", "引擎", "紧急停止", "策略已紧急停止，不会开仓和平仓。");
        else if (!s.EngineAlive)
            Add(0, "✖", "引擎", "未运行", "交易引擎没有心跳，持仓暂不受策略管理。");
        if (!s.ExchangeOk)
            Add(1, "⚠", "交易所", "连接异常", "交易所接口不可用，请检查接口密钥。");
        // An expired license is level 0; one expiring soon is level 1 and uses the remaining text
        // as its description.
        if (license.IsExpired)
            Add(0, "◔", "授权", "已过期", "授权已过期，请续期后继续使用。");
        else if (license.IsExpiringSoon)
            Add(1, "◔", "授权", license.RemainingText, $"授权将于 {license.ExpireAtText} 到期，请及时续期。");
        // Each holding can add up to three items, in this order.
        foreach (var h in data.Holdings)
        {
            if (h.HasBalanceShortfall)
                Add(1, "⚠", h.DisplaySymbol, "余额不足", h.BalanceNoteText);
            if (h.HasUntrackedBalance)
                Add(2, "ℹ", h.DisplaySymbol, "未记账余额", h.BalanceNoteText);
            if (!h.CanClose)
                Add(2, "⊘", h.DisplaySymbol, "暂不可平仓", h.CloseBlockReason);
        }
        // Pending candidates are level 3 and so sort after everything else.
        foreach (var c in data.PendingCandidates)
            Add(3, "◎", c.DisplaySymbol, "待入场观察", $"累计跌幅 {c.DropText} · 距反弹 {c.ReboundDistanceText} · 已观察 {c.PendingDaysText}");
        // OrderBy is stable, so items of equal level keep insertion order: engine, exchange,
        // license, holdings, then candidates.
        return items.OrderBy(i => i.Level).ToList();
    }

    /// <summary>One row of the positions snapshot, in the four columns of its header.</summary>
    private static Control BuildPositionItem()
    {
        // Maps the bound IsProfit flag to the positive or loss brush.
        var profitBrush = new FuncValueConverter<bool, IBrush>(p => StateBrush(p));
        // Right-aligned text bound to the given path, 14 points unless a size is passed.
        TextBlock Cell(string path, double size = 14)
        {
            var text = new TextBlock { FontSize = size, TextAlignment = TextAlignment.Right };
            text.Bind(TextBlock.TextProperty, new Binding(path));
            return text;
        }

        var symbol = Cell("DisplaySymbol", 15);
        symbol.FontWeight = FontWeight.SemiBold;
        symbol.TextAlignment = TextAlignment.Left;
        var account = Themed(Cell("AccountDisplay", 12), TextBlock.ForegroundProperty, "GARROREX.TextDim");
        account.TextAlignment = TextAlignment.Left;
        var price = Cell("CurrentPriceUsdText");
        Grid.SetColumn(price, 1);
        var value = Cell("ValueText");
        Grid.SetColumn(value, 2);
        // Amount above percentage; both take their colour from IsProfit through the converter.
        var profit = new StackPanel { Children = { Cell("ProfitText"), Cell("ProfitPctText", 12) } };
        foreach (var text in profit.Children)
            text.Bind(TextBlock.ForegroundProperty, new Binding("IsProfit") { Converter = profitBrush });
        Grid.SetColumn(profit, 3);

        // The first column gets 1.25 of 4.25 star units, about 29 percent of the width left after
        // spacing.
        return Themed(new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 8),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("1.25*,*,*,*"),
                ColumnSpacing = 8,
                Margin = new Thickness(0, 0, 4, 0),
                Children = { new StackPanel { Spacing = 2, Children = { symbol, account } }, price, value, profit },
            },
        }, Border.BorderBrushProperty, "GARROREX.BorderSubtle");
    }

    /// <summary>
    /// Bar geometry comes from the canvas bounds, so each size change rebuilds the chart.
    /// </summary>
    private void ChartCanvas_SizeChanged(object? sender, SizeChangedEventArgs e) => DrawChart();

    /// <summary>Bars of the daily closed net profit of the last 14 days, up green and down red from the zero line.</summary>
    private void DrawChart()
    {
        // Clearing first keeps redraws from stacking shapes.
        ChartCanvas.Children.Clear();
        var closes = _data?.RecentClosed ?? new List<ClosedPosition>();
        // Fourteen dates, from thirteen days ago through today.
        var days = Enumerable.Range(-13, 14).Select(i => DateTime.Today.AddDays(i)).ToList();
        // Closes whose time does not parse are skipped; each day sums the Profit of closes on that
        // date.
        var sums = days.Select(d => closes.Where(c => DateTime.TryParse(c.ClosedTime, out var t) && t.Date == d).Sum(c => c.Profit)).ToList();
        // The total text and colour are set before the size check, so they update even when the
        // canvas has no size yet.
        ChartProfitText.Text = Signed(sums.Sum());
        ChartProfitText.Foreground = StateBrush(sums.Sum() >= 0);
        // The bottom 20 pixels are kept for the date labels.
        double width = ChartCanvas.Bounds.Width, height = ChartCanvas.Bounds.Height - 20;
        if (width <= 0 || height <= 0)
            return;
        // Top is clipped at zero and range spans top to the lowest sum clipped at zero. The 1e-9
        // floor avoids dividing by zero when every day is zero. Example: max 30, min -10, height
        // 200 gives range 40 and the zero line at 150.
        var top = Math.Max(0, sums.Max());
        var range = Math.Max(top - Math.Min(0, sums.Min()), 1e-9);
        var zero = top / range * height;
        // Each bar is 60 percent of its slot and starts 20 percent in, which centres it.
        var slot = width / days.Count;
        ChartCanvas.Children.Add(new Line { StartPoint = new Point(0, zero), EndPoint = new Point(width, zero), Stroke = ThemeManager.GetBrush("GARROREX.Border"), StrokeThickness = 1 });
        for (var i = 0; i < days.Count; i++)
        {
            var bar = new Rectangle { Width = slot * 0.6, Height = Math.Abs(sums[i]) / range * height, RadiusX = 3, RadiusY = 3, Fill = StateBrush(sums[i] >= 0) };
            Canvas.SetLeft(bar, slot * (i + 0.2));
            // Positive bars rise from the zero line and negative ones hang below it; with the
            // numbers above, 30 spans 0 to 150 and -10 spans 150 to 200.
            Canvas.SetTop(bar, sums[i] >= 0 ? zero - bar.Height : zero);
            ChartCanvas.Children.Add(bar);
            // Every other day is labelled, the odd indices, so the last label is today.
            if (i % 2 == 1)
            {
                var label = new TextBlock { Text = days[i].ToString("MM-dd"), FontSize = 10, Foreground = ThemeManager.GetBrush("GARROREX.TextDim") };
                Canvas.SetLeft(label, slot * i);
                Canvas.SetTop(label, height + 4);
                ChartCanvas.Children.Add(label);
            }
        }
    }

    private void OpenPage_Click(object? sender, RoutedEventArgs e)
    {
        // The button's string Tag is the page key; nothing happens without a ShellView ancestor.
        if (sender is Button { Tag: string tag })
            this.FindAncestorOfType<ShellView>()?.NavigateTo(tag);
    }

    /// <summary>
    /// Defers to the enclosing ShellView and does nothing if there is none.
    /// </summary>
    private void RenewLicense_Click(object? sender, RoutedEventArgs e) => this.FindAncestorOfType<ShellView>()?.ShowLicenseDialog();
}
