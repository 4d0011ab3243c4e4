/*
 * Starts the API server on a free local port, writes the app's settings and sign-in token files
 * into a temporary home folder, and builds the app's services and MainView from them. The assembly
 * attributes make Avalonia's headless test runner build its app through BuildAvaloniaApp and run
 * tests one at a time, which matters because StartAsync changes process-wide environment
 * variables.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PostIt.Helpers;
using PostIt.ViewModels;
using PostIt.Views;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(PostItSession))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The API server stand-in on a free port, and the app's services pointed at it, signed in as a user.</summary>
public sealed class PostItSession : IAsyncDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("postit").FullName;
    private WebApplication server = null!;

    public ServiceCollection Services { get; } = new();
    public IServiceProvider Provider { get; private set; } = null!;
    public MainView MainView { get; private set; } = null!;
    public string Downloads => Path.Combine(folder, "Downloads");

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<PostIt.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public static async Task<PostItSession> StartAsync(string user)
    {
        var session = new PostItSession();
        // Port 0 lets the OS pick a free port, and the real address exists only after StartAsync,
        // so Urls is read after the start.
        session.server = ApiServer.Build(["--urls", "http://127.0.0.1:0"]);
        await session.server.StartAsync();
        string url = session.server.Urls.First();
        // HOME and XDG_CONFIG_HOME both point at the temp folder, so the settings and token files
        // written under its PostIt subfolder are the ones the app finds.
        Environment.SetEnvironmentVariable("HOME", session.folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", session.folder);
        Directory.CreateDirectory(Path.Combine(session.folder, "PostIt"));
        File.WriteAllText(Path.Combine(session.folder, "PostIt", "settings.json"),
            JsonSerializer.Serialize(new { apiUrl = url, blogsApiUrl = url, reverseGeocodingUrl = url }));
        session.SignIn(user);
        session.Provider = session.Services.BuildPostItServices();
        session.MainView = session.Provider.GetRequiredService<MainView>();
        return session;
    }

    /// <summary>
    /// Overwrites tokens.json; the access token is the user name with "-token" appended, so "ana"
    /// gives "ana-token".
    /// </summary>
    public void SignIn(string user) => File.WriteAllText(Path.Combine(folder, "PostIt", "tokens.json"),
        JsonSerializer.Serialize(new { accessToken = user + "-token", userName = user }));

    public Page Top => MainView.NavigationStack[^1];

    /// <summary>Opens a screen as MainView does, and gives its view model.</summary>
    public async Task<TViewModel> OpenAsync<TPage, TViewModel>(Func<TViewModel, Task>? load = null)
        where TPage : Page
        where TViewModel : PageViewModel
    {
        await MainView.Open<TPage, TViewModel>(load);
        Assert.IsType<TPage>(Top);
        return (TViewModel)Top.DataContext!;
    }

    public async ValueTask DisposeAsync() => await server.DisposeAsync();
}
