/*
 * Shows one user's admin detail page. The constructor builds the whole control tree in code and
 * registers, by name in a NameScope, the controls it later writes into. It then starts a load that
 * fetches the user's detail and after that their sub-accounts. When both calls return, the load
 * fills those fields with formatted text, brushes and list sources; any exception along the way is
 * shown in the hidden error panel instead. Most colours come from dynamic GARROREX resources
 * through BindResource, and the back button finds the enclosing admin shell through the visual
 * tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;
using Material.Icons;
using Material.Icons.Avalonia;
using SukiUI.Controls;
using System.Linq;
using System.Text.Json;

namespace SelneVo.Suki.Views;

public partial class AdminUserDetailView : UserControl
{
    /// <summary>
    /// Every one of these fields is assigned in InitializeComponent before LoadAsync starts, so the
    /// null! initializers are never read.
    /// </summary>
    private TextBlock TitleText = null!;
    private Border UserStatusBadge = null!;
    private TextBlock StatusText = null!;
    private TextBlock AssetsText = null!;
    private Border ProfitCard = null!;
    private TextBlock ProfitText = null!;
    private TextBlock ProfitPctText = null!;
    private TextBlock ProfitNoteText = null!;
    private TextBlock PositionsCountText = null!;
    private TextBlock WinRateText = null!;
    private TextBlock WinRateNoteText = null!;
    private TextBlock BasicText = null!;
    private TextBlock ApiText = null!;
    private TextBlock ConfigText = null!;
    private ItemsControl PositionItems = null!;
    private ItemsControl SubItems = null!;
    private ItemsControl LogItems = null!;
    private Border ErrorPanel = null!;
    private TextBlock ErrorText = null!;

    /// <summary>
    /// Builds the whole view in code, then fills it once from the user's detail and sub-accounts;
    /// nothing here refreshes it afterwards.
    /// </summary>
    public AdminUserDetailView(int id)
    {
        InitializeComponent();
        // The returned task is discarded, so the constructor returns before any data arrives and
        // the view first shows its placeholder texts ("加载中", "—", "0").
        _ = LoadAsync(id);
    }

    private async Task LoadAsync(int id)
    {
        try
        {
            // The two requests run one after the other, not in parallel; if the detail call
            // throws, the sub-account call is never made and nothing below is written.
            var detail = await App.AdminApi.GetUserDetailAsync(id);
            var subs = await App.AdminApi.GetSubAccountsAsync(id);
            var pnl = detail.Pnl;
            TitleText.Text = $"用户详情 ID: {detail.Basic.Id} · {detail.Basic.DisplayName}";
            // A disabled user is shown with the loss colours.
            UserStatusBadge.Background = detail.Basic.Enabled
                ? ThemeManager.GetBrush("GARROREX.PositiveBackground")
                : ThemeManager.GetBrush("GARROREX.LossBackground");
            StatusText.Text = detail.Basic.Enabled ? "正常" : "禁用";
            StatusText.Foreground = detail.Basic.Enabled
                ? ThemeManager.GetBrush("GARROREX.AdminPositiveText")
                : ThemeManager.GetBrush("GARROREX.LossText");

            // "F2" rounds to two decimals using the current culture, e.g. 1234.5678 becomes
            // "1234.57".
            AssetsText.Text = pnl.TotalAssets.ToString("F2");
            ProfitText.Text = pnl.TotalProfit.ToString("F2");
            ProfitPctText.Text = $"{pnl.ProfitPct:F2}%";
            // Zero counts as positive: a ProfitPct of exactly 0 gets the positive brush, and the
            // same holds for TotalProfit on the card below.
            ProfitPctText.Foreground = pnl.ProfitPct >= 0
                ? ThemeManager.GetBrush("GARROREX.AdminPositiveText")
                : ThemeManager.GetBrush("GARROREX.LossText");
            ProfitCard.Background = pnl.TotalProfit >= 0
                ? ThemeManager.GetBrush("GARROREX.AdminPositiveText")
                : ThemeManager.GetBrush("GARROREX.LossText");
            ProfitNoteText.Text = $"收益 / 总资产 · ID {detail.Basic.Id}";
            PositionsCountText.Text = detail.Positions.Count.ToString();
            WinRateText.Text = $"{pnl.WinRate:F2}%";
            // Losses are derived rather than fetched: with TotalClosed 10 and WinCount 7 the note
            // reads "7 胜 / 3 负".
            WinRateNoteText.Text = $"{pnl.WinCount} 胜 / {pnl.TotalClosed - pnl.WinCount} 负";
            BasicText.Text = BuildBasicText(detail);
            ApiText.Text = BuildApiText(detail);
            ConfigText.Text = BuildConfigText(detail.Config);

            // Each position is projected to an anonymous object whose Header and Body names are
            // what the item template's bindings look up. "0.########" prints up to eight decimals
            // and drops trailing zeros, so 0.01230000 shows as "0.0123". ToList materialises the
            // projection once.
            PositionItems.ItemsSource = detail.Positions.Select(pos => new
            {
                Header = pos.DisplaySymbol,
                Body = $"开仓价 {pos.EntryPrice:0.########} · 成本 {pos.CostText} · 数量 {pos.AmountText} · 加仓 {pos.AddTimes} 次"
            }).ToList();
            // Sub-accounts and logs are handed to their ItemsControls as returned; their item
            // templates bind to the members of those items.
            SubItems.ItemsSource = subs.List;
            LogItems.ItemsSource = detail.Logs;
        }
        catch (Exception exception)
        {
            // Only the message is shown, and any controls already written before the exception
            // keep their new values.
            ErrorText.Text = exception.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    /// <summary>
    /// Any role other than exactly "admin" shows as an ordinary user, and a null invite code or
    /// timestamp is shown as "—".
    /// </summary>
    private static string BuildBasicText(AdminUserDetailData detail)
    {
        var basic = detail.Basic;
        return $"用户名：{basic.Username}\n昵称：{basic.NickName}\n角色：{(basic.Role == "admin" ? "管理员" : "普通用户")}\n" +
            $"授权码：{basic.InviteCode ?? "—"}\n注册时间：{basic.CreatedAt ?? "—"}\n最后登录：{basic.LastLoginAt ?? "—"}";
    }

    private static string BuildApiText(AdminUserDetailData detail)
    {
        var key = detail.ApiKey;
        var push = detail.Push;
        // The lock reason is appended in parentheses only when the key is locked; an unlocked key
        // adds nothing after the configured flag.
        return $"API Key：{(key.Configured ? "已配置" : "未配置")}{(key.Locked ? $"（已锁定：{key.LockedReason}）" : "")}\n" +
            $"管理员 ID：{(push.AdminId == "" ? "—" : push.AdminId)}\n频道：{(push.ChannelId == "" ? "—" : push.ChannelId)}\n" +
            $"Telegram 推送：{(push.TelegramEnabled ? "开启" : "关闭")}\nBark 推送：{(push.BarkEnabled ? "开启" : "关闭")}";
    }

    /// <summary>
    /// These values use their default ToString with no rounding, unlike the F2 figures in the stat
    /// cards.
    /// </summary>
    private static string BuildConfigText(AdminUserConfig c) =>
        $"首跌 {c.FirstDropPct}% · 首买 {c.FirstBuyAmount} USDT\n加仓跌幅 {c.AddDropPct}% · 深跌 {c.DeepDropPct}%\n" +
        $"反弹 {c.ReboundPct}% / {c.ReboundDurationSec} 秒 · 挂单 {c.PendingMaxDays} 天\n止盈 {c.ProfitTargetPct}% · 固定止盈比例 {c.FixedProfitRatio}\n" +
        $"回撤底线 {c.TrailingFloorPct}% · 最多持仓 {c.MaxPositions} · 最长持有 {c.MaxHoldingDays} 天";

    /// <summary>
    /// Builds the tree top to bottom: header, four stat cards, three info panels, two list panels,
    /// the logs panel and the error panel, all inside a vertical scroller. Every named control goes
    /// through Register so the field and the scope stay in step. The scope is attached and
    /// completed only after all registrations.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        AddStyles();

        var backButton = new Button { Content = "← 返回用户列表" };
        backButton.Classes.Add("Flat");
        backButton.Classes.Add("Rounded");
        backButton.Click += Back_Click;

        TitleText = Register(nameScope, new TextBlock { Text = "用户详情", FontSize = 24, FontWeight = FontWeight.SemiBold }, "TitleText");
        StatusText = Register(nameScope, new TextBlock { Text = "加载中", FontSize = 12, FontWeight = FontWeight.SemiBold }, "StatusText");
        BindResource(StatusText, TextBlock.ForegroundProperty, "GARROREX.AdminPositiveText");
        UserStatusBadge = Register(nameScope, new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(9, 4),
            Child = StatusText
        }, "UserStatusBadge");
        BindResource(UserStatusBadge, Border.BackgroundProperty, "GARROREX.PositiveBackground");

        var titlePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { TitleText, UserStatusBadge }
        };
        Grid.SetColumn(titlePanel, 1);

        var subtitle = new TextBlock { Text = "账户、收益与运行配置", FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
        BindResource(subtitle, TextBlock.ForegroundProperty, "GARROREX.TextMuted");
        Grid.SetColumn(subtitle, 2);

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children = { backButton, titlePanel, subtitle }
        };

        AssetsText = Register(nameScope, new TextBlock
        {
            Text = "—",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White
        }, "AssetsText");
        var assetCard = new Border
        {
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(18),
            ClipToBounds = true,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.Parse("#FF0B355E"), 0),
                    new GradientStop(Color.Parse("#FF1769D2"), 1)
                }
            },
            Child = CreateCardGrid(
                new StackPanel
                {
                    Spacing = 5,
                    Children =
                    {
                        CreateText("总资产", 13, "#FFDCEAFF"),
                        AssetsText,
                        CreateText("当前账户资产合计", 12, "#FFDCEAFF")
                    }
                },
                CreateIconBadge(MaterialIconKind.WalletOutline))
        };

        ProfitText = Register(nameScope, new TextBlock
        {
            Text = "—",
            FontSize = 24,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White
        }, "ProfitText");
        ProfitPctText = Register(nameScope, new TextBlock
        {
            Text = "—",
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brush.Parse("#FFE5FFF2"),
            VerticalAlignment = VerticalAlignment.Bottom
        }, "ProfitPctText");
        ProfitNoteText = Register(nameScope, CreateText("收益 / 总资产", 12, "#FFE5FFF2"), "ProfitNoteText");
        ProfitCard = Register(nameScope, new Border
        {
            Background = Brush.Parse("#FF16834E"),
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(18),
            ClipToBounds = true,
            Child = CreateCardGrid(
                new StackPanel
                {
                    Spacing = 5,
                    Children =
                    {
                        CreateText("累计收益", 13, "#FFE5FFF2"),
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 9,
                            Children = { ProfitText, ProfitPctText }
                        },
                        ProfitNoteText
                    }
                },
                CreateIconBadge(MaterialIconKind.TrendingUp))
        }, "ProfitCard");
        Grid.SetColumn(ProfitCard, 1);

        PositionsCountText = Register(nameScope, new TextBlock { Text = "0", FontSize = 24, FontWeight = FontWeight.SemiBold }, "PositionsCountText");
        BindResource(PositionsCountText, TextBlock.ForegroundProperty, "GARROREX.AccentText");
        var positionsIcon = new MaterialIcon
        {
            Kind = MaterialIconKind.ChartLine,
            Width = 20,
            Height = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        BindResource(positionsIcon, MaterialIcon.ForegroundProperty, "GARROREX.AccentText");
        var positionsCard = CreatePremiumCard("blue", "当前持仓", PositionsCountText, new TextBlock { Text = "当前仓位数量" }, positionsIcon);
        Grid.SetColumn(positionsCard, 2);

        WinRateText = Register(nameScope, new TextBlock { Text = "—", FontSize = 24, FontWeight = FontWeight.SemiBold }, "WinRateText");
        BindResource(WinRateText, TextBlock.ForegroundProperty, "GARROREX.AdminPositiveText");
        WinRateNoteText = Register(nameScope, new TextBlock { Text = "—" }, "WinRateNoteText");
        var winRateIcon = new MaterialIcon
        {
            Kind = MaterialIconKind.Target,
            Width = 20,
            Height = 20,
            Foreground = Brush.Parse("#FF4ADE80"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        var winRateCard = CreatePremiumCard("green", "累计胜率", WinRateText, WinRateNoteText, winRateIcon);
        Grid.SetColumn(winRateCard, 3);

        var statsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,1.12*,*,*"),
            ColumnSpacing = 12,
            Children = { assetCard, ProfitCard, positionsCard, winRateCard }
        };

        BasicText = Register(nameScope, CreateInfoText(), "BasicText");
        ApiText = Register(nameScope, CreateInfoText(), "ApiText");
        ConfigText = Register(nameScope, CreateInfoText(), "ConfigText");

        var basicPanel = CreatePanel("GARROREX.PanelBackground",
            CreateInfoSection(MaterialIconKind.AccountOutline, "#FF1769D2", "基本信息", BasicText));
        var apiPanel = CreatePanel("GARROREX.PanelSoft",
            CreateInfoSection(MaterialIconKind.Connection, "#FFA76A00", "接口与推送", ApiText),
            Brush.Parse("#FF3B3828"));
        Grid.SetColumn(apiPanel, 1);
        var configPanel = CreatePanel("GARROREX.PanelSoft",
            CreateInfoSection(MaterialIconKind.TuneVariant, "#FF1769D2", "策略参数", ConfigText));
        Grid.SetColumn(configPanel, 2);

        var infoGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            ColumnSpacing = 12,
            Children = { basicPanel, apiPanel, configPanel }
        };

        PositionItems = Register(nameScope, new ItemsControl { ItemTemplate = CreateItemTemplate(false) }, "PositionItems");
        SubItems = Register(nameScope, new ItemsControl { ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildSubAccountItem()) }, "SubItems");
        LogItems = Register(nameScope, new ItemsControl { ItemTemplate = LogItemTemplate }, "LogItems");

        var positionsPanel = CreatePanel("GARROREX.PanelBackground",
            CreateListSection("当前持仓", "成本、数量与加仓情况", MaterialIconKind.ChartDonut, PositionItems));
        var subsPanel = CreatePanel("GARROREX.PanelBackground",
            CreateListSection("子账户", "收益金额与百分比", MaterialIconKind.AccountGroupOutline, SubItems));
        Grid.SetColumn(subsPanel, 1);

        var listsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.1*,*"),
            ColumnSpacing = 12,
            Children = { positionsPanel, subsPanel }
        };

        var logsPanel = CreatePanel("GARROREX.PanelBackground",
            CreateListSection("最近日志", "账户最近操作与系统事件", MaterialIconKind.FileDocumentOutline, LogItems));

        ErrorText = Register(nameScope, new TextBlock
        {
            Foreground = Brush.Parse("#FFB33A3A"),
            TextWrapping = TextWrapping.Wrap
        }, "ErrorText");
        ErrorPanel = Register(nameScope, new Border
        {
            IsVisible = false,
            Background = Brush.Parse("#12D14343"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(11),
            Child = ErrorText
        }, "ErrorPanel");

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(22),
                Spacing = 14,
                Children = { headerGrid, statsGrid, infoGrid, listsGrid, logsPanel, ErrorPanel }
            }
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// These styles are local to this view; the log template (LogItemTemplate) adds the log-level,
    /// warning and danger classes.
    /// </summary>
    private void AddStyles()
    {
        // Base look of each list row the position template produces; the pointerover style after
        // it swaps only the background and border brush, so padding and margin stay the same.
        Styles.Add(new Style(x => x.OfType<Border>().Class("detail-list-item"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("GARROREX.PanelSoft")),
                new Setter(Border.BorderBrushProperty, Brush.Parse("#FF22354C")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(11)),
                new Setter(Border.PaddingProperty, new Thickness(12, 10)),
                new Setter(Border.MarginProperty, new Thickness(0, 0, 0, 7))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("detail-list-item").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("GARROREX.PanelSoft")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("GARROREX.BorderStrong"))
            }
        });
        // Log-level badges default to the accent colours; the warning and danger selectors that
        // follow are more specific, so they override background and text colour when those classes
        // are present.
        Styles.Add(new Style(x => x.OfType<Border>().Class("log-level"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("GARROREX.AccentSoft")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(7)),
                new Setter(Border.PaddingProperty, new Thickness(7, 3))
            }
        });
        // Descendant() reaches the TextBlock inside the badge at any depth, not only a direct
        // child.
        Styles.Add(new Style(x => x.OfType<Border>().Class("log-level").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("GARROREX.AccentText"))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("log-level").Class("warning"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("GARROREX.WarningBackground"))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("log-level").Class("warning").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("GARROREX.WarningText"))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("log-level").Class("danger"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("GARROREX.LossBackground"))
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("log-level").Class("danger").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("GARROREX.LossText"))
            }
        });
    }

    /// <summary>
    /// Sets Name and also registers the control, so it can be found both through this scope and by
    /// its own Name; the scope's Register throws if the same name is already taken by another
    /// element.
    /// </summary>
    private static T Register<T>(INameScope nameScope, T control, string name) where T : Control
    {
        control.Name = name;
        nameScope.Register(name, control);
        return control;
    }

    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The ! indexer installs a binding instead of a plain value, so the property re-reads the
        // resource whenever the resource or theme changes.
        target[!property] = new DynamicResourceExtension(key);
    }

    private static TextBlock CreateText(string text, double fontSize, string color)
    {
        return new TextBlock { Text = text, FontSize = fontSize, Foreground = Brush.Parse(color) };
    }

    private static TextBlock CreateInfoText()
    {
        return new TextBlock { TextWrapping = TextWrapping.Wrap, LineHeight = 23 };
    }

    /// <summary>
    /// The content fills the stretching first column and side sits in the Auto second column; the
    /// method sets side's column itself, so callers need not.
    /// </summary>
    private static Grid CreateCardGrid(Control content, Control side)
    {
        Grid.SetColumn(side, 1);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children = { content, side }
        };
    }

    private static Border CreateIconBadge(MaterialIconKind kind)
    {
        return new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(13),
            Background = Brush.Parse("#24FFFFFF"),
            Child = new MaterialIcon
            {
                Kind = kind,
                Width = 20,
                Height = 20,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
    }

    /// <summary>
    /// The card carries only style classes, so its background, padding and colours come from styles
    /// matching "premium-card" and colorClass ("blue" or "green" here). The passed note TextBlock
    /// is changed in place by gaining the "premium-note" class.
    /// </summary>
    private static Border CreatePremiumCard(string colorClass, string label, TextBlock value, TextBlock note, MaterialIcon icon)
    {
        var labelText = new TextBlock { Text = label };
        labelText.Classes.Add("premium-label");
        note.Classes.Add("premium-note");

        var iconBorder = new Border { Width = 40, Height = 40, Child = icon };
        iconBorder.Classes.Add("premium-icon");

        var card = new Border
        {
            Child = CreateCardGrid(new StackPanel { Spacing = 5, Children = { labelText, value, note } }, iconBorder)
        };
        card.Classes.Add("premium-card");
        card.Classes.Add(colorClass);
        return card;
    }

    /// <summary>
    /// An explicit border brush is fixed and will not follow the theme; without one the border
    /// binds to GARROREX.Border.
    /// </summary>
    private static Border CreatePanel(string backgroundKey, Control child, IBrush? borderBrush = null)
    {
        var panel = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(15),
            Padding = new Thickness(16),
            Child = child
        };
        // The background always follows the theme resource; only the border can be made fixed.
        BindResource(panel, Border.BackgroundProperty, backgroundKey);
        if (borderBrush != null)
        {
            panel.BorderBrush = borderBrush;
        }
        else
        {
            BindResource(panel, Border.BorderBrushProperty, "GARROREX.Border");
        }
        return panel;
    }

    private static StackPanel CreateInfoSection(MaterialIconKind kind, string iconColor, string title, TextBlock body)
    {
        return new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new MaterialIcon { Kind = kind, Width = 18, Height = 18, Foreground = Brush.Parse(iconColor) },
                        new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeight.SemiBold }
                    }
                },
                body
            }
        };
    }

    /// <summary>
    /// The title and subtitle stack on the left and the icon sits in the Auto column on the right.
    /// The ItemsControl goes underneath and grows with its items, because the outer StackPanel does
    /// not limit its height.
    /// </summary>
    private static StackPanel CreateListSection(string title, string subtitle, MaterialIconKind kind, ItemsControl items)
    {
        var subtitleText = new TextBlock { Text = subtitle, FontSize = 12 };
        BindResource(subtitleText, TextBlock.ForegroundProperty, "GARROREX.TextDim");

        var icon = new MaterialIcon { Kind = kind, Width = 20, Height = 20, Foreground = Brush.Parse("#FF1769D2") };
        Grid.SetColumn(icon, 1);

        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 2,
                    Children =
                    {
                        new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeight.SemiBold },
                        subtitleText
                    }
                },
                icon
            }
        };

        return new StackPanel { Spacing = 10, Children = { headerGrid, items } };
    }

    /// <summary>
    /// The positions list's template; bindForeground binds the body's colour to an item's
    /// Foreground.
    /// </summary>
    private static IDataTemplate CreateItemTemplate(bool bindForeground)
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            // These bindings resolve against the DataContext Avalonia gives each generated item,
            // the element from ItemsSource, so the names must match the projection built in
            // LoadAsync.
            var header = new TextBlock { FontWeight = FontWeight.SemiBold, [!TextBlock.TextProperty] = new Binding("Header") };
            var body = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Body") };
            if (bindForeground)
            {
                body[!TextBlock.ForegroundProperty] = new Binding("Foreground");
            }

            var item = new Border { Child = new StackPanel { Spacing = 3, Children = { header, body } } };
            item.Classes.Add("detail-list-item");
            return item;
        });
    }

    /// <summary>
    /// Goes back only when this view sits inside the admin shell; elsewhere the click does nothing.
    /// </summary>
    private void Back_Click(object? sender, RoutedEventArgs e)
    {
        // FindAncestorOfType walks up the visual tree, so the shell is found only while this view
        // is attached beneath one.
        if (this.FindAncestorOfType<AdminShellView>() is { } shell)
        {
            shell.ShowUsers();
        }
    }
}
