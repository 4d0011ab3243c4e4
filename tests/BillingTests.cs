/*
 * Headless tests of the billing screens, driven through their view models: a provider's list of
 * ongoing requests with its status and text filters, estimate creation, the request detail with
 * its PDF and TeX downloads and attachments, and a client's order form whose new request the
 * provider then edits. Each test starts a session as one user and opens pages through it, and the
 * session is disposed when the test ends. The expected codes, names and amounts are those of the
 * test data.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using PostIt.ViewModels;
using PostIt.Views;
using PostIt.Views.Commands;
using Xunit;

public class BillingTests
{
    /// <summary>
    /// Signs in as marie, opens her ongoing requests and loads them; the caller owns the returned
    /// session and must dispose it, as each test does with await using.
    /// </summary>
    private static async Task<(PostItSession, ProviderOngoingRequestsViewModel)> ProviderAsync()
    {
        var session = await PostItSession.StartAsync("marie");
        var requests = await session.OpenAsync<ProviderOngoingRequestsPage, ProviderOngoingRequestsViewModel>();
        await requests.RefreshCommand.ExecuteAsync(null);
        return (session, requests);
    }

    [AvaloniaFact]
    public async Task OngoingRequestsAreFilteredByStatusAndText()
    {
        var (session, requests) = await ProviderAsync();
        await using var _ = session;
        Assert.Equal(["Brush-0001", "Brush-0002"], requests.FilteredRequests.Select(r => r.Code));
        requests.SelectedStatus = "Accepted";
        Assert.Equal("admin", Assert.Single(requests.FilteredRequests).ClientName);
        // Resetting to AllStatuses drops the Accepted filter, which would otherwise still narrow
        // the text searches that follow.
        requests.SelectedStatus = ProviderOngoingRequestsViewModel.AllStatuses;
        // The padded, upper-case text still finds paul's request, so the filter trims and ignores
        // case; '0002' then matches by code, and 'coiffure' matches both requests.
        requests.FilterText = " PAUL ";
        Assert.Equal("Brush-0001", Assert.Single(requests.FilteredRequests).Code);
        requests.FilterText = "0002";
        Assert.Single(requests.FilteredRequests);
        requests.FilterText = "coiffure";
        Assert.Equal(2, requests.FilteredRequests.Count);
    }

    [AvaloniaFact]
    public async Task EstimateIsCreatedForTheSelectedRequestOnly()
    {
        var (session, requests) = await ProviderAsync();
        await using var _ = session;
        // With no request selected, the command sets an error status instead of creating an
        // estimate.
        await requests.CreateEstimateCommand.ExecuteAsync(null);
        Assert.True(requests.Status.IsError);
        requests.SelectedRequest = requests.FilteredRequests[0];
        await requests.CreateEstimateCommand.ExecuteAsync(null);
        // The server numbers an estimate one above the count of existing estimates, so 1 here, and
        // prices it at the sum of the request's prestations, 25.
        Assert.StartsWith("Devis n° 1 créé pour Brush-0001 : 25", requests.Status.Message);
    }

    [AvaloniaFact]
    public async Task DetailShowsTheRequestSavesItsDocumentsAndChangesAttachments()
    {
        var (session, requests) = await ProviderAsync();
        await using var _ = session;
        requests.SelectedRequest = requests.FilteredRequests[0];
        await requests.OpenDetailCommand.ExecuteAsync(null);
        // Opening the detail navigates, so its view model is read from the top page's DataContext.
        var detail = Assert.IsType<BillingQueryDetailsPageViewModel>(session.Top.DataContext);
        Assert.Equal(("Commande Brush-0001", "Nouvelle", "Mariage", true), (detail.Title, detail.StatusLabel, detail.Reason, detail.CanEdit));

        await detail.DownloadPdfCommand.ExecuteAsync(null);
        await detail.DownloadTexCommand.ExecuteAsync(null);
        // Each download is written to session.Downloads under the request's code, and the TeX file
        // carries the same lines as the PDF, including the client.
        Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(session.Downloads, "Brush-0001.pdf")));
        Assert.Contains("Client : paul", File.ReadAllText(Path.Combine(session.Downloads, "Brush-0001.tex")));

        await detail.AddAttachmentCommand.ExecuteAsync(null);
        // Adding an attachment opens a page whose content is a ListBox of the user's files;
        // selecting the item at index 1 picks that file.
        var files = (ListBox)((ContentPage)session.Top).Content!;
        files.SelectedIndex = 1;
        // The attachment arrives asynchronously after the selection, so the test polls up to 50
        // times, 100 ms apart, about 5 seconds in all.
        for (int i = 0; i < 50 && detail.Attachments.Count == 0; i++) await Task.Delay(100);
        // Once a file is picked, the picker is gone and the detail page is back on top.
        Assert.IsType<BillingQueryDetailsPage>(session.Top);
        var attachment = Assert.Single(detail.Attachments);
        Assert.Equal("conditions.txt", attachment.FileName);
        await detail.DownloadAttachmentCommand.ExecuteAsync(attachment);
        Assert.StartsWith("Annulation", File.ReadAllText(Path.Combine(session.Downloads, "conditions.txt")));
        await detail.DetachAttachmentCommand.ExecuteAsync(attachment);
        Assert.Empty(detail.Attachments);

        await detail.BackCommand.ExecuteAsync(null);
        Assert.IsType<ProviderOngoingRequestsPage>(session.Top);

        await detail.LoadAsync(3);   // done: no more changes
        Assert.False(detail.CanEdit || detail.CanEditAttachments);
    }

    [AvaloniaFact]
    public async Task CommandIsCreatedForItsProviderAndEditedFromTheList()
    {
        await using var session = await PostItSession.StartAsync("paul");
        // LoadAsync runs as the page opens, here with no request to load, so the form starts as a
        // new command.
        var form = await session.OpenAsync<BrushPage, BrushPageViewModel>(vm => vm.LoadAsync(null));
        Assert.Equal(("paul", "Coiffure à domicile", 3), (form.Utilisateur, form.Activite, form.Categories.Count));
        form.Latitude = "45.76";
        form.Longitude = "4.83";
        // Uses the position typed just above, which is reverse-geocoded to the address checked
        // below.
        await form.UseCurrentPositionCommand.ExecuteAsync(null);
        Assert.Equal("Place Bellecour, 69002 Lyon, France", form.Adresse);

        await form.CreateCommand.ExecuteAsync(null);
        Assert.True(form.Status.IsError);              // no consent
        form.Consentie = true;
        await form.CreateCommand.ExecuteAsync(null);
        // With consent given, the next check is that a prestation is chosen; selecting the second
        // category satisfies it.
        Assert.Equal("Choisissez une prestation.", form.Status.Message);
        form.SelectedCategory = form.Categories[1];
        form.Motif = "Gala";
        await form.CreateCommand.ExecuteAsync(null);
        // The server gives a new request the id one above the highest, 3 here, and pads it to four
        // digits after the activity code, giving Brush-0004.
        Assert.Equal("Commande Brush-0004 créée.", form.Status.Message);

        // The new request's provider is the activity's provider, marie, so it shows in her ongoing
        // list.
        session.SignIn("marie");
        var requests = await session.OpenAsync<ProviderOngoingRequestsPage, ProviderOngoingRequestsViewModel>();
        await requests.RefreshCommand.ExecuteAsync(null);
        requests.SelectedRequest = requests.FilteredRequests.Single(r => r.Code == "Brush-0004");
        await requests.OpenEditCommand.ExecuteAsync(null);
        var edit = Assert.IsType<BrushPageViewModel>(session.Top.DataContext);
        // The edit page is loaded with the saved reason and the selected category.
        Assert.Equal(("Gala", "Coupe et brushing"), (edit.Motif, edit.SelectedCategory?.Name));
        edit.Motif = "Gala du soir";
        await edit.CreateCommand.ExecuteAsync(null);
        Assert.Equal("Commande Brush-0004 mise à jour.", edit.Status.Message);
        await requests.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(3, requests.FilteredRequests.Count);   // an update adds none
    }
}
