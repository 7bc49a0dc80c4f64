/*
 * Builds in code the visual tree for one row of the admin user table, along with that row's
 * expandable sub-account section. Every value is bound by property name to whatever item is the
 * row's data context. BuildUserRow gets the owning AdminUsersView from the root-object provider so
 * that buttons, menu items and the enable switch can call the view's handlers. Each of those
 * controls binds its Tag to the whole item, which tells the handler which user to act on. Brushes
 * come from theme resources through BindResource. Sub-account rows reuse the view's
 * "SubAccountRow" template, and RootProvider supplies the view as root object when these builders
 * run outside a XAML load.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace SelneVo.Suki.Views;

public partial class AdminUsersView : UserControl
{
    private partial class AdminUsersTemplates
    {
        // Builds one user row together with its expandable sub-account panel.
        public static Control BuildUserRow(IServiceProvider provider)
        {
            // The service provider must answer IRootObjectProvider with an AdminUsersView as root,
            // or the cast or the null-forgiving dereference throws. RootProvider below answers
            // exactly that service type.
            var view = (AdminUsersView)((IRootObjectProvider)provider.GetService(typeof(IRootObjectProvider))!).RootObject;

            // Children are stacked in a fixed order: the user row first, then the loading strip,
            // then the sub-account panel. The item's boolean properties show or hide the last two,
            // so the section expands below the row without a separate popup.
            var root = new StackPanel();

            // User row
            var rowGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("56,190,140,135,70,115,115,75,250"),
                ColumnSpacing = 10
            };
            // The "web-table-row" class lets view styles give every user row the same look as the
            // table header.
            var row = new Border { Child = rowGrid };
            row.Classes.Add("web-table-row");
            root.Children.Add(row);

            // No Grid.SetColumn is set here, so the ID stays in column 0. The nine widths of
            // rowGrid line up with the column indexes 0 to 8 assigned further down.
            var idText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            // ReflectionBinding resolves "Id" on the data context by name at runtime. If the
            // item's property is renamed, this binding breaks with no compile error, and the same
            // holds for every path in this file.
            idText.Bind(TextBlock.TextProperty, new ReflectionBinding("Id"));
            BindResource(idText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            rowGrid.Children.Add(idText);

            // Avatar and names
            var namePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            Grid.SetColumn(namePanel, 1);
            rowGrid.Children.Add(namePanel);

            var initialText = new TextBlock
            {
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initialText.Bind(TextBlock.TextProperty, new ReflectionBinding("Initial"));
            BindResource(initialText, TextBlock.ForegroundProperty, "GARROREX.AccentText");
            // A fixed 38 by 38 square with a 12 corner radius keeps every avatar the same size,
            // whatever initial is shown.
            var avatar = new Border
            {
                Width = 38,
                Height = 38,
                CornerRadius = new CornerRadius(12),
                Child = initialText
            };
            BindResource(avatar, Border.BackgroundProperty, "GARROREX.AccentSoft");
            namePanel.Children.Add(avatar);

            var namesPanel = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            namePanel.Children.Add(namesPanel);

            var displayNameText = new TextBlock { FontWeight = FontWeight.SemiBold };
            displayNameText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));
            namesPanel.Children.Add(displayNameText);

            var usernameText = new TextBlock { FontSize = 13 };
            usernameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Username"));
            BindResource(usernameText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            namesPanel.Children.Add(usernameText);

            // Role and sub-account count
            var rolePanel = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(rolePanel, 2);
            rowGrid.Children.Add(rolePanel);

            var roleText = new TextBlock { FontSize = 13 };
            roleText.Bind(TextBlock.TextProperty, new ReflectionBinding("RoleText"));
            rolePanel.Children.Add(roleText);

            var subCountText = new TextBlock { FontSize = 13 };
            subCountText.Bind(TextBlock.TextProperty, new ReflectionBinding("SubCountText"));
            BindResource(subCountText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            rolePanel.Children.Add(subCountText);

            // Expiry
            var expirePanel = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(expirePanel, 3);
            rowGrid.Children.Add(expirePanel);

            var expireText = new TextBlock { FontWeight = FontWeight.SemiBold };
            expireText.Bind(TextBlock.TextProperty, new ReflectionBinding("ExpireText"));
            expirePanel.Children.Add(expireText);

            var expireAtText = new TextBlock { FontSize = 13 };
            expireAtText.Bind(TextBlock.TextProperty, new ReflectionBinding("ExpireAt"));
            BindResource(expireAtText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            expirePanel.Children.Add(expireAtText);

            // Position count
            var positionText = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(positionText, 4);
            // N0 formats the count with group separators and no decimals. For example, 12345 shows
            // as "12,345" under a culture that uses commas.
            positionText.Bind(TextBlock.TextProperty, new ReflectionBinding("PositionCount") { StringFormat = "{0:N0}" });
            rowGrid.Children.Add(positionText);

            // Profit pill
            var profitText = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                TextAlignment = TextAlignment.Right
            };
            profitText.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitText"));
            var profitPill = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Child = profitText
            };
            Grid.SetColumn(profitPill, 5);
            profitPill.Classes.Add("profit-pill");
            // BindClass adds the "loss" class while IsLoss is true and removes it when it turns
            // false. Styles can then recolor the pill without a converter.
            profitPill.BindClass("loss", new ReflectionBinding("IsLoss"), null);
            rowGrid.Children.Add(profitPill);

            // Total value
            var valueText = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(valueText, 6);
            valueText.Bind(TextBlock.TextProperty, new ReflectionBinding("ValueText"));
            rowGrid.Children.Add(valueText);

            // Enable switch
            var enableSwitch = new ToggleSwitch { HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetColumn(enableSwitch, 7);
            // OneWay means a click never writes back to Enabled. The item changes only when the
            // view's handler updates it, and that update then flows back into the switch.
            enableSwitch.Bind(ToggleSwitch.IsCheckedProperty, new ReflectionBinding("Enabled") { Mode = BindingMode.OneWay });
            // An empty ReflectionBinding binds to the data context itself. Tag therefore holds the
            // whole user item for the handlers.
            enableSwitch.Bind(Control.TagProperty, new ReflectionBinding());
            // Wired to pointer release and key-up rather than to a checked-changed event. A
            // binding update from the item therefore does not fire the commit handler. Handled
            // events count too: the switch marks the release or key-up that toggles it handled.
            enableSwitch.AddHandler(InputElement.PointerReleasedEvent, view.EnableSwitch_Commit, handledEventsToo: true);
            // Key-up gets its own handler so that keyboard toggling also reaches the commit logic,
            // not just pointer release.
            enableSwitch.AddHandler(InputElement.KeyUpEvent, view.EnableSwitch_KeyUp, handledEventsToo: true);
            rowGrid.Children.Add(enableSwitch);

            // Actions
            var actionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actionsPanel, 8);
            rowGrid.Children.Add(actionsPanel);

            // The detail button carries the user item in Tag just like the switch, so Detail_Click
            // can read which row was clicked.
            var detailButton = new Button { Content = "详情" };
            detailButton.Classes.Add("Flat");
            detailButton.Classes.Add("Rounded");
            detailButton.Classes.Add("soft");
            detailButton.Bind(Control.TagProperty, new ReflectionBinding());
            detailButton.Click += view.Detail_Click;
            actionsPanel.Children.Add(detailButton);

            var expandButton = new Button();
            // The expand button's text comes from the item through SubAccountsToggleText, so the
            // label can change between expanded and collapsed states.
            expandButton.Bind(ContentControl.ContentProperty, new ReflectionBinding("SubAccountsToggleText"));
            expandButton.Classes.Add("Flat");
            expandButton.Classes.Add("Rounded");
            expandButton.Bind(Control.TagProperty, new ReflectionBinding());
            // The collapse button inside the panel is wired to this same handler.
            // ExpandSubAccounts_Click therefore serves both controls and works from the item in
            // Tag.
            expandButton.Click += view.ExpandSubAccounts_Click;
            actionsPanel.Children.Add(expandButton);

            var moreButton = new Button { Content = "更多" };
            moreButton.Classes.Add("Flat");
            moreButton.Classes.Add("Rounded");
            // The menu items live in a flyout rather than in the row grid. Each item still binds
            // Tag to the item so its handler can find the user.
            var moreFlyout = new MenuFlyout();

            var resetPasswordItem = new MenuItem { Header = "重置密码" };
            resetPasswordItem.Bind(Control.TagProperty, new ReflectionBinding());
            resetPasswordItem.Click += view.ResetPassword_Click;
            moreFlyout.Items.Add(resetPasswordItem);

            var bindItem = new MenuItem { Header = "绑定授权码" };
            bindItem.Bind(Control.TagProperty, new ReflectionBinding());
            bindItem.Click += view.Bind_Click;
            moreFlyout.Items.Add(bindItem);

            // The separator sets the delete entry apart from the two non-destructive entries above
            // it.
            moreFlyout.Items.Add(new Separator());

            var deleteItem = new MenuItem { Header = "删除账号" };
            deleteItem.Bind(Control.TagProperty, new ReflectionBinding());
            deleteItem.Click += view.Delete_Click;
            moreFlyout.Items.Add(deleteItem);

            moreButton.Flyout = moreFlyout;
            actionsPanel.Children.Add(moreButton);

            // Sub-accounts loading indicator
            var loadingText = new TextBlock { Text = "正在加载子账号...", FontSize = 14 };
            BindResource(loadingText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            var loadingBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(26, 14, 26, 14),
                Child = loadingText
            };
            // The loading strip is shown only while ShowSubAccountsLoading is true on the item. It
            // sits between the row and the panel in the stack.
            loadingBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("ShowSubAccountsLoading"));
            BindResource(loadingBorder, Border.BackgroundProperty, "GARROREX.TableHeader");
            BindResource(loadingBorder, Border.BorderBrushProperty, "GARROREX.BorderSubtle");
            root.Children.Add(loadingBorder);

            // Sub-accounts panel
            var subPanelContent = new StackPanel { Spacing = 10 };
            var subPanel = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(26, 16, 26, 16),
                Child = subPanelContent
            };
            // The panel's visibility follows ShowSubAccountsPanel. Inside it, the empty message
            // and the table have their own flags, further down.
            subPanel.Bind(Visual.IsVisibleProperty, new ReflectionBinding("ShowSubAccountsPanel"));
            BindResource(subPanel, Border.BackgroundProperty, "GARROREX.TableHeader");
            BindResource(subPanel, Border.BorderBrushProperty, "GARROREX.BorderSubtle");
            root.Children.Add(subPanel);

            // The star column takes the title and owner line, and the Auto column fits the
            // collapse button at the right edge.
            var titleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            subPanelContent.Children.Add(titleGrid);

            var titlePanel = new StackPanel { Spacing = 2 };
            titleGrid.Children.Add(titlePanel);

            titlePanel.Children.Add(new TextBlock
            {
                Text = "子账号列表",
                FontSize = 15,
                FontWeight = FontWeight.SemiBold
            });

            var ownerText = new TextBlock { FontSize = 13 };
            BindResource(ownerText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            // Inlines is non-null on a TextBlock, which is why the null-forgiving operator is
            // used. The owner line is built from a fixed label run, a space, and a run bound to
            // the item's Username.
            ownerText.Inlines!.Add(new Run { Text = "归属主账号：" });
            ownerText.Inlines.Add(" ");
            var ownerRun = new Run();
            // This run binds to the same Username that the row shows. The panel therefore always
            // names the account it belongs to.
            ownerRun.Bind(Run.TextProperty, new ReflectionBinding("Username"));
            ownerText.Inlines.Add(ownerRun);
            titlePanel.Children.Add(ownerText);

            var collapseButton = new Button { Content = "收起" };
            Grid.SetColumn(collapseButton, 1);
            collapseButton.Classes.Add("Flat");
            collapseButton.Classes.Add("Rounded");
            collapseButton.Bind(Control.TagProperty, new ReflectionBinding());
            // The collapse button reuses the expand handler and binds Tag to the same item, so it
            // acts on its own row.
            collapseButton.Click += view.ExpandSubAccounts_Click;
            titleGrid.Children.Add(collapseButton);

            // Empty state
            var emptyText = new TextBlock
            {
                Text = "该主账号暂无子账号",
                FontSize = 14,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            BindResource(emptyText, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            var emptyBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(18),
                Child = emptyText
            };
            // ShowSubAccountsEmpty controls the empty message and ShowSubAccountsContent controls
            // the table below. Each is its own flag on the item.
            emptyBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("ShowSubAccountsEmpty"));
            BindResource(emptyBorder, Border.BackgroundProperty, "GARROREX.PanelSoft");
            BindResource(emptyBorder, Border.BorderBrushProperty, "GARROREX.Border");
            subPanelContent.Children.Add(emptyBorder);

            // Sub-accounts table
            var tablePanel = new StackPanel();
            // ClipToBounds trims the header and row backgrounds to the 10-pixel rounded corners.
            // Without it, they would paint over the border's corners.
            var tableBorder = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                ClipToBounds = true,
                Child = tablePanel
            };
            tableBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("ShowSubAccountsContent"));
            BindResource(tableBorder, Border.BackgroundProperty, "GARROREX.PanelBackground");
            BindResource(tableBorder, Border.BorderBrushProperty, "GARROREX.Border");
            subPanelContent.Children.Add(tableBorder);

            // The eight widths must match the cell grid that BuildSubAccountRow creates for each
            // sub-account, or headers and cells drift out of line. The header indexes 0 to 7 below
            // follow this order.
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("55,175,90,70,110,110,145,150"),
                ColumnSpacing = 10
            };
            var headerBorder = new Border { Child = headerGrid };
            headerBorder.Classes.Add("web-table-header");
            tablePanel.Children.Add(headerBorder);

            // Column 0 holds the ID. Columns 3 to 5 (positions, profit, total assets) are
            // right-aligned to suit numbers, and the rest stay left-aligned.
            headerGrid.Children.Add(CreateHeader("ID", 0, false));
            headerGrid.Children.Add(CreateHeader("子账户", 1, false));
            headerGrid.Children.Add(CreateHeader("状态", 2, false));
            headerGrid.Children.Add(CreateHeader("持仓", 3, true));
            headerGrid.Children.Add(CreateHeader("累计盈亏", 4, true));
            headerGrid.Children.Add(CreateHeader("总资产", 5, true));
            headerGrid.Children.Add(CreateHeader("最后登录", 6, false));
            headerGrid.Children.Add(CreateHeader("操作", 7, false));

            // The template ignores both the item and the name scope it is passed, and builds a
            // fresh row for each sub-account. The ItemsControl then gives each built row its item
            // as data context.
            var subAccountsList = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildSubAccountRow(provider))
            };
            // SubAccounts on the user item feeds the list. Each row's bindings resolve against one
            // sub-account, not against the user.
            subAccountsList.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("SubAccounts"));
            tablePanel.Children.Add(subAccountsList);

            // The caller receives the whole stack, and its data context becomes the user item when
            // the stack is used as an item template.
            return root;
        }

        /// <summary>The sub-account row: the markup under the view's "SubAccountRow" key.</summary>
        public static Control BuildSubAccountRow(IServiceProvider provider)
        {
            // The view is resolved exactly as BuildUserRow does it, so both builders share the
            // same provider requirement.
            var view = (AdminUsersView)((IRootObjectProvider)provider.GetService(typeof(IRootObjectProvider))!).RootObject;
            // The view's own Resources must hold an IDataTemplate under "SubAccountRow", or the
            // cast or dereference fails. Build gets null as its data because the ItemsControl
            // assigns the data context after the row is built.
            return ((IDataTemplate)view.Resources["SubAccountRow"]!).Build(null)!;
        }

        private static TextBlock CreateHeader(string text, int column, bool alignRight)
        {
            // Headers use 12-point text, smaller than the row cells.
            var header = new TextBlock { Text = text, FontSize = 12 };
            // Column 0 is the default, so skipping SetColumn for it gives the same placement.
            if (column != 0)
            {
                Grid.SetColumn(header, column);
            }
            BindResource(header, TextBlock.ForegroundProperty, "GARROREX.TextDim");
            // Only numeric columns ask for right alignment, which matches how their cells line up
            // under them.
            if (alignRight)
            {
                header.TextAlignment = TextAlignment.Right;
            }
            return header;
        }

        private static void BindResource(Control target, AvaloniaProperty property, string key)
        {
            // GetResourceObservable looks the key up from the target's place in the tree and
            // publishes again when resources change. The brush therefore resolves once the control
            // is attached and follows theme changes.
            target.Bind(property, target.GetResourceObservable(key));
        }
    }

    /// <summary>Gives the row templates the view as their root object, as a XAML load would.</summary>
    private sealed class RootProvider(AdminUsersView view) : IServiceProvider, IRootObjectProvider
    {
        /// <summary>
        /// Both root properties return the same view, which is what the builders read when they
        /// cast to AdminUsersView.
        /// </summary>
        public object RootObject => view;
        public object IntermediateRootObject => view;
        /// <summary>
        /// Only IRootObjectProvider is served. A request for any other service type returns null,
        /// so a builder that asks for something else gets nothing back.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType == typeof(IRootObjectProvider) ? this : null;
    }
}
