/*
 * Builds the closed-position history view entirely in code. InitializeLayout registers two
 * deferred resources and the styles. It then fills a four-row grid with a header, a filter panel,
 * a grouped table, a pager footer and an overlaid error banner. Each control that other members
 * need is kept in a field and also registered under the same name in one NameScope. That scope is
 * attached to the view and completed only after every section exists. Most colours are GARROREX.*
 * keys bound as dynamic resources, so styles and bound properties follow later changes to those
 * brushes. The buttons and the reason selector feed Refresh_Click, Filter_Click, Filter_Changed,
 * Reset_Click, Previous_Click and Next_Click.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;

namespace SelneVo.Suki.Views;

public partial class HistoryView : UserControl
{
    /// <summary>
    /// These fields start as null-forgiven placeholders and are assigned only inside
    /// InitializeLayout, through Register. Any code that reads them must therefore run after that
    /// method.
    /// </summary>
    private TextBlock HistorySummaryText = null!;
    private TextBlock HistoryWinRateText = null!;
    private TextBlock HistoryFilterText = null!;
    private TextBlock HistoryPnlText = null!;
    private TextBox SymbolBox = null!;
    private ComboBox ReasonBox = null!;
    private CalendarDatePicker FromDate = null!;
    private CalendarDatePicker ToDate = null!;
    private ItemsControl HistoryGroups = null!;
    private StackPanel EmptyPanel = null!;
    private TextBlock TotalText = null!;
    private TextBlock PageText = null!;
    private Border ErrorPanel = null!;
    private TextBlock ErrorText = null!;

    /// <summary>
    /// Order matters here: resources and styles are added before the content tree, every section
    /// registers into the same scope, and the scope is completed last.
    /// </summary>
    private void InitializeLayout()
    {
        // This one scope collects every named control from all four builders. It is attached to
        // the view only after all of them have run.
        var nameScope = new NameScope();

        var resources = (ResourceDictionary)Resources;
        // AddDeferred stores the builder method, not a value, so BuildAssetBackground runs on the
        // first lookup of the key rather than here.
        resources.AddDeferred("AssetBackground", BuildAssetBackground);
        resources.AddDeferred("AssetForeground", BuildAssetForeground);

        AddStyles();

        // Header and filter rows size to their content. The table row takes all remaining height,
        // so only the table grows with the window. The footer stays at its natural height at the
        // bottom.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            Margin = new Thickness(22),
            RowSpacing = 14
        };
        Content = root;

        // The header sets no Grid.Row, so it lands in row 0 by default. Each of the other builders
        // sets its own row.
        root.Children.Add(CreateHeader());
        root.Children.Add(CreateFilterPanel(nameScope));
        root.Children.Add(CreateTable(nameScope));
        root.Children.Add(CreateFooter(nameScope));
        // The error panel is added last, so at equal ZIndex it draws above every earlier child it
        // overlaps.
        root.Children.Add(CreateErrorPanel(nameScope));

        // Complete marks the scope as finished, which is why it follows every Register call made
        // by the builders above.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private void AddStyles()
    {
        // Setters use DynamicResource, so rows repaint when the GARROREX.* brushes change at
        // runtime, for example on a theme switch.
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("history-row"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.TableRow")),
            new Setter(Border.BorderBrushProperty, Resource("GARROREX.BorderSubtle")),
            new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
            new Setter(Decorator.PaddingProperty, new Thickness(18, 14)),
            new Setter(Layoutable.MinHeightProperty, 76d)));

        // This selector adds the pointerover pseudo-class to the base row selector. While the
        // pointer is over a row, these background and border values replace the base ones.
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("history-row").Class(":pointerover"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.TableRowHover")),
            new Setter(Border.BorderBrushProperty, Resource("GARROREX.BorderStrong"))));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("history-day"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.TableHeader")),
            new Setter(Border.BorderBrushProperty, Resource("GARROREX.BorderSubtle")),
            new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
            new Setter(Decorator.PaddingProperty, new Thickness(16, 10))));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("account-chip"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.NeutralTagBackground")),
            new Setter(Border.BorderBrushProperty, Resource("GARROREX.BorderStrong")),
            new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
            new Setter(Decorator.PaddingProperty, new Thickness(9, 4))));

        // Descendant() makes the chip's text colour and size reach any TextBlock nested inside a
        // chip Border, not only a direct child.
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("account-chip").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Resource("GARROREX.NeutralTagText")),
            new Setter(TextBlock.FontSizeProperty, 12d)));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("profit-pill"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.PositiveBackground")),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
            new Setter(Decorator.PaddingProperty, new Thickness(9, 5))));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("profit-pill").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Resource("GARROREX.PositiveText"))));

        // A pill carrying both profit-pill and loss matches this style as well as the plain
        // profit-pill one. Added later, it supplies the loss background in place of the positive
        // one.
        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("profit-pill").Class("loss"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.LossBackground"))));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("profit-pill").Class("loss").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Resource("GARROREX.LossText"))));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("reason-tag"),
            new Setter(Border.BackgroundProperty, Resource("GARROREX.PanelSoft")),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
            new Setter(Decorator.PaddingProperty, new Thickness(7, 3))));

        Styles.Add(CreateStyle(x => x.OfType<Border>().Class("reason-tag").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Resource("GARROREX.TextDim")),
            new Setter(TextBlock.FontSizeProperty, 12d)));

        // Each entry holds an extra class name, a background key and a text key. A reason-tag
        // whose extra class is not listed keeps the neutral colours set just above. For example,
        // class "stop" gets the loss background and loss text.
        var reasonTags = new (string Class, string Background, string Foreground)[]
        {
            ("fixed", "GARROREX.PositiveBackground", "GARROREX.PositiveText"),
            ("trailing", "GARROREX.WarningBackground", "GARROREX.WarningText"),
            ("manual", "GARROREX.AccentSoft", "GARROREX.AccentText"),
            ("stop", "GARROREX.LossBackground", "GARROREX.LossText"),
            ("swap", "GARROREX.PremiumViolet", "GARROREX.AccentText"),
            ("expiry", "GARROREX.AccentSoft", "GARROREX.AccentText")
        };

        foreach (var tag in reasonTags)
        {
            // Since C# 5 each foreach iteration has its own tag variable, so each selector lambda
            // captures its own class name rather than the last one.
            Styles.Add(CreateStyle(x => x.OfType<Border>().Class("reason-tag").Class(tag.Class),
                new Setter(Border.BackgroundProperty, Resource(tag.Background))));

            Styles.Add(CreateStyle(x => x.OfType<Border>().Class("reason-tag").Class(tag.Class).Descendant().OfType<TextBlock>(),
                new Setter(TextBlock.ForegroundProperty, Resource(tag.Foreground))));
        }
    }

    private Grid CreateHeader()
    {
        // The title panel stretches in the star column. The refresh button keeps its natural width
        // in column 1 at the right edge.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var titlePanel = new StackPanel { Spacing = 4 };
        titlePanel.Children.Add(new TextBlock
        {
            Text = "平仓记录",
            FontSize = 30,
            FontWeight = FontWeight.SemiBold
        });
        titlePanel.Children.Add(BindResource(new TextBlock
        {
            Text = "按交易日回顾已实现收益与策略平仓结果",
            FontSize = 14
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim"));
        header.Children.Add(titlePanel);

        var refreshButton = new Button { Content = "刷新", Classes = { "Flat", "Rounded" } };
        Grid.SetColumn(refreshButton, 1);
        refreshButton.Click += Refresh_Click;
        header.Children.Add(refreshButton);

        return header;
    }

    private Border CreateFilterPanel(NameScope nameScope)
    {
        // AddStyles defines no admin-filter style, so within this method only the padding is set
        // on this border.
        var filterBorder = new Border
        {
            Classes = { "admin-filter" },
            Padding = new Thickness(16)
        };
        Grid.SetRow(filterBorder, 1);

        var filterGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            RowSpacing = 12
        };
        filterBorder.Child = filterGrid;

        // Summary row layout: the icon, texts and filter chip take the star column. The page PnL
        // value and its label follow at natural width on the right.
        var summaryGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            ColumnSpacing = 16
        };
        filterGrid.Children.Add(summaryGrid);

        var summaryPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        summaryGrid.Children.Add(summaryPanel);

        var iconBorder = BindResource(new Border
        {
            Width = 34,
            Height = 34,
            CornerRadius = new CornerRadius(11)
        }, Border.BackgroundProperty, "GARROREX.AccentSoft");
        // The icon brush is a fixed value, not a resource binding, so it does not change when
        // GARROREX.* brushes change.
        iconBorder.Child = new MaterialIcon
        {
            Kind = MaterialIconKind.History,
            Width = 18,
            Height = 18,
            Foreground = new ImmutableSolidColorBrush(0xFF1769D2),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        summaryPanel.Children.Add(iconBorder);

        var summaryTexts = new StackPanel { Spacing = 2 };
        // This text is only the initial content. The field is kept so other members can overwrite
        // it.
        HistorySummaryText = Register(nameScope, "HistorySummaryText", new TextBlock
        {
            Text = "等待平仓记录",
            FontSize = 15,
            FontWeight = FontWeight.SemiBold
        });
        summaryTexts.Children.Add(HistorySummaryText);
        HistoryWinRateText = Register(nameScope, "HistoryWinRateText", BindResource(new TextBlock
        {
            Text = "—",
            FontSize = 12
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim"));
        summaryTexts.Children.Add(HistoryWinRateText);
        summaryPanel.Children.Add(summaryTexts);

        var filterChip = BindResource(new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(9, 4),
            VerticalAlignment = VerticalAlignment.Center
        }, Border.BackgroundProperty, "GARROREX.AccentSoft");
        var filterChipPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        HistoryFilterText = Register(nameScope, "HistoryFilterText", BindResource(new TextBlock
        {
            Text = "全部平仓原因 · 不限日期",
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        }, TextBlock.ForegroundProperty, "GARROREX.AccentText"));
        filterChipPanel.Children.Add(HistoryFilterText);
        // The clear button wires to the same Reset_Click as the reset button in the query row, so
        // both controls reset through one handler.
        var clearButton = BindResource(new Button
        {
            Content = "×",
            FontSize = 12,
            Classes = { "Flat", "Rounded", "bare" }
        }, TemplatedControl.ForegroundProperty, "GARROREX.AccentText");
        ToolTip.SetTip(clearButton, "清除筛选");
        clearButton.Click += Reset_Click;
        filterChipPanel.Children.Add(clearButton);
        filterChip.Child = filterChipPanel;
        summaryPanel.Children.Add(filterChip);

        // Foreground is a local fixed brush here, so any change to the PnL colour has to set
        // Foreground directly.
        HistoryPnlText = Register(nameScope, "HistoryPnlText", new TextBlock
        {
            Text = "本页收益 —",
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            Foreground = new ImmutableSolidColorBrush(0xFF16834E),
            VerticalAlignment = VerticalAlignment.Center
        });
        Grid.SetColumn(HistoryPnlText, 1);
        summaryGrid.Children.Add(HistoryPnlText);

        var pageTotalLabel = BindResource(new TextBlock
        {
            Text = "本页合计",
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        }, TextBlock.ForegroundProperty, "GARROREX.TextMuted");
        Grid.SetColumn(pageTotalLabel, 2);
        summaryGrid.Children.Add(pageTotalLabel);

        // The symbol box gets a slightly wider share (1.2*) than the reason and date pickers (1*
        // each). The two buttons size to their content.
        var queryGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.2*,*,*,*,Auto,Auto"),
            ColumnSpacing = 9
        };
        Grid.SetRow(queryGrid, 1);
        filterGrid.Children.Add(queryGrid);

        SymbolBox = Register(nameScope, "SymbolBox", new TextBox { PlaceholderText = "搜索交易对或币种" });
        queryGrid.Children.Add(SymbolBox);

        ReasonBox = Register(nameScope, "ReasonBox", new ComboBox());
        Grid.SetColumn(ReasonBox, 1);
        // Each item's Tag carries the filter value. The first item uses an empty string, so a
        // handler reads the selected Tag, not the display text.
        ReasonBox.Items.Add(new ComboBoxItem { Content = "全部平仓原因", Tag = "" });
        ReasonBox.Items.Add(new ComboBoxItem { Content = "移动止盈", Tag = "trailing" });
        ReasonBox.Items.Add(new ComboBoxItem { Content = "止损", Tag = "stop" });
        ReasonBox.Items.Add(new ComboBoxItem { Content = "手动平仓", Tag = "manual" });
        ReasonBox.Items.Add(new ComboBoxItem { Content = "持有到期", Tag = "day" });
        // The handler is attached before SelectedIndex is set, so Filter_Changed fires during
        // construction. At that point FromDate, ToDate, HistoryGroups and the footer fields are
        // still unassigned, and the handler must not depend on them then.
        ReasonBox.SelectionChanged += Filter_Changed;
        ReasonBox.SelectedIndex = 0;
        queryGrid.Children.Add(ReasonBox);

        FromDate = Register(nameScope, "FromDate", new CalendarDatePicker { PlaceholderText = "开始日期" });
        Grid.SetColumn(FromDate, 2);
        queryGrid.Children.Add(FromDate);

        ToDate = Register(nameScope, "ToDate", new CalendarDatePicker { PlaceholderText = "结束日期" });
        Grid.SetColumn(ToDate, 3);
        queryGrid.Children.Add(ToDate);

        var queryButton = new Button { Content = "查询", Classes = { "Flat", "Rounded" } };
        Grid.SetColumn(queryButton, 4);
        queryButton.Click += Filter_Click;
        queryGrid.Children.Add(queryButton);

        var resetButton = new Button { Content = "重置", Classes = { "Flat", "Rounded" } };
        Grid.SetColumn(resetButton, 5);
        resetButton.Click += Reset_Click;
        queryGrid.Children.Add(resetButton);

        return filterBorder;
    }

    private Border CreateTable(NameScope nameScope)
    {
        // The inner call binds the background and the outer call binds the border brush on the
        // same Border. ClipToBounds makes the rounded corners also clip the header and rows
        // inside.
        var tableBorder = BindResource(BindResource(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16),
            ClipToBounds = true
        }, Border.BackgroundProperty, "GARROREX.PanelBackground"), Border.BorderBrushProperty, "GARROREX.Border");
        Grid.SetRow(tableBorder, 2);

        var tableGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        tableBorder.Child = tableGrid;

        var headerBorder = BindResource(BindResource(new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(16, 12)
        }, Border.BackgroundProperty, "GARROREX.TableHeader"), Border.BorderBrushProperty, "GARROREX.BorderSubtle");
        // The six proportional columns with 14px spacing line up the headers below. Row content
        // only aligns with them if it uses the same proportions.
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.4*,1.15*,1.25*,1.15*,0.85*,0.65*"),
            ColumnSpacing = 14
        };
        headerGrid.Children.Add(CreateColumnHeader("资产", 0, TextAlignment.Left));
        headerGrid.Children.Add(CreateColumnHeader("账户", 1, TextAlignment.Left));
        headerGrid.Children.Add(CreateColumnHeader("平仓价 / 数量", 2, TextAlignment.Right));
        headerGrid.Children.Add(CreateColumnHeader("收益 / 收益率", 3, TextAlignment.Right));
        headerGrid.Children.Add(CreateColumnHeader("平仓原因", 4, TextAlignment.Center));
        headerGrid.Children.Add(CreateColumnHeader("时间", 5, TextAlignment.Right));
        headerBorder.Child = headerGrid;
        tableGrid.Children.Add(headerBorder);

        var scrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetRow(scrollViewer, 1);
        // Avalonia calls the Func once for each group item to build that item's visual tree.
        // BuildHistoryGroupTemplate therefore decides how one group renders.
        HistoryGroups = Register(nameScope, "HistoryGroups", new ItemsControl
        {
            ItemTemplate = new DataTemplate
            {
                Content = (Func<IServiceProvider, object>)BuildHistoryGroupTemplate
            }
        });
        scrollViewer.Content = HistoryGroups;
        tableGrid.Children.Add(scrollViewer);

        // The empty panel sits in the same row as the scroll viewer and is added after it, so it
        // overlays the list. It starts hidden, so showing it is a separate step from clearing the
        // items.
        EmptyPanel = Register(nameScope, "EmptyPanel", new StackPanel
        {
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsVisible = false
        });
        Grid.SetRow(EmptyPanel, 1);
        EmptyPanel.Children.Add(BindResource(new MaterialIcon
        {
            Kind = MaterialIconKind.History,
            Width = 34,
            Height = 34,
            HorizontalAlignment = HorizontalAlignment.Center
        }, TemplatedControl.ForegroundProperty, "GARROREX.TextMuted"));
        EmptyPanel.Children.Add(new TextBlock
        {
            Text = "没有找到平仓记录",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center
        });
        EmptyPanel.Children.Add(BindResource(new TextBlock
        {
            Text = "调整日期或平仓原因后再试",
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim"));
        tableGrid.Children.Add(EmptyPanel);

        return tableBorder;
    }

    /// <summary>
    /// Builds one table header cell. It shares a single dim foreground key and font size and varies
    /// only text, column and alignment, so the header grid calls it once per column.
    /// </summary>
    private static TextBlock CreateColumnHeader(string text, int column, TextAlignment alignment)
    {
        var header = BindResource(new TextBlock
        {
            Text = text,
            FontSize = 13,
            TextAlignment = alignment
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        Grid.SetColumn(header, column);
        return header;
    }

    private Grid CreateFooter(NameScope nameScope)
    {
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(footer, 3);

        // TotalText gets no initial text, so the footer's left side is blank until other code
        // assigns it.
        TotalText = Register(nameScope, "TotalText", BindResource(new TextBlock { FontSize = 13 },
            TextBlock.ForegroundProperty, "GARROREX.TextDim"));
        footer.Children.Add(TotalText);

        var pager = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        Grid.SetColumn(pager, 1);

        var previousButton = new Button { Content = "上一页", Classes = { "Flat", "Rounded" } };
        previousButton.Click += Previous_Click;
        pager.Children.Add(previousButton);

        // The page indicator border binds two resources with the same nested pattern as the table
        // border.
        var pageBorder = BindResource(BindResource(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(11, 6)
        }, Border.BackgroundProperty, "GARROREX.PanelSoft"), Border.BorderBrushProperty, "GARROREX.Border");
        // PageText has no initial text and no colour binding, so it uses the inherited foreground.
        PageText = Register(nameScope, "PageText", new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 13
        });
        pageBorder.Child = PageText;
        pager.Children.Add(pageBorder);

        var nextButton = new Button { Content = "下一页", Classes = { "Flat", "Rounded" } };
        nextButton.Click += Next_Click;
        pager.Children.Add(nextButton);

        footer.Children.Add(pager);
        return footer;
    }

    private Border CreateErrorPanel(NameScope nameScope)
    {
        // The error banner starts hidden and has fixed brushes, so its colours do not follow theme
        // resources.
        ErrorPanel = Register(nameScope, "ErrorPanel", new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0x12D14343),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Right
        });
        // With no Grid.Row it starts at row 0, and spanning all four rows lets Top and Right
        // alignment place it at the top-right corner above the header. Its MaxWidth of 460 on the
        // text keeps it from covering the full width.
        Grid.SetRowSpan(ErrorPanel, 4);

        ErrorText = Register(nameScope, "ErrorText", new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFB33A3A),
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 460
        });
        ErrorPanel.Child = ErrorText;

        return ErrorPanel;
    }

    /// <summary>
    /// Style invokes the selector function with no parent selector to build the final selector. The
    /// setters are added in argument order.
    /// </summary>
    private static Style CreateStyle(Func<Selector?, Selector> selector, params Setter[] setters)
    {
        var style = new Style(selector);
        foreach (var setter in setters)
        {
            style.Setters.Add(setter);
        }
        return style;
    }

    /// <summary>
    /// Each call creates a new extension instance for the key. The value is resolved from resources
    /// in the target's tree, so a control only gets a value once it is in a tree where the key
    /// exists.
    /// </summary>
    private static DynamicResourceExtension Resource(string key) => new(key);

    /// <summary>
    /// Returns the same target so calls can nest or sit inside an initializer and a Register call.
    /// Nesting twice binds two different properties on one object.
    /// </summary>
    private static T BindResource<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        target.Bind(property, Resource(key));
        return target;
    }

    /// <summary>
    /// Setting Name and registering in the scope keeps both lookups consistent. Every name used in
    /// this view is registered once, and each matches its field name.
    /// </summary>
    private static T Register<T>(NameScope nameScope, string name, T control) where T : Control
    {
        control.Name = name;
        nameScope.Register(name, control);
        return control;
    }
}
