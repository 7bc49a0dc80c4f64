/*
 * Builds in code the visual for one log entry: a bordered three-column row holding a level badge,
 * a wrapping message and a muted timestamp, each bound by property name to the entry used as the
 * item's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace SelneVo.Suki.Views;

public partial class AdminUserDetailView : UserControl
{
    /// <summary>
    /// The factory ignores its data and parent arguments, so each item gets a fresh, identical tree
    /// whose bindings resolve against its DataContext.
    /// </summary>
    private static readonly FuncDataTemplate<object> LogItemTemplate = new((_, _) => BuildLogItem());

    private static Control BuildLogItem()
    {
        var item = new Border();
        item.Classes.Add("detail-list-item");

        // The star column takes the width left after the two Auto columns, so long messages wrap
        // rather than push the timestamp aside.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 10
        };
        item.Child = grid;

        var level = new Border();
        level.Classes.Add("log-level");
        // While a bound flag is true the badge carries that class for styles to recolor it; both
        // classes apply if both flags are true.
        level.BindClass("warning", new Binding("IsWarning"), null!);
        level.BindClass("danger", new Binding("IsError"), null!);
        level.VerticalAlignment = VerticalAlignment.Top;

        var levelText = new TextBlock();
        levelText.Bind(TextBlock.TextProperty, new Binding("LevelText"));
        level.Child = levelText;
        grid.Children.Add(level);

        var message = new TextBlock();
        Grid.SetColumn(message, 1);
        message.Bind(TextBlock.TextProperty, new Binding("Message"));
        message.FontSize = 13;
        message.TextWrapping = TextWrapping.Wrap;
        grid.Children.Add(message);

        var createdAt = new TextBlock();
        Grid.SetColumn(createdAt, 2);
        createdAt.Bind(TextBlock.TextProperty, new Binding("CreatedAt"));
        createdAt.FontSize = 11;
        // Binding to the resource observable keeps the colour in step if that resource changes at
        // runtime.
        createdAt.Bind(TextBlock.ForegroundProperty, createdAt.GetResourceObservable("GARROREX.TextMuted"));
        createdAt.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(createdAt);

        return item;
    }
}
