using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Microsoft.Extensions.DependencyInjection;
using PostIt.Services;
using PostIt.ViewModels;
using PostIt.Views.Commands;

namespace PostIt.Views;

public class MainWindow : Window
{
    public MainWindow(MainView view)
    {
        Title = "PostIt";
        Width = 1000;
        Height = 720;
        Content = view;
    }
}

/// <summary>Shows whether the stored tokens sign a user in.</summary>
public class SessionStatusBanner : Border
{
    public SessionStatusBanner(SessionStatusViewModel session)
    {
        DataContext = session;
        Padding = new Thickness(8);
        Background = Avalonia.Media.Brushes.LightYellow;
        Child = new TextBlock { [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(session.Text)) };
    }
}

/// <summary>The navigation host: the session banner, the screens' entries, and the pages they open.</summary>
public class MainView : NavigationPage
{
    private readonly IServiceProvider services;

    public MainView(IServiceProvider services, SessionStatusBanner banner)
    {
        this.services = services;
        var menu = new StackPanel { Margin = new Thickness(16), Spacing = 8, HorizontalAlignment = HorizontalAlignment.Left };
        // The banner is a singleton: a new host takes it over from an earlier one.
        (banner.Parent as Panel)?.Children.Remove(banner);
        menu.Children.Add(banner);
        menu.Children.Add(Entry("Administration", () => Open<AdministrationPage, AdministrationViewModel>()));
        menu.Children.Add(Entry("Mes demandes en cours", () => Open<ProviderOngoingRequestsPage, ProviderOngoingRequestsViewModel>()));
        menu.Children.Add(Entry("Usage des ressources", () => Open<ResourceUsagePage, ResourceUsageViewModel>()));
        menu.Children.Add(Entry("Commande billing", () => Open<BrushPage, BrushPageViewModel>(vm => vm.LoadAsync(null))));
        _ = PushAsync(new ContentPage { Header = "PostIt", Content = menu });
    }

    /// <summary>Pushes the page with its view model, then runs the view model's loading.</summary>
    public async Task Open<TPage, TViewModel>(Func<TViewModel, Task>? load = null)
        where TPage : Page
        where TViewModel : PageViewModel
    {
        var page = services.GetRequiredService<TPage>();
        var viewModel = services.GetRequiredService<TViewModel>();
        viewModel.Host = this;
        page.DataContext = viewModel;
        await PushAsync(page);
        if (load is not null) await load(viewModel);
    }

    private static Button Entry(string text, Func<Task> open)
    {
        var button = new Button { Content = text, MinWidth = 240 };
        button.Click += async (_, _) => await open();
        return button;
    }
}
