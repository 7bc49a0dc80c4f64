/*
 * Covers the login window and session handling. It checks that a good login reaches the shell and
 * fills the user card, that empty or wrong credentials show their messages, and that an error
 * reply becomes an ApiException carrying the server's message and code. It also checks that a
 * saved session lets a new window skip the login screen and that logout returns to it. Each test
 * starts from Ui.NewWindow or Ui.LoginAsync, which reset the seed data and clear the session.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SelneVo.Suki.Views;
using TalveRo.Services;

namespace SelneVo.Suki.Tests;

public class FoundationTests
{
    [AvaloniaFact]
    public async Task Login_reaches_the_shell_and_fills_the_user_card()
    {
        var window = await Ui.LoginAsync("trader", "trader123");

        var shell = Assert.IsType<ShellView>(window.Content);
        Assert.Equal("张三", shell.Get<TextBlock>("SidebarUserNameText").Text);
        // The avatar shows the first character of the user's display name.
        Assert.Equal("张", shell.Get<TextBlock>("AvatarText").Text);
        Assert.Equal("trader", App.Api.Session.UserName);
    }

    [AvaloniaFact]
    public async Task Empty_field_and_wrong_password_show_their_messages()
    {
        var window = Ui.NewWindow();
        var message = Ui.Find<TextBlock>(window, "LoginMessageText");
        Ui.Find<TextBox>(window, "UserNameBox").Text = "trader";
        Ui.Click(Ui.Find<Button>(window, "LoginButton"));
        // The empty-password check happens without a server call, so the message is asserted at
        // once. A wrong password needs the server's reply, hence WaitUntil below.
        Assert.Equal("请输入用户名和密码", message.Text);

        Ui.Find<TextBox>(window, "PasswordBox").Text = "wrong";
        Ui.Click(Ui.Find<Button>(window, "LoginButton"));
        await Ui.WaitUntil(() => message.Text == "用户名或密码错误");
        Assert.IsType<LoginView>(window.Content);
    }

    [AvaloniaFact]
    public async Task Error_envelope_becomes_ApiException_with_the_service_message()
    {
        // NewWindow clears the session, so this call goes out unauthenticated and comes back as a
        // 401 error.
        Ui.NewWindow();
        var ex = await Assert.ThrowsAsync<ApiException>(() => App.Api.GetUserInfoAsync());
        Assert.Equal("登录已失效，请重新登录", ex.Message);
        Assert.Equal(401, ex.Code);
    }

    [AvaloniaFact]
    public async Task Restored_session_skips_the_login_screen_and_logout_returns_to_it()
    {
        await Ui.LoginAsync("trader", "trader123");
        // A second window, opened while the first login's session is still saved, goes straight to
        // the shell.
        var restored = new MainWindow();
        restored.Show();
        await Ui.WaitUntil(() => restored.Content is ShellView);

        // The logout button has no name, so it is found by its content.
        var logout = Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants((ShellView)restored.Content!).OfType<Button>().First(b => Equals(b.Content, "退出"));
        Ui.Click(logout);
        await Ui.WaitUntil(() => restored.Content is LoginView);
        Assert.False(App.Api.HasSession);
    }
}
