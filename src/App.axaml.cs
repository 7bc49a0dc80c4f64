/*
 * Sets up the Avalonia application by loading its XAML, initializing the theme manager, and
 * creating the main window under a classic desktop lifetime. The API clients and update manager
 * are static, so the whole process shares one instance of each.
 */
using TalveRo.Services;
using SelneVo.Suki.Services;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Themes.Fluent;
using SelneVo.Suki.Views;

namespace SelneVo.Suki
{
    public class App : Application
    {
        /// <summary>
        /// Stays null unless the lifetime is classic desktop.
        /// </summary>
        public static MainWindow? MainWindow { get; private set; }

        public static ApiClient Api { get; } = new();
        /// <summary>
        /// Static initializers run in textual order, so Api is already constructed when it is
        /// passed here.
        /// </summary>
        public static AdminApi AdminApi { get; } = new(Api);
        public static ClientUpdateDownloadManager ClientUpdates { get; } = new();

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            ThemeManager.Initialize();
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                MainWindow = new MainWindow();
                desktop.MainWindow = MainWindow;
            }

            // Called after the window is assigned to the lifetime.
            base.OnFrameworkInitializationCompleted();
        }
    }
}
