/*
 * Builds, in code, the control tree for one closed-position row: a six-column grid inside a Border
 * with the history-row class. Every cell gets its values through ReflectionBinding paths resolved
 * by name against the row's DataContext, so each path string must match a property on that object;
 * a mismatch is not caught at compile time. Colours come from two converters looked up once on the
 * view and from theme resources that stay live. Boolean properties toggle style classes, so the
 * colours and shapes for profit, loss and each close reason are defined in styles rather than
 * here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace SelneVo.Suki.Views;

public partial class HistoryView : UserControl
{
    /// <summary>
    /// 历史行模板：[币种头像 + 币种] [账户] [平仓价 / 数量] [盈亏 + 百分比] [平仓原因] [时间]
    /// </summary>
    private Control BuildHistoryRow()
    {
        // Each converter is looked up once per call; if a key is missing or the resource is not an
        // IValueConverter, the `as` cast gives null and the bindings below run with no converter.
        var assetBackground = this.FindResource("AssetBackground") as IValueConverter;
        var assetForeground = this.FindResource("AssetForeground") as IValueConverter;

        // 币种头像
        var avatarText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        avatarText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplaySymbol"));
        // Foreground here and background at the avatar below both come from Symbol, not
        // DisplaySymbol, so the colour pair follows the asset while the avatar text shows the
        // display form.
        avatarText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("Symbol") { Converter = assetForeground });

        var avatar = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(14),
            Child = avatarText,
        };
        avatar.Bind(Border.BackgroundProperty, new ReflectionBinding("Symbol") { Converter = assetBackground });

        var symbolText = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        symbolText.Bind(TextBlock.TextProperty, new ReflectionBinding("Symbol"));

        var symbolPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
        };
        symbolPanel.Children.Add(avatar);
        symbolPanel.Children.Add(symbolText);

        // 账户
        var accountText = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        accountText.Bind(TextBlock.TextProperty, new ReflectionBinding("AccountDisplay"));

        var accountChip = new Border
        {
            Classes = { "account-chip" },
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 170,
            Child = accountText,
        };
        // The column indexes 1 to 5 set here and below line up with the column definitions on the
        // grid; symbolPanel gets no index and stays in the default column 0.
        Grid.SetColumn(accountChip, 1);

        // 平仓价 / 数量
        var priceText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
        };
        priceText.Bind(TextBlock.TextProperty, new ReflectionBinding("ClosedPriceText"));

        var amountText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
        };
        // StringFormat adds a fixed prefix to the bound value, so a ClosedAmountText of "0.5" is
        // shown as "数量 0.5".
        amountText.Bind(TextBlock.TextProperty, new ReflectionBinding("ClosedAmountText") { StringFormat = "数量 {0}" });
        // GetResourceObservable keeps tracking the brush resource, so a later change to that
        // resource, such as a theme switch, recolours the text; this is unlike the one-time lookup
        // at the top of the method.
        amountText.Bind(TextBlock.ForegroundProperty, amountText.GetResourceObservable("GARROREX.TextDim"));

        var pricePanel = new StackPanel
        {
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center,
        };
        pricePanel.Children.Add(priceText);
        pricePanel.Children.Add(amountText);
        Grid.SetColumn(pricePanel, 2);

        // 盈亏
        var profitText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
        };
        profitText.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitText"));

        var profitPctText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
        };
        profitPctText.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitPctText"));

        var profitPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
        };
        profitPanel.Children.Add(profitText);
        profitPanel.Children.Add(profitPctText);

        var profitPill = new Border
        {
            Classes = { "profit-pill" },
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Child = profitPanel,
        };
        // BindClass adds "loss" while IsLoss is true and removes it when IsLoss is false; the last
        // argument is the anchor and is passed as null.
        profitPill.BindClass("loss", new ReflectionBinding("IsLoss"), null);
        Grid.SetColumn(profitPill, 3);

        // 平仓原因
        var reasonText = new TextBlock();
        reasonText.Bind(TextBlock.TextProperty, new ReflectionBinding("ReasonText"));

        var reasonTag = new Border
        {
            Classes = { "reason-tag" },
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = reasonText,
        };
        // The six flags are bound independently. If several are true at once, all their classes
        // apply and the style definitions decide which one wins. If none is true, only the base
        // reason-tag style applies.
        reasonTag.BindClass("fixed", new ReflectionBinding("IsFixedReason"), null);
        reasonTag.BindClass("trailing", new ReflectionBinding("IsTrailingReason"), null);
        reasonTag.BindClass("manual", new ReflectionBinding("IsManualReason"), null);
        reasonTag.BindClass("stop", new ReflectionBinding("IsStopReason"), null);
        reasonTag.BindClass("swap", new ReflectionBinding("IsSwapReason"), null);
        reasonTag.BindClass("expiry", new ReflectionBinding("IsExpiryReason"), null);
        Grid.SetColumn(reasonTag, 4);

        // 平仓时间
        var clockText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        clockText.Bind(TextBlock.TextProperty, new ReflectionBinding("ClosedClockText"));
        clockText.Bind(TextBlock.ForegroundProperty, clockText.GetResourceObservable("GARROREX.TextMuted"));
        Grid.SetColumn(clockText, 5);

        // The star widths add up to 6.45. In a 715 px row, the five 14 px gaps take 70 px, and
        // column 0 gets 1.4/6.45 of the remaining 645 px, which is 140 px.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.4*,1.15*,1.25*,1.15*,0.85*,0.65*"),
            ColumnSpacing = 14,
        };
        // The order children are added in does not place them; the attached Grid.Column values do.
        grid.Children.Add(symbolPanel);
        grid.Children.Add(accountChip);
        grid.Children.Add(pricePanel);
        grid.Children.Add(profitPill);
        grid.Children.Add(reasonTag);
        grid.Children.Add(clockText);

        // Each call returns a new, separate tree; the only objects shared between rows are the two
        // converter instances.
        return new Border
        {
            Classes = { "history-row" },
            Child = grid,
        };
    }
}
