using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using SelneVo.Suki;
using SelneVo.Suki.Tests;
using SelneVo.Suki.Views;
using StandIn;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelneVo.Suki.Tests;

/// <summary>
/// Starts the stand-in server in this process on a free loopback port and points the client at it
/// (SELNEVO_API_URL) before the real App, and so App.Api, is first touched. Session and theme
/// files go to a folder of this run.
/// </summary>
public static class TestApp
{
    public static Store Store { get; private set; } = null!;

    public static AppBuilder BuildAvaloniaApp()
    {
        var data = Path.Combine(Path.GetTempPath(), "selnevo-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(data);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        var server = StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        server.StartAsync().GetAwaiter().GetResult();
        Store = server.Services.GetRequiredService<Store>();
        var url = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        Environment.SetEnvironmentVariable("SELNEVO_API_URL", url);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

/// <summary>What the tests do as a user does: open the window, type, click, wait for the reply.</summary>
public static class Ui
{
    /// <summary>Seed data again, no session, and a new main window showing the login screen.</summary>
    public static MainWindow NewWindow()
    {
        TestApp.Store.Reset();
        App.Api.ClearSession();
        var window = new MainWindow();
        window.Show();
        return window;
    }

    public static async Task<MainWindow> LoginAsync(string userName, string password)
    {
        var window = NewWindow();
        Find<TextBox>(window, "UserNameBox").Text = userName;
        Find<TextBox>(window, "PasswordBox").Text = password;
        Click(Find<Button>(window, "LoginButton"));
        await WaitUntil(() => window.Content is not LoginView);
        return window;
    }

    public static T Find<T>(ILogical root, string name) where T : Control
        => root.GetLogicalDescendants().OfType<T>().First(c => c.Name == name);

    public static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Runs the UI's work until the condition holds; fails after fifteen seconds.</summary>
    public static async Task WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The condition did not hold within fifteen seconds.");
            }
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }
    }
}
