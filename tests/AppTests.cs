/*
 * Tests the PostIt client, mostly run headless under Avalonia against a session signed in as a
 * named user: one checks RelayCheckCommand on its own, the others check that each registered
 * service resolves, that the status banner names the user, and that the administration and
 * resource-usage pages show what the signed-in user's role allows.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using PostIt.ViewModels;
using PostIt.ViewModels.Chat;
using PostIt.Views;
using Xunit;

public class AppTests
{
    [Fact]
    public void RelayCheckCommandRunsItsActionAndKeepsItsLabel()
    {
        int runs = 0;
        var command = new RelayCheckCommand("Envoyer", () => { runs++; return Task.CompletedTask; });
        command.Execute(null);
        Assert.Equal((1, "Envoyer", true), (runs, ((IWithLabel)command).Label, command.CanExecute(null)));
        // Built with a null action, the command reports that it cannot run.
        Assert.False(new RelayCheckCommand("x", null!).CanExecute(null));
    }

    [AvaloniaFact]
    public async Task EveryRegisteredServiceResolvesAndTheBannerNamesTheUser()
    {
        await using var session = await PostItSession.StartAsync("marie");
        // Each registered service type must resolve to an instance, so a registration that yields
        // null fails the test.
        foreach (var descriptor in session.Services) Assert.NotNull(session.Provider.GetService(descriptor.ServiceType));
        Assert.Contains("Connecté : marie", ((TextBlock)((SessionStatusBanner)session.Provider.GetService(typeof(SessionStatusBanner))!).Child!).Text);
    }

    [AvaloniaFact]
    public async Task AdministrationListsAndDetailsTheMatchingUsers()
    {
        await using var session = await PostItSession.StartAsync("admin");
        var admin = await session.OpenAsync<AdministrationPage, AdministrationViewModel>();
        admin.SearchText = "dubois";
        await admin.RefreshCommand.ExecuteAsync(null);
        // Assert.Single both checks that the search matched exactly one user and hands that user
        // to the selection.
        admin.SelectedUser = Assert.Single(admin.Users);
        Assert.Equal(("marie", "12 rue Sainte-Catherine, Bordeaux"), (admin.SelectedUser.UserName, admin.SelectedUser.Address));

        admin.SearchText = "personne";
        await admin.RefreshCommand.ExecuteAsync(null);
        Assert.Equal("Aucun utilisateur trouvé.", admin.StatusMessage);

        session.SignIn("paul");   // not an admin: the server refuses
        await admin.RefreshCommand.ExecuteAsync(null);
        Assert.StartsWith("Erreur", admin.StatusMessage);
        // The busy flag must be cleared even when the call ends in an error.
        Assert.False(admin.IsBusy);
    }

    [AvaloniaFact]
    public async Task ResourceUsageShowsEverySummaryToAnAdminAndTheirOwnToOthers()
    {
        await using var session = await PostItSession.StartAsync("admin");
        var usage = await session.OpenAsync<ResourceUsagePage, ResourceUsageViewModel>();
        await usage.RefreshCommand.ExecuteAsync(null);
        Assert.True(usage.IsAdmin);
        // An admin receives the summaries of every user, three in the test data.
        Assert.Equal(3, usage.Summaries.Count);

        session.SignIn("paul");
        await usage.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(("paul", false), (usage.PersonalSummary!.UserName, usage.IsAdmin));

        // Signing in as 'nobody' must end in an error, which this page reports in its title.
        session.SignIn("nobody");
        await usage.RefreshCommand.ExecuteAsync(null);
        Assert.Contains("Erreur", usage.Title);
    }
}
