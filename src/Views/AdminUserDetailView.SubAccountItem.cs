/*
 * Builds one row of a sub-account list in code. The row is a border around a three-column grid: an
 * avatar initial, a stack with the name and status, and a profit pill. Every text and state class
 * comes from a ReflectionBinding resolved by property name against the DataContext the row
 * inherits. The builder holds no data, so one factory serves any object exposing the bound names.
 * The look comes from style classes rather than from properties set here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;

namespace SelneVo.Suki.Views;

public partial class AdminUserDetailView : UserControl
{
    public AdminUserDetailView()
    {
        InitializeComponent();
    }

    // 列表项：头像首字母、名称、状态、持仓数、盈亏
    private static Control BuildSubAccountItem()
    {
        var item = new Border();
        item.Classes.Add("detail-list-item");

        // With Auto,*,Auto the avatar and profit pill size to their content and the middle column
        // takes what is left, so a long name narrows the info stack, not the pill.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 10
        };
        item.Child = grid;

        // 头像
        var avatar = new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(11)
        };
        grid.Children.Add(avatar);
        // Resource binding rather than a one-off lookup, so the avatar background follows theme
        // changes; it resolves only once the border is in a tree that holds "GARROREX.AccentSoft".
        avatar.Bind(Border.BackgroundProperty, avatar.GetResourceObservable("GARROREX.AccentSoft"));

        var initial = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFF1769D2),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 32
        };
        avatar.Child = initial;
        initial.Bind(TextBlock.TextProperty, new ReflectionBinding("Initial"));

        // 名称与状态
        var info = new StackPanel
        {
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(info, 1);
        grid.Children.Add(info);

        var name = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        };
        info.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));

        var statusRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        info.Children.Add(statusRow);

        var statusPill = new Border();
        statusPill.Classes.Add("status-pill");
        statusPill.Classes.Add("success");
        // Success is always set, and danger is added alongside it when IsDisabled is true, so
        // danger styles must override success for disabled rows.
        statusPill.BindClass("danger", new ReflectionBinding("IsDisabled"), null);
        statusRow.Children.Add(statusPill);

        var statusText = new TextBlock();
        statusPill.Child = statusText;
        statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusText"));

        var positions = new TextBlock
        {
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center
        };
        statusRow.Children.Add(positions);
        // StringFormat puts the count after the label, so a PositionCount of 3 shows as "持仓 3".
        positions.Bind(TextBlock.TextProperty, new ReflectionBinding("PositionCount") { StringFormat = "持仓 {0}" });
        positions.Bind(TextBlock.ForegroundProperty, positions.GetResourceObservable("GARROREX.TextMuted"));

        // 盈亏
        var profitPill = new Border
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(profitPill, 2);
        profitPill.Classes.Add("profit-pill");
        // Only losses get an extra class, so profit-pill alone gives the non-loss look.
        profitPill.BindClass("loss", new ReflectionBinding("IsLoss"), null);
        grid.Children.Add(profitPill);

        var profitRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7
        };
        profitPill.Child = profitRow;

        var profit = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold
        };
        profitRow.Children.Add(profit);
        profit.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitText"));

        var profitPct = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold
        };
        profitRow.Children.Add(profitPct);
        profitPct.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitPctText"));

        // The border is attached nowhere here; the caller places it and supplies its DataContext.
        return item;
    }
}
