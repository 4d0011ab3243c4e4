/*
 * Keeps the full list of the provider's ongoing requests and a filtered copy bound to the view.
 * ApplyFilter rebuilds that copy after a refresh and on every change of status or text. Status
 * options grow with each status seen and are never removed. The detail, edit and estimate actions
 * need a selected request and otherwise show a warning.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostIt.Views;
using PostIt.Views.Commands;
using Yavsc.Api.Client;

namespace PostIt.ViewModels;

/// <summary>The signed-in provider's ongoing requests, filtered by status and text.</summary>
public partial class ProviderOngoingRequestsViewModel(BillingApiClient billing, EstimateApiClient estimates) : PageViewModel
{
    /// <summary>
    /// This sentinel in the status choices means no status filter.
    /// </summary>
    public const string AllStatuses = "Tous les statuts";

    private List<BillingQuerySummaryDto> requests = [];

    [ObservableProperty]
    private string _selectedStatus = AllStatuses;

    [ObservableProperty]
    private string? _filterText;

    [ObservableProperty]
    private BillingQuerySummaryDto? _selectedRequest;

    public string Title => "Mes demandes en cours";

    public ObservableCollection<string> StatusOptions { get; } = [AllStatuses];

    public ObservableCollection<BillingQuerySummaryDto> FilteredRequests { get; } = [];

    partial void OnSelectedStatusChanged(string value) => ApplyFilter();

    partial void OnFilterTextChanged(string? value) => ApplyFilter();

    [RelayCommand]
    private Task RefreshAsync() => RunAsync(async () =>
    {
        requests = await billing.GetProviderOngoingRequestsAsync();
        // Only statuses not already offered are added, so a refresh adds no duplicate choices; a
        // status that disappears stays listed.
        foreach (string status in requests.Select(r => r.Status).Distinct().Where(s => !StatusOptions.Contains(s)))
        {
            StatusOptions.Add(status);
        }

        ApplyFilter();
        Status.Show($"{requests.Count} demande(s) en cours.");
    });

    [RelayCommand]
    private Task OpenDetailAsync() => WithSelectedAsync(request =>
        Host!.Open<BillingQueryDetailsPage, BillingQueryDetailsPageViewModel>(vm => vm.LoadAsync(request.Id)));

    [RelayCommand]
    private Task OpenEditAsync() => WithSelectedAsync(request =>
        Host!.Open<BrushPage, BrushPageViewModel>(vm => vm.LoadAsync(request.Id)));

    [RelayCommand]
    private Task CreateEstimateAsync() => WithSelectedAsync(async request =>
    {
        var estimate = await estimates.CreateForQueryAsync(request.Id);
        // The total is shown with two decimals.
        Status.Show($"Devis n° {estimate.Id} créé pour {request.Code} : {estimate.Total:F2} €.");
    });

    private Task WithSelectedAsync(Func<BillingQuerySummaryDto, Task> action)
    {
        // The request is captured now, so a later selection change does not alter the running
        // action.
        if (SelectedRequest is { } request) return RunAsync(() => action(request));
        Status.Show("Sélectionnez d'abord une demande.", true);
        return Task.CompletedTask;
    }

    private void ApplyFilter()
    {
        // An empty text matches every request, because Contains("") is true. "c4" matches code
        // "C42" because the comparison ignores case.
        string text = FilterText?.Trim() ?? "";
        FilteredRequests.Clear();
        foreach (var request in requests.Where(r =>
            (SelectedStatus == AllStatuses || r.Status == SelectedStatus)
            && new[] { r.ActivityName, r.Code, r.ClientName, r.Status }.Any(f => f.Contains(text, StringComparison.OrdinalIgnoreCase))))
        {
            FilteredRequests.Add(request);
        }
    }
}
