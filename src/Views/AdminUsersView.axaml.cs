/*
 * Runs the admin user list page: filter and paging controls, per-row actions, and overlays for
 * creating users, binding an invite code and confirming deletes. Handlers that change a user call
 * App.AdminApi and, on success, reload the list through LoadAsync. Errors and results appear in
 * the shared message panel. Bind and delete are two-step: opening the overlay stores the target in
 * a field, and the submit handler later reads that field.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using SelneVo.Suki.Models;

namespace SelneVo.Suki.Views;

public partial class AdminUsersView : UserControl
{
    private const int PageSize = 20;
    /// <summary>
    /// One-based current page. Previous and Next keep it between 1 and _pages, and every filter
    /// change resets it to 1.
    /// </summary>
    private int _page = 1;
    private int _pages = 1;
    /// <summary>
    /// Set when the bind overlay opens and read on submit. Closing the overlay does not clear it.
    /// </summary>
    private AdminUserItem? _bindUser;
    /// <summary>
    /// Pending delete target, either a top-level user or a sub-account, since both are deleted by
    /// id. Null means there is nothing to confirm.
    /// </summary>
    private int? _deleteUserId;
    private string _deleteUserDisplay = "";

    public AdminUsersView()
    {
        InitializeComponent();
        // Every row is built from the same template factory, which is handed a RootProvider over
        // this view.
        UserItems.ItemTemplate = new FuncDataTemplate<object>((_, _) => AdminUsersTemplates.BuildUserRow(new RootProvider(this)));
        // Fires on every attach, so leaving and returning to the page fetches the list again.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async void Search_Click(object? sender, RoutedEventArgs e)
    {
        // Goes back to page 1 so a narrower filter cannot leave the view on a page beyond the new
        // result count.
        _page = 1;
        await LoadAsync();
    }

    private async void Reset_Click(object? sender, RoutedEventArgs e)
    {
        KeywordBox.Text = "";
        // Index 0 is taken to be the unfiltered choice in each combo box.
        RoleBox.SelectedIndex = 0;
        StatusBox.SelectedIndex = 0;
        _page = 1;
        await LoadAsync();
    }

    private async void Previous_Click(object? sender, RoutedEventArgs e)
    {
        if (_page <= 1)
        {
            return;
        }
        _page--;
        await LoadAsync();
    }

    private async void Next_Click(object? sender, RoutedEventArgs e)
    {
        if (_page >= _pages)
        {
            return;
        }
        _page++;
        await LoadAsync();
    }

    private void OpenCreate_Click(object? sender, RoutedEventArgs e)
    {
        CreateUsernameBox.Text = "";
        CreatePasswordBox.Text = "";
        CreateNicknameBox.Text = "";
        CreateRoleBox.SelectedIndex = 0;
        CreateDaysBox.Text = "30";
        CreateInviteBox.Text = "";
        CreateOverlay.IsVisible = true;
    }

    private void Detail_Click(object? sender, RoutedEventArgs e)
    {
        // Rows carry their data item in Tag, and the handler ignores buttons without one.
        if (sender is Button button && button.Tag is AdminUserItem user)
        {
            this.FindAncestorOfType<AdminShellView>()?.ShowUserDetail(user.Id);
        }
    }

    private void SubAccountDetail_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is AdminSubAccountItem subAccount)
        {
            this.FindAncestorOfType<AdminShellView>()?.ShowUserDetail(subAccount.Id);
        }
    }

    private async void ExpandSubAccounts_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: AdminUserItem user })
        {
            return;
        }

        // The same button both expands and collapses. Collapsing keeps the already loaded
        // sub-accounts, so expanding again does not refetch.
        if (user.IsExpanded)
        {
            user.IsExpanded = false;
            return;
        }

        user.IsExpanded = true;
        // Sub-accounts are fetched only once per item. The loading flag also stops a quick second
        // click from starting a duplicate request while the first is still awaited.
        if (user.IsSubAccountsLoaded || user.IsSubAccountsLoading)
        {
            return;
        }

        try
        {
            user.IsSubAccountsLoading = true;
            var data = await App.AdminApi.GetSubAccountsAsync(user.Id);
            user.SubAccounts.Clear();
            foreach (var subAccount in data.List)
            {
                user.SubAccounts.Add(subAccount);
            }
            user.IsSubAccountsLoaded = true;
            // Called after the loaded flag is set, so bound state reflects the filled list.
            user.NotifySubAccountState();
        }
        catch (Exception exception)
        {
            // On failure the row collapses and IsSubAccountsLoaded stays false, so the next expand
            // tries the fetch again.
            user.IsExpanded = false;
            ShowMessage(exception.Message);
        }
        finally
        {
            user.IsSubAccountsLoading = false;
        }
    }

    private void CloseCreate_Click(object? sender, RoutedEventArgs e) => CreateOverlay.IsVisible = false;

    /// <summary>
    /// Committing on pointer release and on Enter or Space keeps mouse and keyboard toggling on the
    /// same path.
    /// </summary>
    private async void EnableSwitch_Commit(object? sender, PointerReleasedEventArgs e)
    {
        if (sender is ToggleSwitch toggle)
        {
            await CommitEnabledStateAsync(toggle);
        }
    }

    private async void EnableSwitch_KeyUp(object? sender, KeyEventArgs e)
    {
        if ((e.Key is Key.Enter or Key.Space)
            && sender is ToggleSwitch toggle)
        {
            await CommitEnabledStateAsync(toggle);
        }
    }

    private async Task CommitEnabledStateAsync(ToggleSwitch toggle)
    {
        if (toggle.Tag is not AdminUserItem user)
        {
            return;
        }

        var enabled = toggle.IsChecked == true;
        // Returns early when the switch already matches the item, for example a release that did
        // not flip it.
        if (enabled == user.Enabled)
        {
            return;
        }

        try
        {
            await App.AdminApi.UpdateUserAsync(user.Id, new { enabled });
            ShowMessage(enabled ? "账号已启用。" : "账号已停用。");
            await LoadAsync();
        }
        catch (Exception exception)
        {
            // Puts the switch back to the last known state so the UI does not show a change the
            // server rejected.
            toggle.IsChecked = user.Enabled;
            ShowMessage(exception.Message);
        }
    }

    private async void ResetPassword_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { Tag: AdminUserItem user })
        {
            return;
        }

        try
        {
            var result = await App.AdminApi.ResetPasswordAsync(user.Id);
            ShowMessage($"新密码：{result.Password}");
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message);
        }
    }

    private void Bind_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { Tag: AdminUserItem user })
        {
            return;
        }
        _bindUser = user;
        BindUserText.Text = $"用户：{user.DisplayName}（{user.Username}）";
        BindCodeBox.Text = "";
        BindOverlay.IsVisible = true;
    }

    private void CloseBind_Click(object? sender, RoutedEventArgs e) => BindOverlay.IsVisible = false;

    private async void SubmitBind_Click(object? sender, RoutedEventArgs e)
    {
        if (_bindUser is null)
        {
            return;
        }
        try
        {
            // The code is trimmed and upper-cased, so " ab12 " is sent as "AB12". Null text is
            // sent as an empty string.
            await App.AdminApi.BindInviteAsync(_bindUser.Id, BindCodeBox.Text?.Trim().ToUpperInvariant() ?? "");
            BindOverlay.IsVisible = false;
            ShowMessage("授权码绑定成功。");
            await LoadAsync();
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message);
        }
    }

    private void Delete_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control { Tag: AdminUserItem user })
        {
            return;
        }
        _deleteUserId = user.Id;
        _deleteUserDisplay = user.DisplayName;
        // The message warns that sub-accounts and history are removed along with the user.
        ConfirmText.Text = $"确认删除 {user.DisplayName}？其子账号和历史操作记录也会一并清理，该操作不可恢复。";
        ConfirmOverlay.IsVisible = true;
    }

    private void DeleteSubAccount_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: AdminSubAccountItem subAccount })
        {
            return;
        }
        _deleteUserId = subAccount.Id;
        _deleteUserDisplay = subAccount.DisplayName;
        ConfirmText.Text = $"确认删除子账号 {subAccount.DisplayName}（{subAccount.Username}）？该操作不可恢复。";
        ConfirmOverlay.IsVisible = true;
    }

    private void CloseDelete_Click(object? sender, RoutedEventArgs e) => ConfirmOverlay.IsVisible = false;

    private async void ConfirmDelete_Click(object? sender, RoutedEventArgs e)
    {
        if (_deleteUserId is null)
        {
            return;
        }
        try
        {
            // The same call serves both top-level users and sub-accounts.
            await App.AdminApi.DeleteUserAsync(_deleteUserId.Value);
            ConfirmOverlay.IsVisible = false;
            ShowMessage($"{_deleteUserDisplay} 已删除。");
            // Cleared only after a successful delete. On failure the overlay and target remain, so
            // confirming again retries.
            _deleteUserId = null;
            _deleteUserDisplay = "";
            await LoadAsync();
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message);
        }
    }

    private void ShowMessage(string message)
    {
        MessageText.Text = message;
        MessagePanel.IsVisible = true;
    }
}
