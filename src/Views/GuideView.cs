/*
 * Builds a scrollable help page entirely in code, listing each sidebar page's name above a muted
 * one-line description of its use. The rows come from the static Pages table in order. Themed
 * binds each description's colour to a theme resource so it follows resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace SelneVo.Suki.Views;

/// <summary>A static page: what each sidebar page is for.</summary>
public class GuideView : UserControl
{
    /// <summary>
    /// The array order is the display order, so adding a row here needs no other change.
    /// </summary>
    private static readonly (string Page, string Use)[] Pages =
    {
        ("账户总览", "资产、持仓盈亏、引擎状态和待办事项一览，授权也在这里续期。"),
        ("当前持仓", "策略持有的仓位、止盈止损状态，可手动平仓。"),
        ("平仓记录", "按交易日查看已平仓的交易和收益，可按原因与日期筛选。"),
        ("资金流水", "交易所账单中的充值、提现、划转与交易资金变动，按币种、类别、方向和天数筛选。"),
        ("收益分析", "已实现收益的走势、胜率和平仓原因分布。"),
        ("交易日历", "按日历查看每日的交易笔数与盈亏。"),
        ("候选机会", "已达到首跌阈值、正在等待反弹确认的币种。"),
        ("实时扫描器", "全市场实时跌幅扫描与K线。"),
        ("多账户视图", "主账户与子账户的资产概览，点击卡片切换账户。"),
        ("风控告警", "系统发现的风险事件，确认后移出未处理列表。"),
        ("更新中心", "客户端新版本与更新说明，可下载并安装。"),
        ("操作日志", "本账户的操作与系统记录，保留期内可分页查看。"),
        ("账户设置", "交易所接口密钥、推送通知和个人资料。"),
    };

    public GuideView()
    {
        var list = new StackPanel { Spacing = 12 };
        foreach (var (page, use) in Pages)
        {
            list.Children.Add(new StackPanel
            {
                Spacing = 3,
                Children =
                {
                    new TextBlock { Text = page, FontWeight = FontWeight.SemiBold },
                    Themed(new TextBlock { Text = use, FontSize = 14, TextWrapping = TextWrapping.Wrap }, TextBlock.ForegroundProperty, "GARROREX.TextMuted"),
                },
            });
        }
        // The list sits under a title inside a bordered panel, and the ScrollViewer adds a
        // vertical scrollbar only when the content overflows.
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(22),
                Spacing = 14,
                Children =
                {
                    new TextBlock { Text = "使用说明", FontSize = 30, FontWeight = FontWeight.SemiBold },
                    new Border { Classes = { "admin-filter" }, Child = list },
                },
            },
        };
    }

    /// <summary>
    /// Binds to the resource instead of reading it once, so the property updates whenever the
    /// resource under that key changes. It returns the element so the call can sit inline in an
    /// object initializer.
    /// </summary>
    private static T Themed<T>(T element, AvaloniaProperty property, string resourceKey) where T : StyledElement
    {
        element.Bind(property, element.GetResourceObservable(resourceKey));
        return element;
    }
}
