/*
 * Saves the account profile edited in the settings view. It checks the username and nickname
 * fields, sends them through the shared API client, then either logs out to the login screen when
 * the server asks for a new login or refreshes the user info.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SukiUI.Controls;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

public partial class SettingsView : UserControl
{
    /// <summary>
    /// Any exception from validation or the API calls is caught below and its message shown.
    /// </summary>
    private async void SaveAccountProfileClicked(object? sender, RoutedEventArgs e)
    {
        try
        {
            var username = UserNameBox.Text?.Trim() ?? "";
            var nickname = NicknameBox.Text?.Trim() ?? "";
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(nickname))
            {
                ShowMessage("用户名和昵称不能为空。");
                return;
            }
            // The password is only required, and the username only sent, when it differs from the
            // last loaded name.
            var changingUsername = username != _loadedUsername;
            if (changingUsername && string.IsNullOrWhiteSpace(UsernamePasswordBox.Text))
            {
                ShowMessage("修改用户名需要输入当前密码。");
                return;
            }
            var result = await App.Api.UpdateProfileAsync(nickname, changingUsername ? username : null, changingUsername ? UsernamePasswordBox.Text : null);
            // The password box is cleared only after a successful update; a thrown call leaves it
            // filled.
            UsernamePasswordBox.Text = "";
            _loadedUsername = result.UserName;
            if (result.ReloginRequired)
            {
                ShowMessage("用户名已修改，请重新登录。");
                // The short pause keeps the message visible before logout replaces the view with
                // the login screen.
                await Task.Delay(800);
                await App.Api.LogoutAsync();
                App.MainWindow?.ShowLogin();
                return;
            }
            await App.Api.GetUserInfoAsync();
            ShowSuccess("账户资料已保存并生效。");
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }
}
