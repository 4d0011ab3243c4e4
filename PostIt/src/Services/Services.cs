/*
 * Services used by the view models: a user directory that delegates to UserSearchClient, reverse
 * geocoding against a Nominatim server, and the signed-in state read from the token store. The
 * geocoding service loads its own Settings when it is constructed, so a later change to the file
 * needs a new instance. SessionStatusViewModel reports a user only once Api has been set and
 * Refresh has been called.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using Yavsc.Api.Client;

namespace PostIt.Services;

public interface IUserDirectory
{
    Task<IReadOnlyList<UserDto>> SearchAsync(string? text);
}

public class UserDirectory(UserSearchClient client) : IUserDirectory
{
    /// <summary>
    /// Awaiting the list lets it be returned as IReadOnlyList without a copy.
    /// </summary>
    public async Task<IReadOnlyList<UserDto>> SearchAsync(string? text) => await client.SearchAsync(text);
}

public interface IReverseGeocodingService
{
    /// <summary>The address at a position, or null where none is known.</summary>
    Task<string?> GetAddressAsync(double latitude, double longitude);
}

/// <summary>Reverse geocoding by a Nominatim server, whose address is Settings.ReverseGeocodingUrl.</summary>
public class NominatimReverseGeocodingService : IReverseGeocodingService
{
    private readonly HttpClient http = new();

    public NominatimReverseGeocodingService()
    {
        var settings = new Settings();
        settings.Load();
        http.BaseAddress = new Uri(settings.ReverseGeocodingUrl.TrimEnd('/') + "/");
        // Public Nominatim servers expect an identifying User-Agent.
        http.DefaultRequestHeaders.UserAgent.ParseAdd("PostIt/1.0");
    }

    public async Task<string?> GetAddressAsync(double latitude, double longitude)
    {
        // Invariant formatting writes the coordinates with a dot, as 48.85 rather than the French
        // "48,85".
        var place = await http.GetFromJsonAsync<JsonElement>(FormattableString.Invariant($"reverse?format=jsonv2&lat={latitude}&lon={longitude}"));
        // A reply without display_name gives null, so the caller keeps its current address.
        return place.TryGetProperty("display_name", out var name) ? name.GetString() : null;
    }
}

/// <summary>Whether the stored tokens sign a user in, and who.</summary>
public partial class SessionStatusViewModel : ObservableObject
{
    public YavscApiClient? Api { get; set; }

    [ObservableProperty]
    private string? _userName;

    [ObservableProperty]
    private string _text = "Non connecté";

    public void Refresh()
    {
        var tokens = Api?.TokenStore.Load();
        // A missing or empty access token means signed out, even if a user name is stored. A null
        // Api also gives null tokens and so also means signed out.
        UserName = string.IsNullOrEmpty(tokens?.AccessToken) ? null : tokens.UserName;
        Text = UserName is null ? "Non connecté" : $"Connecté : {UserName}";
    }
}
