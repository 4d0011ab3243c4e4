/*
 * Client settings hold two API base URLs, a reverse-geocoding server address and optional
 * authentication. Each has a default until Load copies the values from settings.json in the
 * per-user application-data PostIt folder. The token store rereads its JSON file on each Load, so
 * a sign-in written by another process is seen by the next request.
 */
using System.Text.Json;

namespace Yavsc.Api.Client;

/// <summary>The client's settings, read from settings.json in the user's PostIt folder.</summary>
public class Settings
{
    public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PostIt");

    public string ApiUrl { get; set; } = "http://localhost:5080";

    public string BlogsApiUrl { get; set; } = "http://localhost:5080";

    public string ReverseGeocodingUrl { get; set; } = "https://nominatim.openstreetmap.org";

    public AuthenticationSettings? Authentication { get; set; }

    public void Load()
    {
        string path = Path.Combine(Folder, "settings.json");
        // Without a settings file, the defaults set by the property initializers stay in place.
        if (!File.Exists(path)) return;
        // The file is read into a fresh Settings, so any property the file omits keeps its default
        // value. The web options use camelCase names and case-insensitive matching.
        var read = JsonSerializer.Deserialize<Settings>(File.ReadAllText(path), JsonSerializerOptions.Web)!;
        ApiUrl = read.ApiUrl;
        BlogsApiUrl = read.BlogsApiUrl;
        ReverseGeocodingUrl = read.ReverseGeocodingUrl;
        Authentication = read.Authentication;
    }
}

public class AuthenticationSettings
{
    public string? Authority { get; set; }
}

public sealed record Tokens(string? AccessToken, string? UserName);

/// <summary>The tokens that signing in stored (a JSON file); read again on every use.</summary>
public class TokenStore(string path)
{
    /// <summary>
    /// A missing tokens file yields null, which callers treat as signed out.
    /// </summary>
    public Tokens? Load() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Tokens>(File.ReadAllText(path), JsonSerializerOptions.Web) : null;
}
