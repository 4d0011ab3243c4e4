/*
 * Starts the Avalonia desktop application with platform detection. Once the framework is
 * initialized, App applies the Fluent theme, builds the service container with BuildPostItServices
 * and resolves MainWindow from it, so the window and its views get their dependencies injected.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Themes.Fluent;
using Microsoft.Extensions.DependencyInjection;
using PostIt.Helpers;
using PostIt.Views;

namespace PostIt;

public static class Program
{
    /// <summary>
    /// The Windows desktop UI thread has to be a single-threaded COM apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect();
}

public class App : Application
{
    public override void Initialize() => Styles.Add(new FluentTheme());

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // A main window is set only under the classic desktop lifetime; other lifetimes get
            // none.
            desktop.MainWindow = new ServiceCollection().BuildPostItServices().GetRequiredService<MainWindow>();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
