/*
 * Builds the whole shell view in code, with no markup: a left sidebar of navigation buttons
 * between a brand block and a user card, a content area with a top bar above a page host, and a
 * hidden license overlay that offers online payment and code entry. BuildLayout creates each
 * control, wires events to handler methods of this partial class, and gives the controls that must
 * be reached later a name in one NameScope. Only when the tree is finished does it attach that
 * scope to the view and complete it. AddNavStyles supplies the sidebar button look, and many
 * colours are bound to resource keys rather than fixed, so they follow resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;

namespace SelneVo.Suki.Views;

public partial class ShellView : UserControl
{
    /// <summary>
    /// Uses a DynamicResourceExtension as the binding source, so the property is looked up by key
    /// in the resources reachable from the target and is looked up again whenever those resources
    /// change, for example after a theme switch, rather than being read once.
    /// </summary>
    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
        => target.Bind(property, new DynamicResourceExtension(key));

    /// <summary>The sidebar buttons' look; the administrator's shell uses it too.</summary>
    internal static void AddNavStyles(Styles styles)
    {
        // Base look for every nav button. Background and border use brushes with zero alpha, so an
        // idle button shows no fill, and only the state styles below add colour.
        styles.Add(new Style(x => x.OfType<Button>().Class("nav-button"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 42d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 0, 12, 0)),
                new Setter(Layoutable.MarginProperty, new Thickness(2, 1, 2, 1)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("GARROREX.NavText")),
                new Setter(TemplatedControl.FontSizeProperty, 14d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            },
        });
        // Hover state: the class ":pointerover" is the pseudo-class that Avalonia sets while the
        // pointer is over the button, so this style applies only for that time.
        styles.Add(new Style(x => x.OfType<Button>().Class("nav-button").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("GARROREX.AccentSoft")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("GARROREX.TextSecondary")),
            },
        });
        // Pressed state reuses the active-item background, so pressing a button previews how it
        // will look once it is selected.
        styles.Add(new Style(x => x.OfType<Button>().Class("nav-button").Class(":pressed"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("GARROREX.ActiveNav")),
            },
        });
        // Selected item. It is added after the hover and pressed styles, and later styles in the
        // same collection win over earlier ones of equal priority. As a result an active button
        // keeps this background and text colour even while hovered. The 3-pixel left-only border
        // draws the accent bar.
        styles.Add(new Style(x => x.OfType<Button>().Class("nav-button").Class("active"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("GARROREX.ActiveNav")),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("GARROREX.Accent")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(3, 0, 0, 0)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("GARROREX.TextPrimary")),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            },
        });
        // Sizes the icon that NavButton puts in the first grid column: 18 pixels wide plus a
        // 9-pixel right margin gives 27, exactly that column's width, so labels line up across all
        // buttons.
        styles.Add(new Style(x => x.OfType<Button>().Class("nav-button").Descendant().OfType<MaterialIcon>())
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 18d),
                new Setter(Layoutable.HeightProperty, 18d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 9, 0)),
            },
        });
    }

    /// <summary>
    /// Creates the full visual tree top-down and replaces the view's Content with it. Every Click,
    /// SelectionChanged and KeyDown handler named here must exist in this partial class for the
    /// code to compile.
    /// </summary>
    private void BuildLayout()
    {
        // Collects every control passed to Named. It is only attached to the view at the end of
        // this method, after the last registration.
        var nameScope = new NameScope();

        // Sets the element's Name and registers it in the local scope under the same string, then
        // returns it, so creation, naming and adding to a parent can happen in one expression.
        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            // Registering a name that is already taken by a different element throws, so each name
            // string in this method has to be unique.
            nameScope.Register(name, element);
            return element;
        }

        // Small dim caption used above each group of nav buttons. The margin is passed in because
        // the first header sits closer to the top (4) than the later ones (16).
        TextBlock SectionHeader(string text, Thickness margin)
        {
            var header = new TextBlock { Text = text, FontSize = 11, FontWeight = FontWeight.SemiBold };
            BindResource(header, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            header.Margin = margin;
            return header;
        }

        // Builds one sidebar entry: a named button with the nav-button class and a string tag,
        // whose content is a two-column grid holding the icon and the label. The name is
        // registered in the scope.
        Button NavButton(string name, string tag, MaterialIconKind icon, string text)
        {
            var button = Named(new Button(), name);
            button.Classes.Add("nav-button");
            button.Tag = tag;
            // Every nav button shares Nav_Click, so the tag and name set above are the per-button
            // data that can tell the buttons apart in that handler.
            button.Click += Nav_Click;
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("27,*") };
            // Icon goes in column 0 by default; its size and margin come from the descendant style
            // in AddNavStyles.
            grid.Children.Add(new MaterialIcon { Kind = icon });
            var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(label, 1);
            grid.Children.Add(label);
            button.Content = grid;
            return button;
        }

        // The styles go into this view's own Styles, so they apply to every descendant with the
        // nav-button class, including buttons created below.
        AddNavStyles(Styles);

        // Two columns: a fixed 230-pixel sidebar and a star column that takes the rest of the
        // width for the content area.
        var rootGrid = new Grid
        {
            Margin = new Thickness(14),
            ColumnDefinitions = new ColumnDefinitions("230,*"),
            ColumnSpacing = 12
        };
        BindResource(rootGrid, Panel.BackgroundProperty, "GARROREX.WindowBackground");
        // Setting Content here makes the grid the single child of the view; everything else hangs
        // below it.
        Content = rootGrid;

        // Sidebar
        var sidebar = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(22),
            Padding = new Thickness(12),
            ClipToBounds = true
        };
        BindResource(sidebar, Border.BackgroundProperty, "GARROREX.SidebarGradient");
        BindResource(sidebar, Border.BorderBrushProperty, "GARROREX.BorderSubtle");
        rootGrid.Children.Add(sidebar);

        // Brand block on top, nav list filling the middle, footer at the bottom. The middle star
        // row is what lets the nav list shrink and scroll when the window is short.
        var sidebarGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        sidebar.Child = sidebarGrid;

        var brandGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("44,*"),
            Margin = new Thickness(2, 4, 2, 18)
        };
        sidebarGrid.Children.Add(brandGrid);

        var logoFrame = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(14),
            BorderThickness = new Thickness(1)
        };
        BindResource(logoFrame, Border.BackgroundProperty, "GARROREX.PanelRaised");
        BindResource(logoFrame, Border.BorderBrushProperty, "GARROREX.BorderStrong");
        // The logo is loaded synchronously from an embedded avares resource while the layout is
        // built, so a missing asset makes this method throw.
        logoFrame.Child = new Image
        {
            Source = new Bitmap(AssetLoader.Open(new Uri("avares://SelneVo.Suki/Assets/brand-logo.png"))),
            Width = 36,
            Height = 36,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        brandGrid.Children.Add(logoFrame);

        var brandText = new StackPanel
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2
        };
        // Places the name and subtitle in the star column to the right of the 44-pixel logo
        // column.
        Grid.SetColumn(brandText, 1);
        brandText.Children.Add(new TextBlock { Text = "GARROREX Quant", FontSize = 15, FontWeight = FontWeight.SemiBold });
        var terminalText = new TextBlock { Text = "Desktop Terminal", FontSize = 12 };
        BindResource(terminalText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        brandText.Children.Add(terminalText);
        brandGrid.Children.Add(brandText);

        // Scroll bar appears only when the buttons are taller than the middle row.
        var navScroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        Grid.SetRow(navScroll, 1);
        sidebarGrid.Children.Add(navScroll);

        var navList = new StackPanel { Spacing = 2 };
        navScroll.Content = navList;

        navList.Children.Add(SectionHeader("交易中心", new Thickness(12, 4, 0, 7)));
        var dashboardButton = NavButton("DashboardButton", "dashboard", MaterialIconKind.ViewDashboardOutline, "账户总览");
        // The dashboard entry starts with the active class, matching the initial page title set on
        // PageTitleText further down; the two have to agree on which page is shown first.
        dashboardButton.Classes.Add("active");
        navList.Children.Add(dashboardButton);
        navList.Children.Add(NavButton("PositionsButton", "positions", MaterialIconKind.ChartLine, "当前持仓"));
        navList.Children.Add(NavButton("HistoryButton", "history", MaterialIconKind.History, "平仓记录"));
        navList.Children.Add(NavButton("FundFlowButton", "fundflow", MaterialIconKind.WalletOutline, "资金流水"));

        navList.Children.Add(SectionHeader("数据洞察", new Thickness(12, 16, 0, 7)));
        navList.Children.Add(NavButton("AnalyticsButton", "analytics", MaterialIconKind.ChartAreaspline, "收益分析"));
        navList.Children.Add(NavButton("CalendarButton", "calendar", MaterialIconKind.CalendarMonthOutline, "交易日历"));
        navList.Children.Add(NavButton("CandidatesButton", "candidates", MaterialIconKind.Radar, "候选机会"));
        navList.Children.Add(NavButton("ScannerButton", "scanner", MaterialIconKind.Radar, "实时扫描器"));
        navList.Children.Add(NavButton("AccountsButton", "accounts", MaterialIconKind.AccountGroupOutline, "多账户视图"));

        navList.Children.Add(SectionHeader("账户与风控", new Thickness(12, 16, 0, 7)));
        navList.Children.Add(NavButton("AlertsButton", "alerts", MaterialIconKind.BellOutline, "风控告警"));

        // The updates entry is built like the others and then extended: its content grid gets a
        // third Auto column to hold a badge on the right.
        var updatesButton = NavButton("UpdatesButton", "updates", MaterialIconKind.CloudDownloadOutline, "更新中心");
        // The cast relies on NavButton always setting a Grid as the button's content.
        var updatesGrid = (Grid)updatesButton.Content!;
        updatesGrid.ColumnDefinitions = new ColumnDefinitions("27,*,Auto");
        // Badge starts hidden and is registered as UpdatesBadge, so showing it is a matter of
        // finding it by name and setting IsVisible. A corner radius far larger than its height
        // rounds both ends into a pill.
        var updatesBadge = Named(new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0xFFD14343u),
            CornerRadius = new CornerRadius(999),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = "新",
                FontSize = 10,
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu)
            }
        }, "UpdatesBadge");
        Grid.SetColumn(updatesBadge, 2);
        updatesGrid.Children.Add(updatesBadge);
        navList.Children.Add(updatesButton);

        navList.Children.Add(NavButton("LogsButton", "logs", MaterialIconKind.FileDocumentOutline, "操作日志"));
        navList.Children.Add(NavButton("GuideButton", "guide", MaterialIconKind.BookOpenPageVariantOutline, "使用说明"));

        // Third sidebar row: the settings entry sits here instead of in the scrolling list, so it
        // stays visible however long the list gets.
        var sidebarFooter = new StackPanel { Spacing = 8 };
        Grid.SetRow(sidebarFooter, 2);
        sidebarGrid.Children.Add(sidebarFooter);

        // Settings is a nav button like the rest and shares the same style and click handler.
        sidebarFooter.Children.Add(NavButton("SettingsButton", "settings", MaterialIconKind.CogOutline, "账户设置"));

        var userCard = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(13),
            Padding = new Thickness(10)
        };
        BindResource(userCard, Border.BackgroundProperty, "GARROREX.PanelSoft");
        BindResource(userCard, Border.BorderBrushProperty, "GARROREX.Border");
        sidebarFooter.Children.Add(userCard);

        // Avatar, name block and logout button; the star middle column absorbs width changes.
        var userGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        userCard.Child = userGrid;

        var avatar = new Border { Width = 34, Height = 34, CornerRadius = new CornerRadius(11) };
        BindResource(avatar, Border.BackgroundProperty, "GARROREX.AccentSoft");
        // AvatarText is created without text; the registered name is how its content can be filled
        // in later.
        var avatarText = Named(new TextBlock { FontWeight = FontWeight.SemiBold }, "AvatarText");
        BindResource(avatarText, TextBlock.ForegroundProperty, "GARROREX.AccentText");
        avatarText.HorizontalAlignment = HorizontalAlignment.Center;
        avatarText.VerticalAlignment = VerticalAlignment.Center;
        avatar.Child = avatarText;
        userGrid.Children.Add(avatar);

        var userInfo = new StackPanel
        {
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1
        };
        Grid.SetColumn(userInfo, 1);
        // The user name sits in the star column with character-ellipsis trimming, so a long name
        // is cut with an ellipsis instead of pushing the logout button out.
        userInfo.Children.Add(Named(new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        }, "SidebarUserNameText"));
        var accountLabel = new TextBlock { Text = "交易账户", FontSize = 14 };
        BindResource(accountLabel, TextBlock.ForegroundProperty, "GARROREX.NavText");
        userInfo.Children.Add(accountLabel);
        userGrid.Children.Add(userInfo);

        var logoutButton = new Button { Content = "退出" };
        Grid.SetColumn(logoutButton, 2);
        logoutButton.Classes.Add("Flat");
        logoutButton.Classes.Add("Rounded");
        // Logout uses its own handler rather than Nav_Click.
        logoutButton.Click += Logout_Click;
        userGrid.Children.Add(logoutButton);

        // Content area
        var contentBorder = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(26),
            ClipToBounds = true
        };
        // Content area goes in the star column of the root grid, beside the sidebar.
        Grid.SetColumn(contentBorder, 1);
        BindResource(contentBorder, Border.BackgroundProperty, "GARROREX.ContentBackground");
        BindResource(contentBorder, Border.BorderBrushProperty, "GARROREX.BorderSubtle");
        rootGrid.Children.Add(contentBorder);

        // Fixed 68-pixel top bar, and the page host fills every remaining pixel below it.
        var contentGrid = new Grid { RowDefinitions = new RowDefinitions("68,*") };
        contentBorder.Child = contentGrid;

        // The title row takes all free width in the star column; the theme selector, account
        // selector and refresh button each size to their content on the right.
        var topBar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
            Margin = new Thickness(24, 0, 24, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        contentGrid.Children.Add(topBar);

        var titleRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        topBar.Children.Add(titleRow);

        // Starts with the same text as the dashboard entry's label, which is the one marked active
        // above.
        titleRow.Children.Add(Named(new TextBlock
        {
            Text = "账户总览",
            FontSize = 16,
            FontWeight = FontWeight.SemiBold
        }, "PageTitleText"));

        // Connection badge is not registered in the name scope, so its dot colour and text stay as
        // built here.
        var connectionBadge = new Border { CornerRadius = new CornerRadius(10), Padding = new Thickness(9, 4, 9, 4) };
        BindResource(connectionBadge, Border.BackgroundProperty, "GARROREX.AccentSoft");
        var connectionRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        connectionRow.Children.Add(new Ellipse
        {
            Width = 6,
            Height = 6,
            Fill = new ImmutableSolidColorBrush(0xFF248A5Au),
            VerticalAlignment = VerticalAlignment.Center
        });
        var connectionText = new TextBlock { Text = "接口已连接", FontSize = 14 };
        BindResource(connectionText, TextBlock.ForegroundProperty, "GARROREX.AccentText");
        connectionRow.Children.Add(connectionText);
        connectionBadge.Child = connectionRow;
        titleRow.Children.Add(connectionBadge);

        var licenseBadge = new Border
        {
            Background = new ImmutableSolidColorBrush(0x10FF9F0Au),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(9, 4, 9, 4)
        };
        var licenseRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        licenseRow.Children.Add(new MaterialIcon
        {
            Kind = MaterialIconKind.ShieldCheckOutline,
            Width = 13,
            Height = 13,
            Foreground = new ImmutableSolidColorBrush(0xFFB26A00u)
        });
        // Placeholder text shown until other code finds LicenseTopText by name and replaces it.
        licenseRow.Children.Add(Named(new TextBlock
        {
            Text = "授权读取中",
            FontSize = 14,
            Foreground = new ImmutableSolidColorBrush(0xFFB26A00u)
        }, "LicenseTopText"));
        licenseBadge.Child = licenseRow;
        titleRow.Children.Add(licenseBadge);

        // Each item carries a short tag next to its display text; a selection change raises
        // ThemeSelector_SelectionChanged with the item as selected.
        var themeSelector = Named(new ComboBox { Width = 124 }, "ThemeSelector");
        Grid.SetColumn(themeSelector, 1);
        themeSelector.Classes.Add("theme-selector");
        themeSelector.SelectionChanged += ThemeSelector_SelectionChanged;
        ToolTip.SetTip(themeSelector, "切换界面主题");
        themeSelector.Items.Add(new ComboBoxItem { Content = "珍珠白", Tag = "pearl" });
        themeSelector.Items.Add(new ComboBoxItem { Content = "深海蓝", Tag = "ocean" });
        topBar.Children.Add(themeSelector);

        // Account selector is created without items; it is registered as AccountSelector so it can
        // be filled and read by name.
        var accountSelector = Named(new ComboBox { Width = 210, MinHeight = 36 }, "AccountSelector");
        Grid.SetColumn(accountSelector, 2);
        accountSelector.SelectionChanged += AccountSelector_SelectionChanged;
        topBar.Children.Add(accountSelector);

        var refreshButton = new Button { Margin = new Thickness(10, 0, 0, 0) };
        Grid.SetColumn(refreshButton, 3);
        refreshButton.Classes.Add("Flat");
        refreshButton.Classes.Add("Rounded");
        // Refresh is a separate handler, not one of the nav entries.
        refreshButton.Click += Refresh_Click;
        ToolTip.SetTip(refreshButton, "刷新当前页面");
        var refreshContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        refreshContent.Children.Add(new MaterialIcon { Kind = MaterialIconKind.Refresh, Width = 16, Height = 16 });
        refreshContent.Children.Add(new TextBlock { Text = "刷新" });
        refreshButton.Content = refreshContent;
        topBar.Children.Add(refreshButton);

        // Empty host in the content row below the top bar; it is registered as PageHost so the
        // current page can be put into it by name.
        var pageHost = Named(new ContentControl(), "PageHost");
        Grid.SetRow(pageHost, 1);
        contentGrid.Children.Add(pageHost);

        // License overlay
        var licenseOverlay = Named(new Grid
        {
            Margin = new Thickness(-16),
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0xB8000000u),
            ZIndex = 20
        }, "LicenseOverlay");
        // Spanning both root columns, with a negative margin of 16 that exceeds the root grid's
        // 14-pixel margin, the overlay reaches past the grid edges and covers sidebar and content
        // alike. ZIndex 20 draws it above the other children. It starts hidden.
        Grid.SetColumnSpan(licenseOverlay, 2);
        rootGrid.Children.Add(licenseOverlay);

        // A fixed 640-pixel width centred over the dimmed backdrop. MaxHeight 800 works together
        // with the ScrollViewer inside, so a tall dialog scrolls instead of overflowing the
        // window.
        var dialogCard = Named(new Border
        {
            Width = 640,
            MaxHeight = 800,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        }, "LicenseDialogCard");
        BindResource(dialogCard, Border.BackgroundProperty, "GARROREX.PanelBackground");
        BindResource(dialogCard, Border.BorderBrushProperty, "GARROREX.BorderStrong");
        dialogCard.BorderThickness = new Thickness(1);
        dialogCard.CornerRadius = new CornerRadius(22);
        dialogCard.Padding = new Thickness(26);
        licenseOverlay.Children.Add(dialogCard);

        var dialogScroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        dialogCard.Child = dialogScroll;

        var dialogBody = new StackPanel { Spacing = 16 };
        dialogScroll.Content = dialogBody;

        // Icon, title block and close button. The star middle column lets the subtitle wrap
        // without moving the button.
        var dialogHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        dialogBody.Children.Add(dialogHeader);

        var dialogIcon = Named(new Border
        {
            Width = 46,
            Height = 46,
            CornerRadius = new CornerRadius(15)
        }, "LicenseDialogIcon");
        BindResource(dialogIcon, Border.BackgroundProperty, "GARROREX.WarningBackground");
        dialogIcon.Child = new MaterialIcon
        {
            Kind = MaterialIconKind.ShieldAlertOutline,
            Width = 24,
            Height = 24,
            Foreground = new ImmutableSolidColorBrush(0xFFFBBF24u),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        dialogHeader.Children.Add(dialogIcon);

        var dialogTitles = new StackPanel
        {
            Margin = new Thickness(12, 0, 12, 0),
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(dialogTitles, 1);
        dialogTitles.Children.Add(Named(new TextBlock
        {
            Text = "授权提醒",
            FontSize = 22,
            FontWeight = FontWeight.SemiBold
        }, "LicenseDialogTitle"));
        var dialogSubtitle = Named(new TextBlock(), "LicenseDialogSubtitle");
        BindResource(dialogSubtitle, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        dialogSubtitle.FontSize = 14;
        dialogSubtitle.TextWrapping = TextWrapping.Wrap;
        dialogTitles.Children.Add(dialogSubtitle);
        dialogHeader.Children.Add(dialogTitles);

        // Close is top-aligned so it stays in the corner when a wrapped subtitle makes the header
        // taller.
        var closeButton = Named(new Button { Content = "关闭" }, "LicenseCloseButton");
        Grid.SetColumn(closeButton, 2);
        closeButton.Classes.Add("Flat");
        closeButton.Classes.Add("Rounded");
        closeButton.VerticalAlignment = VerticalAlignment.Top;
        closeButton.Click += CloseLicenseDialog_Click;
        dialogHeader.Children.Add(closeButton);

        // Status card shows the current license: a label, the expiry text and the remaining-time
        // text. The last two start empty and are reached by name.
        var statusCard = Named(new Border(), "LicenseDialogStatusCard");
        BindResource(statusCard, Border.BackgroundProperty, "GARROREX.PanelSoft");
        BindResource(statusCard, Border.BorderBrushProperty, "GARROREX.Border");
        statusCard.BorderThickness = new Thickness(1);
        statusCard.CornerRadius = new CornerRadius(14);
        statusCard.Padding = new Thickness(16);
        dialogBody.Children.Add(statusCard);

        // The texts take the star column and the shield icon sits on the right in the Auto column.
        var statusGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        statusCard.Child = statusGrid;

        var statusTexts = new StackPanel { Spacing = 4 };
        var currentLabel = new TextBlock { Text = "当前授权", FontSize = 13 };
        BindResource(currentLabel, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        statusTexts.Children.Add(currentLabel);
        var expireText = Named(new TextBlock { FontSize = 20, FontWeight = FontWeight.SemiBold }, "LicenseDialogExpireText");
        BindResource(expireText, TextBlock.ForegroundProperty, "GARROREX.TextPrimary");
        statusTexts.Children.Add(expireText);
        statusTexts.Children.Add(Named(new TextBlock
        {
            FontSize = 14,
            Foreground = new ImmutableSolidColorBrush(0xFFB26A00u)
        }, "LicenseDialogRemainingText"));
        statusGrid.Children.Add(statusTexts);

        var statusIconFrame = new Border
        {
            Width = 42,
            Height = 42,
            CornerRadius = new CornerRadius(13)
        };
        Grid.SetColumn(statusIconFrame, 1);
        BindResource(statusIconFrame, Border.BackgroundProperty, "GARROREX.AccentSoft");
        statusIconFrame.VerticalAlignment = VerticalAlignment.Center;
        var statusIcon = new MaterialIcon { Kind = MaterialIconKind.ShieldCheckOutline, Width = 22, Height = 22 };
        BindResource(statusIcon, TemplatedControl.ForegroundProperty, "GARROREX.AccentText");
        statusIcon.HorizontalAlignment = HorizontalAlignment.Center;
        statusIcon.VerticalAlignment = VerticalAlignment.Center;
        statusIconFrame.Child = statusIcon;
        statusGrid.Children.Add(statusIconFrame);

        // Tabs appear in the order they are added, so online renewal is the first and initially
        // selected tab, and the code tab comes second.
        var renewTabs = Named(new TabControl(), "LicenseRenewTabs");
        dialogBody.Children.Add(renewTabs);

        // Online renewal tab
        var onlineTab = new TabItem { Header = "在线续期" };
        renewTabs.Items.Add(onlineTab);

        var onlinePanel = new StackPanel { Spacing = 12, Margin = new Thickness(2, 12, 2, 2) };
        onlineTab.Content = onlinePanel;

        var onlineIntro = new TextBlock
        {
            Text = "选择续期时长并转账 USDT-TRC20。链上确认成功后授权直接生效，无需领取授权码。"
        };
        BindResource(onlineIntro, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        onlineIntro.FontSize = 13;
        onlineIntro.TextWrapping = TextWrapping.Wrap;
        onlineIntro.LineHeight = 20;
        onlinePanel.Children.Add(onlineIntro);

        // Plan selector starts empty with only placeholder text; its SelectionChanged handler is
        // the step before an order can be created.
        var planSelector = Named(new ComboBox { PlaceholderText = "选择30天、1年或永久授权" }, "LicensePlanSelector");
        planSelector.SelectionChanged += LicensePlanSelector_SelectionChanged;
        onlinePanel.Children.Add(planSelector);

        var createOrderButton = Named(new Button { Height = 42, Content = "生成支付订单" }, "LicenseCreateOrderButton");
        createOrderButton.Classes.Add("Flat");
        createOrderButton.Classes.Add("Rounded");
        createOrderButton.Classes.Add("primary");
        // The create-order button starts hidden and has to be made visible by code before the user
        // can create an order.
        createOrderButton.IsVisible = false;
        createOrderButton.Click += CreateLicenseOrder_Click;
        onlinePanel.Children.Add(createOrderButton);

        // Payment details stay hidden until an order exists. They hold the QR image, amount,
        // address, status and countdown, most of them registered by name for filling in.
        var paymentPanel = Named(new Border { IsVisible = false }, "LicensePaymentPanel");
        BindResource(paymentPanel, Border.BackgroundProperty, "GARROREX.PanelSoft");
        BindResource(paymentPanel, Border.BorderBrushProperty, "GARROREX.Border");
        paymentPanel.BorderThickness = new Thickness(1);
        paymentPanel.CornerRadius = new CornerRadius(14);
        paymentPanel.Padding = new Thickness(14);
        onlinePanel.Children.Add(paymentPanel);

        // The 168-pixel first column holds the QR frame: a 150-pixel image plus 8 pixels of
        // padding on each side is 166, which fits inside the column.
        var paymentGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("168,*"),
            ColumnSpacing = 16
        };
        paymentPanel.Child = paymentGrid;

        var qrFrame = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFFFFFFFFu),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8),
            Child = Named(new Image
            {
                Width = 150,
                Height = 150,
                Stretch = Stretch.Uniform
            }, "LicenseQrImage")
        };
        paymentGrid.Children.Add(qrFrame);

        var paymentDetails = new StackPanel { Spacing = 7 };
        Grid.SetColumn(paymentDetails, 1);
        paymentGrid.Children.Add(paymentDetails);

        var amountLabel = new TextBlock { Text = "应付金额" };
        amountLabel.Classes.Add("premium-label");
        paymentDetails.Children.Add(amountLabel);

        var amountText = Named(new TextBlock { FontSize = 25, FontWeight = FontWeight.SemiBold }, "LicensePaymentAmountText");
        BindResource(amountText, TextBlock.ForegroundProperty, "GARROREX.AccentText");
        paymentDetails.Children.Add(amountText);

        var networkText = new TextBlock { Text = "USDT-TRC20 · 固定收款地址", FontSize = 12 };
        BindResource(networkText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        paymentDetails.Children.Add(networkText);

        var addressGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 6
        };
        // The read-only address box lets the user select the text, while the copy button next to
        // it takes the Auto column.
        addressGrid.Children.Add(Named(new TextBox
        {
            IsReadOnly = true,
            FontSize = 11,
            MinHeight = 36
        }, "LicensePaymentAddressBox"));
        var copyButton = new Button { Content = "复制" };
        Grid.SetColumn(copyButton, 1);
        copyButton.Classes.Add("Flat");
        copyButton.Classes.Add("Rounded");
        copyButton.Padding = new Thickness(10, 5, 10, 5);
        copyButton.Click += CopyLicenseAddress_Click;
        addressGrid.Children.Add(copyButton);
        paymentDetails.Children.Add(addressGrid);

        // Status and countdown text are empty at creation and are found by name to show progress.
        paymentDetails.Children.Add(Named(new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        }, "LicensePaymentStatusText"));

        var countdownText = Named(new TextBlock { FontSize = 12 }, "LicensePaymentCountdownText");
        BindResource(countdownText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        paymentDetails.Children.Add(countdownText);

        var exactAmountWarning = new TextBlock
        {
            Text = "必须按精确金额转账；少付、多付或错链都不会自动续期。",
            FontSize = 12
        };
        BindResource(exactAmountWarning, TextBlock.ForegroundProperty, "GARROREX.WarningText");
        exactAmountWarning.TextWrapping = TextWrapping.Wrap;
        paymentDetails.Children.Add(exactAmountWarning);

        var purchaseHint = Named(new TextBlock(), "LicensePurchaseHintText");
        BindResource(purchaseHint, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        purchaseHint.FontSize = 13;
        purchaseHint.TextWrapping = TextWrapping.Wrap;
        onlinePanel.Children.Add(purchaseHint);

        // The secondary action on this tab uses the same handler as the one on the code tab, so
        // both act the same way.
        var purchaseSecondaryButton = Named(new Button { Height = 42 }, "LicensePurchaseSecondaryButton");
        purchaseSecondaryButton.Classes.Add("Flat");
        purchaseSecondaryButton.Classes.Add("Rounded");
        purchaseSecondaryButton.Content = "稍后处理";
        purchaseSecondaryButton.Click += SecondaryLicenseAction_Click;
        onlinePanel.Children.Add(purchaseSecondaryButton);

        // License code tab
        var codeTab = new TabItem { Header = "已有授权码" };
        renewTabs.Items.Add(codeTab);

        var codePanel = new StackPanel { Spacing = 10, Margin = new Thickness(2, 12, 2, 2) };
        codeTab.Content = codePanel;

        var codeLabel = new TextBlock { Text = "授权码", FontSize = 14, FontWeight = FontWeight.SemiBold };
        BindResource(codeLabel, TextBlock.ForegroundProperty, "GARROREX.TextSecondary");
        codePanel.Children.Add(codeLabel);

        // Besides the submit button, a KeyDown handler on the code box gives a keyboard path for
        // entering the code.
        var codeBox = Named(new TextBox
        {
            Height = 46,
            FontSize = 15,
            PlaceholderText = "请输入管理员分发的授权码"
        }, "LicenseCodeBox");
        codeBox.KeyDown += LicenseCodeBox_KeyDown;
        codePanel.Children.Add(codeBox);

        var codeHint = Named(new TextBlock
        {
            Text = "输入授权码即可续期。授权到期后仍可登录和续期，买入会暂停，平仓不受影响。",
            FontSize = 14
        }, "LicenseDialogHintText");
        BindResource(codeHint, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        codeHint.TextWrapping = TextWrapping.Wrap;
        codeHint.LineHeight = 20;
        codePanel.Children.Add(codeHint);

        // Two equal star columns split the width evenly between the later and renew buttons.
        var codeButtons = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            ColumnSpacing = 10
        };
        codePanel.Children.Add(codeButtons);

        var secondaryButton = Named(new Button { Height = 44, Content = "稍后处理" }, "LicenseSecondaryButton");
        secondaryButton.Classes.Add("Flat");
        secondaryButton.Classes.Add("Rounded");
        secondaryButton.Click += SecondaryLicenseAction_Click;
        codeButtons.Children.Add(secondaryButton);

        var submitButton = Named(new Button { Height = 44, Content = "立即续期" }, "LicenseSubmitButton");
        Grid.SetColumn(submitButton, 1);
        submitButton.Classes.Add("Flat");
        submitButton.Classes.Add("Rounded");
        submitButton.Classes.Add("primary");
        submitButton.Click += SubmitLicense_Click;
        codeButtons.Children.Add(submitButton);

        // The message panel is added to the dialog body below the tab control, not inside a tab,
        // so one hidden panel serves both renewal paths. It is shown only when there is a message.
        var messagePanel = Named(new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0x12D14343u),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(11),
            Child = Named(new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFFB33A3Au),
                TextWrapping = TextWrapping.Wrap
            }, "LicenseMessageText")
        }, "LicenseMessagePanel");
        dialogBody.Children.Add(messagePanel);

        // Attaching the scope makes the registered names resolvable from this view. Complete then
        // marks the scope finished, so every Named call has to happen before these two lines.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
