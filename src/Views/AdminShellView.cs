using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Material.Icons;
using Material.Icons.Avalonia;

namespace SelneVo.Suki.Views;

/// <summary>
/// The administrator's shell, built like ShellView: a sidebar with the admin pages, the user card
/// and logout, and the page host. Each nav tag names a page factory; a page is made once and kept.
/// </summary>
public sealed class AdminShellView : UserControl
{
    private static readonly Dictionary<string, Func<Control>> PageFactories = new()
    {
        ["overview"] = () => new AdminOverviewView(),
        ["trades"] = () => new AdminTradesView(),
        ["payments"] = () => new AdminLicensePaymentsView(),
        ["users"] = () => new AdminUsersView(),
    };

    private readonly Dictionary<string, Control> _pages = new();

    public AdminShellView()
    {
        BuildLayout();
        ShellPages.FillUserCard(this);
        NavigateTo("overview");
    }

    public string CurrentTag { get; private set; } = "";

    /// <summary>Shows the page of a nav tag ("overview", "users", "trades", "payments").</summary>
    public void NavigateTo(string tag)
    {
        CurrentTag = tag;
        ShellPages.Show(this, _pages, PageFactories, tag);
    }

    /// <summary>Shows one user's detail in the page host; the users entry stays active.</summary>
    public void ShowUserDetail(int id)
    {
        this.Get<ContentControl>("PageHost").Content = new AdminUserDetailView(id);
    }

    /// <summary>Back from a user's detail to the users page.</summary>
    public void ShowUsers() => NavigateTo("users");

    private void Nav_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string tag })
        {
            NavigateTo(tag);
        }
    }

    private async void Logout_Click(object? sender, RoutedEventArgs e) => await ShellPages.LogoutAsync(this);

    private static T Res<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        target.Bind(property, new DynamicResourceExtension(key));
        return target;
    }

    private void BuildLayout()
    {
        var nameScope = new NameScope();
        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        Button NavButton(string name, string tag, MaterialIconKind icon, string text)
        {
            var button = Named(new Button { Tag = tag, Classes = { "nav-button" } }, name);
            button.Click += Nav_Click;
            var label = new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, [Grid.ColumnProperty] = 1 };
            button.Content = new Grid { ColumnDefinitions = new ColumnDefinitions("27,*"), Children = { new MaterialIcon { Kind = icon }, label } };
            return button;
        }

        ShellView.AddNavStyles(Styles);

        var rootGrid = Res(new Grid { Margin = new Thickness(14), ColumnDefinitions = new ColumnDefinitions("230,*"), ColumnSpacing = 12 },
            Panel.BackgroundProperty, "GARROREX.WindowBackground");
        Content = rootGrid;

        // Sidebar: brand, the admin pages, and the user card pinned at the bottom.
        var sidebarGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        var sidebar = new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(22), Padding = new Thickness(12), ClipToBounds = true, Child = sidebarGrid };
        Res(Res(sidebar, Border.BackgroundProperty, "GARROREX.SidebarGradient"), Border.BorderBrushProperty, "GARROREX.BorderSubtle");
        rootGrid.Children.Add(sidebar);

        sidebarGrid.Children.Add(new StackPanel
        {
            Margin = new Thickness(12, 4, 2, 18),
            Spacing = 2,
            Children =
            {
                new TextBlock { Text = "GARROREX Quant", FontSize = 15, FontWeight = FontWeight.SemiBold },
                Res(new TextBlock { Text = "管理后台", FontSize = 12 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"),
            }
        });

        var navList = new StackPanel { Spacing = 2 };
        navList.Children.Add(Res(new TextBlock { Text = "管理中心", FontSize = 11, FontWeight = FontWeight.SemiBold, Margin = new Thickness(12, 4, 0, 7) },
            TextBlock.ForegroundProperty, "GARROREX.TextDim"));
        navList.Children.Add(NavButton("OverviewButton", "overview", MaterialIconKind.ViewDashboardOutline, "全局总览"));
        navList.Children.Add(NavButton("UsersButton", "users", MaterialIconKind.AccountGroupOutline, "用户管理"));
        navList.Children.Add(NavButton("TradesButton", "trades", MaterialIconKind.History, "交易记录"));
        navList.Children.Add(NavButton("PaymentsButton", "payments", MaterialIconKind.WalletOutline, "授权支付"));
        sidebarGrid.Children.Add(new ScrollViewer { [Grid.RowProperty] = 1, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = navList });

        var avatarText = Res(Named(new TextBlock { FontWeight = FontWeight.SemiBold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }, "AvatarText"),
            TextBlock.ForegroundProperty, "GARROREX.AccentText");
        var logoutButton = new Button { Content = "退出", Classes = { "Flat", "Rounded" }, [Grid.ColumnProperty] = 2 };
        logoutButton.Click += Logout_Click;
        var userCard = new Border
        {
            [Grid.RowProperty] = 2,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(13),
            Padding = new Thickness(10),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Children =
                {
                    Res(new Border { Width = 34, Height = 34, CornerRadius = new CornerRadius(11), Child = avatarText }, Border.BackgroundProperty, "GARROREX.AccentSoft"),
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Margin = new Thickness(9, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        Spacing = 1,
                        Children =
                        {
                            Named(new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis }, "SidebarUserNameText"),
                            Res(new TextBlock { Text = "管理员", FontSize = 14 }, TextBlock.ForegroundProperty, "GARROREX.NavText"),
                        }
                    },
                    logoutButton,
                }
            }
        };
        Res(Res(userCard, Border.BackgroundProperty, "GARROREX.PanelSoft"), Border.BorderBrushProperty, "GARROREX.Border");
        sidebarGrid.Children.Add(userCard);

        // Content area: the title bar and the page host.
        var contentBorder = new Border
        {
            [Grid.ColumnProperty] = 1,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(26),
            ClipToBounds = true,
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("68,*"),
                Children =
                {
                    Named(new TextBlock { FontSize = 16, FontWeight = FontWeight.SemiBold, Margin = new Thickness(24, 0, 24, 0), VerticalAlignment = VerticalAlignment.Center }, "PageTitleText"),
                    Named(new ContentControl { [Grid.RowProperty] = 1 }, "PageHost"),
                }
            }
        };
        Res(Res(contentBorder, Border.BackgroundProperty, "GARROREX.ContentBackground"), Border.BorderBrushProperty, "GARROREX.BorderSubtle");
        rootGrid.Children.Add(contentBorder);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
