/*
 * Builds the app's dependency injection container in one pass. It loads settings, creates the
 * shared API client and the REST facades up front, and registers those ready-made objects as
 * singletons. Pages, dialogs and view models are registered by type as singletons or transients,
 * and the built provider is returned. All facades share one YavscApiClient and one token store, so
 * authentication state is common to them.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using PostIt.Services;
using PostIt.ViewModels;
using PostIt.ViewModels.Chat;
using PostIt.Views;
using PostIt.Views.Blogs;
using PostIt.Views.Chat;
using PostIt.Views.Commands;
using PostIt.Views.Invoice;
using Yavsc.Api.Client;

namespace PostIt.Helpers;

/// <summary>
/// Assembles the PostIt application's service graph: view models, shared
/// <see cref="Settings"/>, the <see cref="YavscApiClient"/> HTTP client and
/// the REST facades provided by the shared Yavsc client library.
/// The blog, file, circle, blog ACL and user search facades are instantiated
/// from Settings.BlogsApiUrl; the other facades resolve Settings.ApiUrl on demand.
/// </summary>
public static class ServiceCollectionHelpers
{
    /// <summary>
    /// Call this once at startup. Each call reloads settings and returns a separate provider with
    /// its own singletons.
    /// </summary>
    public static IServiceProvider BuildPostItServices(this ServiceCollection services)
    {
        var settings = new Settings();
        // Load has to run before the clients below are built, because some of them read URLs from
        // settings right away.
        settings.Load();

        // Tokens are saved in a PostIt folder inside the current user's application data folder.
        var tokenStore = new TokenStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PostIt", "tokens.json"));
        var yavscApiClient = new YavscApiClient(settings, tokenStore);
        // BlogsApiUrl is read once here. If the setting changes after startup, these five clients
        // will not see the new value.
        var blogApiClient = new BlogApiClient(yavscApiClient, settings.BlogsApiUrl, "blogspot");
        var userFilesApiClient = new UserFilesApiClient(yavscApiClient, settings.BlogsApiUrl);
        var circleApiClient = new CircleApiClient(yavscApiClient, settings.BlogsApiUrl);
        var blogAclApiClient = new BlogAclApiClient(yavscApiClient, settings.BlogsApiUrl);
        var userSearchClient = new UserSearchClient(yavscApiClient, settings.BlogsApiUrl);
        // These lambdas capture the single settings instance and read ApiUrl and Authority each
        // time they are invoked. If Authentication is null, the ?. operator supplies a null
        // authority instead of throwing.
        var activityApiClient = new ActivityApiClient(yavscApiClient, () => settings.ApiUrl, () => settings.Authentication?.Authority);
        var billingApiClient = new BillingApiClient(yavscApiClient, () => settings.ApiUrl);
        var estimateApiClient = new EstimateApiClient(yavscApiClient, () => settings.ApiUrl);
        var frontOfficeApiClient = new FrontOfficeApiClient(yavscApiClient, () => settings.ApiUrl);
        var resourceUsageApiClient = new ResourceUsageApiClient(yavscApiClient, () => settings.ApiUrl);
        var notificationsApiClient = new NotificationsApiClient(yavscApiClient, () => settings.ApiUrl);
        // The directory wraps the same UserSearchClient instance that is registered below, so both
        // registrations share one client.
        var userDirectory = new UserDirectory(userSearchClient);
        var reverseGeocodingService = new NominatimReverseGeocodingService();


        services.AddTransient<MainWindow>();
        services.AddTransient<MainView>();

        // Views and ViewModels
        services.AddTransient<BlogsPage>();
        // Singleton pages and view models keep their state for the provider's lifetime. Transient
        // ones are built fresh on each resolve.
        services.AddSingleton<ChatViewModel>();
        services.AddSingleton<SettingsPage>();
        services.AddSingleton<AboutPage>();
        services.AddSingleton<HomePage>();
        services.AddSingleton<SignaturePage>();
        services.AddSingleton<CirclesPage>();
        services.AddSingleton<ActivitiesPage>();
        services.AddTransient<CommandFormsPage>();
        services.AddTransient<ChatPage>();
        services.AddTransient<RdvPage>();
        services.AddTransient<BrushPage>();
        services.AddTransient<BillingQueriesPage>();
        services.AddTransient<BillingQueryDetailsPage>();
        services.AddTransient<ProviderOngoingRequestsPage>();
        services.AddTransient<EstimateEditionPage>();
        services.AddTransient<EstimateListPage>();
        services.AddTransient<EstimateValidationPage>();
        services.AddTransient<MyFilesPage>();
        services.AddTransient<UserProfilePage>();
        services.AddTransient<PerformerConfigurationPage>();
        services.AddTransient<AdministrationPage>();
        services.AddTransient<ResourceUsagePage>();


        // Services
        services.AddSingleton(settings);
        // Objects registered as instances are returned as they are. The container did not create
        // them, so it does not dispose them.
        services.AddSingleton(yavscApiClient);
        services.AddSingleton(blogApiClient);
        services.AddSingleton(circleApiClient);
        services.AddSingleton(blogAclApiClient);
        services.AddSingleton(userSearchClient);
        services.AddSingleton(activityApiClient);
        services.AddSingleton(billingApiClient);
        services.AddSingleton(estimateApiClient);
        services.AddSingleton(frontOfficeApiClient);
        services.AddSingleton(resourceUsageApiClient);
        services.AddSingleton(notificationsApiClient);
        services.AddSingleton(userFilesApiClient);
        // This is registered only under its interface. Consumers must request
        // IReverseGeocodingService, because the concrete Nominatim type is not resolvable.
        services.AddSingleton<IReverseGeocodingService>(reverseGeocodingService);
        services.AddSingleton<IUserDirectory>(userDirectory);
        services.AddSingleton<AboutPageViewModel>();
        services.AddSingleton<HomePageViewModel>();
        services.AddTransient<UserProfilePageViewModel>();
        services.AddTransient<PerformerConfigurationPageViewModel>();
        services.AddTransient<AdministrationViewModel>();
        services.AddTransient<ProviderOngoingRequestsViewModel>();
        services.AddTransient<BillingQueryDetailsPageViewModel>();
        services.AddTransient<ResourceUsageViewModel>();
        services.AddTransient<BrushPageViewModel>();
        services.AddSingleton<SignaturePageViewModel>();
        services.AddSingleton<CirclesPageViewModel>();
        services.AddSingleton<ActivitiesPageViewModel>();
        services.AddTransient<SelectableHairPrestationItem>();

        services.AddTransient<PostAclDialog>();
        services.AddTransient<AddCircleMemberDialog>();

        // This view model is built by hand so that Api can be set and Refresh called before
        // anything resolves it. The container then returns this same instance everywhere.
        var sessionStatus = new SessionStatusViewModel { Api = yavscApiClient };
        sessionStatus.Refresh();
        services.AddSingleton(sessionStatus);
        services.AddSingleton<SessionStatusBanner>();

        services.AddSingleton<BlogsViewModel>();

        // Types registered by type are constructed on first resolution, not here.
        return services.BuildServiceProvider();
    }
}
