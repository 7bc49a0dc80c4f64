using System.ComponentModel;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using QRCoder;

namespace SelneVo.Suki.Views;

/// <summary>
/// Produces one tile per push event so users see a clean list rather than
/// wading through a flat table. Each tile exposes per-channel checkboxes.
/// </summary>
public partial class SettingsView : UserControl
{
    /// <summary>
    /// Rows are (tag, label, description); the tag is the settings key for the event. Row order is
    /// display order.
    /// </summary>
    private static readonly (string Tag, string Label, string Description)[] PushEvents = new[]
    {
        ("not_sent_trading_signal", "交易信号", "策略产生开多 / 开空 / 平仓信号时"),
        ("not_sent_order_executed", "订单成交", "MT4 实际成交(Telegram 来自 MT4 OrderNotify,bark 才走主进程)"),
        ("not_sent_trading_report", "交易报告", "周期性账户盈亏汇总"),
        ("not_sent_market_time_closed", "休市", "周末 / 节假日开始休市"),
        ("not_sent_market_time_open", "开市", "周末 / 节假日结束,市场重新开盘"),
        ("not_sent_equity_alert", "回撤警告", "权益回撤超过告警阈值"),
        ("not_sent_daily_drawdown_alert", "每日回撤警告", "当日累计回撤超阈值"),
        ("not_sent_daily_drawdown_daily_report", "每日回撤报告", "每日日终回撤快照"),
        ("not_sent_spread_alert", "点差警告", "当前点差超过允许上限"),
        ("not_sent_vpn", "VPN", "VPN 节点连接状态"),
        ("not_sent_mt4_restart", "MT4 重启提醒", "MT4 独立进程存活监控"),
        ("not_sent_congestion_period", "行情拥堵", "波动率异常 / 价格拥堵期"),
    };

    /// <summary>
    /// Tile for a single push event: label and description on the left,
    /// one checkbox per channel on the right.
    /// </summary>
    public static readonly FuncDataTemplate<PushEventSetting> PushEventTileTemplate = new((_, _) =>
    {
        var label = new TextBlock
        {
            FontSize = 13.5,
            FontWeight = FontWeight.SemiBold,
        };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));

        var description = new TextBlock
        {
            FontSize = 11.5,
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        // Bound through the resource observable rather than looked up once, so the dim colour
        // follows theme changes. It needs "GARROREX.TextDim" to exist in the resources.
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("GARROREX.TextDim"));

        var text = new StackPanel
        {
            Spacing = 2,
        };
        text.Children.Add(label);
        text.Children.Add(description);

        var telegram = new CheckBox
        {
            Content = "Telegram",
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(telegram, 1);
        // TwoWay so ticking the box writes back into the PushEventSetting; the default mode for
        // this property is not relied on.
        telegram.Bind(ToggleButton.IsCheckedProperty, new Binding("Telegram") { Mode = BindingMode.TwoWay });

        var bark = new CheckBox
        {
            Content = "Bark",
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(bark, 2);
        bark.Bind(ToggleButton.IsCheckedProperty, new Binding("Bark") { Mode = BindingMode.TwoWay });

        // Column 0 takes the remaining width for the text, so the two checkboxes stay
        // right-aligned in fixed Auto columns. The text stays in column 0 because no column is set
        // on it.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 15,
        };
        grid.Children.Add(text);
        grid.Children.Add(telegram);
        grid.Children.Add(bark);

        // The bottom margin of 8 spaces tiles stacked in a list. The styling comes from the
        // "settings-tile" class, not from properties set here.
        var tile = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Child = grid,
        };
        tile.Classes.Add("settings-tile");
        return tile;
    });

    public SettingsView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this view reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }
}

/// <summary>
/// Items the tile template binds to by the property names Label, Description, Telegram and Bark.
/// Renaming any of them silently breaks the binding. Key defaults to empty, not null.
/// </summary>
public sealed class PushEventSetting
{
    public bool Telegram { get; set; }
    public bool Bark { get; set; }
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Description { get; set; } = "";
}
