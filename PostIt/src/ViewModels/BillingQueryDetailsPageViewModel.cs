/*
 * Displays one billing query. Every display property is derived from Query, and assigning Query
 * raises a change for all properties at once. PDF, TeX and attachment downloads are written to the
 * user's Downloads folder, and the saved path is reported. Attaching and detaching call the API
 * and then fetch the query again, so the attachments shown are the server's. The add flow pushes a
 * page listing the user's files and attaches the one picked. Edit opens the command form on the
 * same query id.
 */
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostIt.Views.Commands;
using Yavsc.Api.Client;

namespace PostIt.ViewModels;

/// <summary>One billing query: its fields, documents and attachments.</summary>
public partial class BillingQueryDetailsPageViewModel(BillingApiClient billing, UserFilesApiClient userFiles) : PageViewModel
{
    /// <summary>
    /// Per-status icon, French label and colour in "#RRGGBB" form. A status missing here uses the
    /// fallback defined in Badge.
    /// </summary>
    private static readonly Dictionary<string, (string Icon, string Label, string Color)> Badges = new()
    {
        ["New"] = ("✚", "Nouvelle", "#1D4ED8"),
        ["Accepted"] = ("✔", "Acceptée", "#047857"),
        ["Estimated"] = ("€", "Devis envoyé", "#7C3AED"),
        ["Done"] = ("■", "Terminée", "#4B5563"),
        ["Cancelled"] = ("✖", "Annulée", "#B91C1C"),
    };

    [ObservableProperty]
    private BillingQueryDto? _query;

    /// <summary>
    /// An unknown status such as "Paid" shows "•", the raw status as its label and gray. With no
    /// Query loaded the label is empty.
    /// </summary>
    private (string Icon, string Label, string Color) Badge =>
        Badges.GetValueOrDefault(Query?.Status ?? "", ("•", Query?.Status ?? "", "#4B5563"));

    public string Title => $"Commande {Query?.Code}";
    public string Subtitle => $"{Query?.ActivityName} pour {Query?.ClientName}";
    public IBrush TitleForeground => StatusForeground;
    public string StatusIcon => Badge.Icon;
    public string StatusLabel => Badge.Label;
    public IBrush StatusForeground => Brush.Parse(Badge.Color);
    /// <summary>
    /// Translucent variants are built by prefixing an alpha byte to the six hex digits: "#1D4ED8"
    /// becomes "#1A1D4ED8" (about 10%) for the background and "#661D4ED8" (40%) for the border.
    /// </summary>
    public IBrush StatusBackground => Brush.Parse("#1A" + Badge.Color[1..]);
    public IBrush StatusBorderBrush => Brush.Parse("#66" + Badge.Color[1..]);
    /// <summary>
    /// The date uses French day and month names and a 24-hour clock.
    /// </summary>
    public string DateText => Query?.EventDate.ToString("dddd d MMMM yyyy, HH:mm", CultureInfo.GetCultureInfo("fr-FR")) ?? "";
    public string? Description => Query?.Description;
    public string? Reason => Query?.Reason;
    public string? Info => Query?.Info;
    public string ConsentText => Query?.Consent == true ? "Donné" : "Non donné";
    public string? Code => Query?.Code;
    public string? ClientName => Query?.ClientName;
    /// <summary>
    /// With no Query loaded the formatted amount is empty, so this shows only " €".
    /// </summary>
    public string Provision => $"{Query?.Provision:F2} €";
    /// <summary>
    /// Coordinates are appended only when both exist, in invariant form, giving Address plus
    /// "(48.85, 2.35)". Otherwise only the address is shown, or "" when there is none.
    /// </summary>
    public string Location => Query?.Latitude is { } lat && Query.Longitude is { } lon
        ? FormattableString.Invariant($"{Query.Address} ({lat}, {lon})") : Query?.Address ?? "";
    public string Prestations => string.Join(", ", Query?.Prestations.Select(p => p.Name) ?? []);
    public IReadOnlyList<AttachmentDto> Attachments => Query?.Attachments ?? [];

    /// <summary>Only a new or accepted query may still change.</summary>
    public bool CanEdit => Query?.Status is "New" or "Accepted";
    public bool CanEditAttachments => CanEdit;

    /// <summary>
    /// The empty property name tells bindings that every property changed; the derived properties
    /// raise no notifications of their own.
    /// </summary>
    partial void OnQueryChanged(BillingQueryDto? value) => OnPropertyChanged(string.Empty);

    /// <summary>
    /// If the fetch fails, Query keeps its previous value and the error is shown in Status.
    /// </summary>
    public Task LoadAsync(long id) => RunAsync(async () => Query = await billing.GetQueryAsync(id));

    [RelayCommand]
    private Task BackAsync() => Host!.PopAsync();

    /// <summary>
    /// This assumes a query is loaded; EditAsync passes its id so the form opens in update mode.
    /// </summary>
    [RelayCommand]
    private Task EditAsync() => Host!.Open<BrushPage, BrushPageViewModel>(vm => vm.LoadAsync(Query!.Id));

    [RelayCommand]
    private Task DownloadPdfAsync() => RunAsync(async () =>
        Status.Show($"PDF enregistré : {await SaveDownloadAsync(Query!.Code + ".pdf", await billing.GetPdfAsync(Query.Id))}"));

    [RelayCommand]
    private Task DownloadTexAsync() => RunAsync(async () =>
        Status.Show($"TeX enregistré : {await SaveDownloadAsync(Query!.Code + ".tex", await billing.GetTexAsync(Query.Id))}"));

    [RelayCommand]
    private Task DownloadAttachmentAsync(AttachmentDto attachment) => RunAsync(async () =>
        Status.Show($"Pièce jointe enregistrée : {await SaveDownloadAsync(attachment.FileName, await billing.GetAttachmentAsync(Query!.Id, attachment.Id))}"));

    [RelayCommand]
    private Task DetachAttachmentAsync(AttachmentDto attachment) => RunAsync(async () =>
    {
        await billing.DetachAsync(Query!.Id, attachment.Id);
        // The query is fetched again so the attachment list matches the server after the removal.
        Query = await billing.GetQueryAsync(Query.Id);
        Status.Show($"{attachment.FileName} détaché.");
    });

    /// <summary>Opens a plain list of the user's files; the one picked is attached.</summary>
    [RelayCommand]
    private Task AddAttachmentAsync() => RunAsync(async () =>
    {
        // The list is filled only after the files arrive and shows each file's FileName.
        var list = new ListBox { ItemsSource = await userFiles.GetMyFilesAsync(), DisplayMemberBinding = new Binding(nameof(UserFileDto.FileName)) };
        // A cleared selection is ignored. The list page is popped before attaching, and the attach
        // runs in RunAsync so a failure is reported on this page's status.
        list.SelectionChanged += async (_, _) =>
        {
            if (list.SelectedItem is not UserFileDto file) return;
            await Host!.PopAsync();
            await RunAsync(async () =>
            {
                await billing.AttachAsync(Query!.Id, file.Id);
                Query = await billing.GetQueryAsync(Query.Id);
                Status.Show($"{file.FileName} attaché.");
            });
        };
        // The outer RunAsync ends once the page is pushed, so IsBusy is false while the user picks
        // a file.
        await Host!.PushAsync(new ContentPage { Header = "My Files", Content = list });
    });

    /// <summary>Saves a download in the user's Downloads folder, and gives its path.</summary>
    private static async Task<string> SaveDownloadAsync(string fileName, byte[] content)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(folder);
        // GetFileName drops any directory part of the name, so "docs/x.pdf" is written as "x.pdf"
        // inside Downloads. A file of the same name is overwritten.
        string path = Path.Combine(folder, Path.GetFileName(fileName));
        await File.WriteAllBytesAsync(path, content);
        return path;
    }
}
