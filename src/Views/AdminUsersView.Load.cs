/*
 * Loads one page of admin user accounts using the current keyword, role and status filters, then
 * fills the list, pager, totals and summary counters. It also checks and submits the
 * create-account form and reloads the list afterwards. Both methods catch every exception and show
 * its message instead of rethrowing. LoadAsync reads _page and PageSize and writes _pages.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using SelneVo.Suki.Services;

namespace SelneVo.Suki.Views;

public partial class AdminUsersView : UserControl
{
    private async Task LoadAsync()
    {
        try
        {
            var role = (RoleBox.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            var status = (StatusBox.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            var data = await App.AdminApi.GetUsersAsync(_page, PageSize, KeywordBox.Text?.Trim(), role, status, includeCount: true);
            // When a query with no filters reports a total of zero, it is retried without
            // requesting a count. The list from that second call replaces the first, and its total
            // may then be inexact.
            if (data.Total.Value == 0
                && string.IsNullOrWhiteSpace(KeywordBox.Text)
                && string.IsNullOrWhiteSpace(role)
                && string.IsNullOrWhiteSpace(status))
            {
                data = await App.AdminApi.GetUsersAsync(_page, PageSize, null, null, null, includeCount: false);
            }

            // An inexact total falls back to the number of rows returned. Example: a total of 45
            // with PageSize 20 gives ceil(2.25) = 3 pages, while a total of 0 still gives 1 page,
            // so the pager never shows zero pages.
            var totalCount = data.Total.IsExact ? data.Total.Value : data.List.Count;
            _pages = Math.Max(1, (int)Math.Ceiling(totalCount / (double)PageSize));
            UserItems.ItemsSource = data.List;
            EmptyText.IsVisible = data.List.Count == 0;
            TotalText.Text = data.Total.IsExact ? $"共 {totalCount} 个主账号" : $"当前显示 {data.List.Count} 个主账号";
            PageText.Text = $"{_page} / {_pages}";
            ParentCountText.Text = data.Summary.ParentCount.ToString("N0");
            EnabledCountText.Text = data.Summary.EnabledParent.ToString("N0");
            SubCountText.Text = data.Summary.SubCount.ToString("N0");
            ExpiredCountText.Text = data.Summary.ExpiredParent.ToString("N0");
            var roleName = (RoleBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "全部角色";
            var statusName = (StatusBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "全部状态";
            UserFilterText.Text = $"{(string.IsNullOrWhiteSpace(KeywordBox.Text) ? "全部账号" : KeywordBox.Text.Trim())} · {roleName} · {statusName}";
            UserPageSummaryText.Text = $"本页 {data.List.Count} 个主账号 · 第 {_page} / {_pages} 页";
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message);
        }
    }

    private async void CreateRealUser_Click(object? sender, RoutedEventArgs eventArgs)
    {
        try
        {
            var username = CreateUsernameBox.Text?.Trim() ?? "";
            if (username.Length < 3)
            {
                throw new InvalidOperationException("用户名至少需要 3 位。");
            }

            // Empty or non-numeric text fails TryParse and gets the same error as a value outside
            // 1 to 3650 inclusive.
            if (!int.TryParse(CreateDaysBox.Text, out var days) || days is < 1 or > 3650)
            {
                throw new InvalidOperationException("授权天数必须在 1 到 3650 之间。");
            }

            // Falls back to "user" when no role is selected or the selected item has no tag.
            var role = (CreateRoleBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "user";
            var result = await App.AdminApi.CreateUserAsync(new
            {
                username,
                password = CreatePasswordBox.Text ?? "",
                nickname = CreateNicknameBox.Text?.Trim() ?? "",
                role,
                inviteCode = CreateInviteBox.Text?.Trim() ?? "",
                days
            });
            // The overlay closes only after a successful create. On any error it stays open with
            // the entered values kept.
            CreateOverlay.IsVisible = false;
            ShowMessage($"账号 {result.Username} 创建成功，初始密码：{result.Password}");
            // Reloading after the message lets the new account appear under the current filters
            // and page.
            await LoadAsync();
        }
        catch (Exception exception)
        {
            ShowMessage(exception.Message);
        }
    }
}
