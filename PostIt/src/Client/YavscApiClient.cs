/*
 * Every call goes through the non-generic SendAsync. It reloads the stored token for each request,
 * serializes any body with the web JSON options and throws HttpRequestException on a non-success
 * status. It returns the response content for the typed and byte helpers to read.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Yavsc.Api.Client;

/// <summary>HTTP client of the Yavsc API: JSON calls carrying the stored bearer token.</summary>
public class YavscApiClient(Settings settings, TokenStore tokenStore)
{
    private readonly HttpClient http = new();

    public TokenStore TokenStore => tokenStore;

    public async Task<HttpContent> SendAsync(HttpMethod method, string url, object? body = null)
    {
        using var request = new HttpRequestMessage(method, url);
        // Without a stored access token the request is sent with no Authorization header.
        if (tokenStore.Load()?.AccessToken is { } token) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body is not null) request.Content = JsonContent.Create(body, options: JsonSerializerOptions.Web);
        var response = await http.SendAsync(request);
        // A failure status throws here before any content is read; PageViewModel.RunAsync turns
        // that exception into a status message.
        response.EnsureSuccessStatusCode();
        return response.Content;
    }

    public async Task<T> SendAsync<T>(HttpMethod method, string url, object? body = null) =>
        (await (await SendAsync(method, url, body)).ReadFromJsonAsync<T>(JsonSerializerOptions.Web))!;

    public Task<T> GetAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url);

    public async Task<byte[]> GetBytesAsync(string url) => await (await SendAsync(HttpMethod.Get, url)).ReadAsByteArrayAsync();
}
