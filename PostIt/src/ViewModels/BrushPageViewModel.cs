/*
 * A form that creates or updates a billing command. LoadAsync refreshes the session and fetches
 * the query when an id is given. It then fetches the activity (the query's, or the default code),
 * fills the prestation choices and copies the query's fields into the form. Setting editedId
 * switches CreateAsync from creation to update. Coordinates are kept as text and parsed
 * invariantly by Position, both for geocoding and for the command. CreateAsync checks consent and
 * the prestation before locking the form, then swaps the button label during the send and restores
 * it in a finally block.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostIt.Services;
using Yavsc.Api.Client;

namespace PostIt.ViewModels;

/// <summary>A prestation of the activity, as the command form lists it.</summary>
public class SelectableHairPrestationItem
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
}

/// <summary>The "Commande billing" form: a new command, or the changes to one.</summary>
public partial class BrushPageViewModel(
    ActivityApiClient activities, BillingApiClient billing, IReverseGeocodingService geocoding, SessionStatusViewModel session)
    : PageViewModel
{
    /// <summary>
    /// The activity used when no existing query supplies one.
    /// </summary>
    public const string ActivityCode = "Brush";
    private static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");
    private const string CreateLabel = "Créer la commande";
    /// <summary>
    /// Null for a new command; LoadAsync sets it when editing. A later LoadAsync(null) does not
    /// clear it.
    /// </summary>
    private long? editedId;
    /// <summary>
    /// The code sent with the command, taken from the activity actually loaded.
    /// </summary>
    private string activityCode = ActivityCode;

    /// <summary>
    /// Defaults to tomorrow at local midnight; Day and Periode are re-announced on every change.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Day), nameof(Periode))]
    private DateTimeOffset? _date = DateTimeOffset.Now.Date.AddDays(1);

    [ObservableProperty] private string? _activite;
    [ObservableProperty] private string? _motif;
    [ObservableProperty] private string? _adresse;
    [ObservableProperty] private string? _latitude;
    [ObservableProperty] private string? _longitude;
    [ObservableProperty] private SelectableHairPrestationItem? _selectedCategory;
    [ObservableProperty] private string? _remarque;
    [ObservableProperty] private bool _consentie;
    [ObservableProperty] private string _commandeCreationProgress = CreateLabel;
    [ObservableProperty] private bool _isReadOnly;

    public string? Utilisateur => session.UserName;

    public string Day => Date?.ToString("dddd d MMMM yyyy", French) ?? "";

    /// <summary>
    /// The value counts whole calendar days from today: two days ahead gives "Dans 2 jour(s)",
    /// yesterday gives "Il y a 1 jour(s)" and a null Date gives "".
    /// </summary>
    public string Periode => (Date?.Date - DateTime.Today)?.Days switch
    {
        null => "",
        0 => "Aujourd'hui",
        > 0 and var days => $"Dans {days} jour(s)",
        var days => $"Il y a {-days} jour(s)",
    };

    public ObservableCollection<SelectableHairPrestationItem> Categories { get; } = [];

    /// <summary>Loads the activity's prestations and, to edit one, the request.</summary>
    public Task LoadAsync(long? queryId) => RunAsync(async () =>
    {
        session.Refresh();
        // Utilisateur reads session.UserName, so its change has to be raised by hand after the
        // refresh.
        OnPropertyChanged(nameof(Utilisateur));
        var query = queryId is { } id ? await billing.GetQueryAsync(id) : null;
        // An edited query keeps its own activity; a new command uses the default code.
        var activity = await activities.GetActivityAsync(query?.ActivityCode ?? ActivityCode);
        activityCode = activity.Code;
        Activite = activity.Name;
        Categories.Clear();
        // The choices are rebuilt on each load so repeated loads do not add duplicates.
        foreach (var p in activity.Prestations) Categories.Add(new() { Id = p.Id, Name = p.Name, Description = p.Description });
        if (query is null) return;
        editedId = query.Id;
        Date = query.EventDate;
        Motif = query.Reason;
        Adresse = query.Address;
        Latitude = query.Latitude?.ToString(CultureInfo.InvariantCulture);
        Longitude = query.Longitude?.ToString(CultureInfo.InvariantCulture);
        Remarque = query.Info;
        Consentie = query.Consent;
        // Only the first prestation in list order that the query holds is selected. Saving sends
        // just that one id.
        SelectedCategory = Categories.FirstOrDefault(c => query.Prestations.Any(p => p.Id == c.Id));
        CommandeCreationProgress = "Mettre à jour la commande";
    });

    [RelayCommand]
    private Task UseCurrentPositionAsync() => RunAsync(async () =>
    {
        // Both fields must parse in invariant form, so "48,85" is rejected.
        if (Position() is not var (latitude, longitude))
        {
            Status.Show("Latitude et longitude sont nécessaires.", true);
            return;
        }

        // When no address is found, the current address is kept.
        Adresse = await geocoding.GetAddressAsync(latitude, longitude) ?? Adresse;
        Status.Show("Adresse trouvée.");
    });

    [RelayCommand]
    private Task CreateAsync()
    {
        // Validation runs before the form is locked and returns a completed task, so IsBusy is
        // never set for a rejected command.
        if (!Consentie)
        {
            Status.Show("Le consentement est nécessaire pour créer la commande.", true);
            return Task.CompletedTask;
        }

        if (SelectedCategory is null)
        {
            Status.Show("Choisissez une prestation.", true);
            return Task.CompletedTask;
        }

        var position = Position();
        // A null Date falls back to now, and DateTime takes the offset's clock time. Coordinate
        // text that does not parse is sent as null.
        var command = new BillingCommandDto(activityCode, (Date ?? DateTimeOffset.Now).DateTime, Motif, Adresse,
            position?.Latitude, position?.Longitude, [SelectedCategory.Id], Remarque, Consentie);
        // The current label ("Créer…" or "Mettre à jour…") is kept so it can be restored after the
        // send.
        string label = CommandeCreationProgress;
        IsReadOnly = true;
        CommandeCreationProgress = "Envoi en cours…";
        return RunAsync(async () =>
        {
            try
            {
                // editedId chooses PUT on the existing id or POST for a new command.
                var query = editedId is { } id ? await billing.UpdateAsync(id, command) : await billing.CreateAsync(command);
                Status.Show(editedId is null ? $"Commande {query.Code} créée." : $"Commande {query.Code} mise à jour.");
            }
            finally
            {
                // The form is unlocked even when the call throws; RunAsync then shows the error.
                CommandeCreationProgress = label;
                IsReadOnly = false;
            }
        });
    }

    /// <summary>
    /// Returns a value only when both texts parse as invariant doubles; an empty or partial pair
    /// gives null.
    /// </summary>
    private (double Latitude, double Longitude)? Position() =>
        double.TryParse(Latitude, CultureInfo.InvariantCulture, out double latitude)
        && double.TryParse(Longitude, CultureInfo.InvariantCulture, out double longitude)
            ? (latitude, longitude) : null;
}
