/*
 * Fetches resource usage and lists every returned summary. For a non-admin, the first summary
 * becomes the personal one. ShowError is overridden so failures are written into the title, and a
 * successful refresh restores the plain title.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Yavsc.Abstract.Resources;
using Yavsc.Api.Client;

namespace PostIt.ViewModels;

public partial class ResourceUsageViewModel(ResourceUsageApiClient client) : PageViewModel
{
    [ObservableProperty]
    private string _title = "Usage des ressources";

    [ObservableProperty]
    private bool _isAdmin;

    [ObservableProperty]
    private ResourceUsageSummary? _personalSummary;

    public ObservableCollection<ResourceUsageSummary> Summaries { get; } = [];

    /// <summary>The page shows no status bar: a failure is told in its title.</summary>
    protected override void ShowError(string message) => Title = $"Usage des ressources ({message})";

    [RelayCommand]
    private Task RefreshAsync() => RunAsync(async () =>
    {
        var usage = await client.GetUsageAsync();
        Title = "Usage des ressources";
        IsAdmin = usage.IsAdmin;
        Summaries.Clear();
        foreach (var summary in usage.Summaries) Summaries.Add(summary);
        // An admin gets no personal summary, and an empty list also gives null.
        PersonalSummary = usage.IsAdmin ? null : usage.Summaries.FirstOrDefault();
    });
}
