/*
 * Searches the user directory with SearchText and lists the results as read-only row view models.
 * The search runs inside RunAsync, so a failure is shown as a status message. Because the
 * exception comes before Clear, the previous list stays in place.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PostIt.Services;
using Yavsc.Api.Client;

namespace PostIt.ViewModels;

public partial class AdministrationViewModel : PageViewModel
{
    private readonly IUserDirectory directory;

    [ObservableProperty]
    private string? _searchText;

    [ObservableProperty]
    private AdministrationUserViewModel? _selectedUser;

    public AdministrationViewModel(IUserDirectory directory)
    {
        this.directory = directory;
        // StatusMessage is computed from Status, so it is re-announced whenever Status changes;
        // without this, bindings to it would never update.
        Status.PropertyChanged += (_, _) => OnPropertyChanged(nameof(StatusMessage));
    }

    public ObservableCollection<AdministrationUserViewModel> Users { get; } = [];

    public string? StatusMessage => Status.Message;

    [RelayCommand]
    private Task RefreshAsync() => RunAsync(async () =>
    {
        var users = await directory.SearchAsync(SearchText);
        Users.Clear();
        // The old selection is cleared because its row is no longer in the rebuilt list.
        SelectedUser = null;
        foreach (var user in users) Users.Add(new AdministrationUserViewModel(user));
        Status.Show(Users.Count == 0 ? "Aucun utilisateur trouvé." : $"{Users.Count} utilisateur(s) trouvé(s).");
    });
}

public class AdministrationUserViewModel(UserDto user)
{
    public string Id => user.Id;
    public string UserName => user.UserName;
    public string? FullName => user.FullName;
    public string? Email => user.Email;
    public string? Calendar => user.Calendar;
    public string? Address => user.Address;
    public string? Bank => user.Bank;
}
