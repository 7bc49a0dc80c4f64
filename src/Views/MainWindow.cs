using Avalonia.Controls;
using TalveRo.Models;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

/// <summary>
/// The one window. At start it restores the saved session, checks it with the service and shows
/// the shell; without a session, or when the service refuses it, it shows the login screen.
/// </summary>
public sealed class MainWindow : Window
{
    public MainWindow()
    {
        Title = "GARROREX Quant";
        Width = 1440;
        Height = 900;
        MinWidth = 1100;
        MinHeight = 700;
        if (App.Api.HasSession)
        {
            Content = new TextBlock
            {
                Text = "正在恢复登录…",
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            };
            _ = RestoreSessionAsync();
        }
        else
        {
            Content = new LoginView();
        }
    }

    private async Task RestoreSessionAsync()
    {
        try
        {
            ShowShell(await App.Api.GetUserInfoAsync());
        }
        catch (ApiException)
        {
            ShowLogin();
        }
    }

    /// <summary>Shows the shell of the logged-in user.</summary>
    public void ShowShell(UserInfo user)
    {
        Content = user.IsAdmin ? new AdminShellView() : new ShellView();
    }

    /// <summary>Clears the session and shows the login screen.</summary>
    public void ShowLogin()
    {
        App.Api.ClearSession();
        Content = new LoginView();
    }
}
