/*
 * Typed REST wrappers over the shared YavscApiClient. Each facade builds an absolute URL from its
 * base-address supplier, "/api" and a path, then hands it to the shared client with an HTTP method
 * and an optional JSON body. The shared client adds the bearer token, throws on a failure status
 * and decodes the reply. A facade given a fixed string captures it in a lambda. A facade given a
 * Func reads the address again on every call. Several facades declare no calls of their own.
 */
using Yavsc.Abstract.Resources;

namespace Yavsc.Api.Client;

/// <summary>A REST facade: the shared HTTP client and the base address of its API.</summary>
public abstract class ApiFacade(YavscApiClient api, Func<string> baseUrl)
{
    protected YavscApiClient Api => api;

    protected string Url(string path) => baseUrl().TrimEnd('/') + "/api" + path;
}

public class BlogApiClient(YavscApiClient api, string baseUrl, string blogName) : ApiFacade(api, () => baseUrl);

public class CircleApiClient(YavscApiClient api, string baseUrl) : ApiFacade(api, () => baseUrl);

public class BlogAclApiClient(YavscApiClient api, string baseUrl) : ApiFacade(api, () => baseUrl);

public class FrontOfficeApiClient(YavscApiClient api, Func<string> apiUrl) : ApiFacade(api, apiUrl);

public class NotificationsApiClient(YavscApiClient api, Func<string> apiUrl) : ApiFacade(api, apiUrl);

public class UserSearchClient(YavscApiClient api, string baseUrl) : ApiFacade(api, () => baseUrl)
{
    /// <summary>
    /// A null search is sent as an empty "search=" value. Escaping keeps spaces and "&amp;" inside
    /// the value, so "a&amp;b c" becomes "a%26b%20c".
    /// </summary>
    public Task<List<UserDto>> SearchAsync(string? text) =>
        Api.GetAsync<List<UserDto>>(Url("/users?search=" + Uri.EscapeDataString(text ?? "")));
}

public class UserFilesApiClient(YavscApiClient api, string baseUrl) : ApiFacade(api, () => baseUrl)
{
    public Task<List<UserFileDto>> GetMyFilesAsync() => Api.GetAsync<List<UserFileDto>>(Url("/files"));
}

/// <summary>
/// The activity code is escaped as one path segment, so a "/" in it cannot add a segment.
/// </summary>
public class ActivityApiClient(YavscApiClient api, Func<string> apiUrl, Func<string?> authority) : ApiFacade(api, apiUrl)
{
    /// <summary>The activity with its prestations.</summary>
    public Task<ActivityDto> GetActivityAsync(string code) => Api.GetAsync<ActivityDto>(Url("/activities/" + Uri.EscapeDataString(code)));
}

public class BillingApiClient(YavscApiClient api, Func<string> apiUrl) : ApiFacade(api, apiUrl)
{
    public Task<List<BillingQuerySummaryDto>> GetProviderOngoingRequestsAsync() =>
        Api.GetAsync<List<BillingQuerySummaryDto>>(Url("/billing/provider/ongoing"));

    public Task<BillingQueryDto> GetQueryAsync(long id) => Api.GetAsync<BillingQueryDto>(Url($"/billing/{id}"));

    /// <summary>
    /// Creation (POST) and update (PUT) send the same command shape, and both decode the stored
    /// query the server returns.
    /// </summary>
    public Task<BillingQueryDto> CreateAsync(BillingCommandDto command) =>
        Api.SendAsync<BillingQueryDto>(HttpMethod.Post, Url("/billing"), command);

    public Task<BillingQueryDto> UpdateAsync(long id, BillingCommandDto command) =>
        Api.SendAsync<BillingQueryDto>(HttpMethod.Put, Url($"/billing/{id}"), command);

    /// <summary>
    /// The PDF and TeX documents come back as raw bytes, with no JSON decoding.
    /// </summary>
    public Task<byte[]> GetPdfAsync(long id) => Api.GetBytesAsync(Url($"/billing/{id}/pdf"));

    public Task<byte[]> GetTexAsync(long id) => Api.GetBytesAsync(Url($"/billing/{id}/tex"));

    /// <summary>
    /// Attaching and detaching use the same URL with POST or DELETE and no body; only a failure
    /// status has an effect, and it surfaces as an exception.
    /// </summary>
    public Task AttachAsync(long id, long fileId) => Api.SendAsync(HttpMethod.Post, Url($"/billing/{id}/attachments/{fileId}"));

    public Task DetachAsync(long id, long fileId) => Api.SendAsync(HttpMethod.Delete, Url($"/billing/{id}/attachments/{fileId}"));

    public Task<byte[]> GetAttachmentAsync(long id, long fileId) => Api.GetBytesAsync(Url($"/billing/{id}/attachments/{fileId}"));
}

public class EstimateApiClient(YavscApiClient api, Func<string> apiUrl) : ApiFacade(api, apiUrl)
{
    /// <summary>
    /// The POST carries no body: the query id in the path is all the server is given.
    /// </summary>
    public Task<EstimateDto> CreateForQueryAsync(long queryId) => Api.SendAsync<EstimateDto>(HttpMethod.Post, Url($"/estimates/{queryId}"));
}

public class ResourceUsageApiClient(YavscApiClient api, Func<string> apiUrl) : ApiFacade(api, apiUrl)
{
    /// <summary>Every user's summary for an admin, the caller's own otherwise.</summary>
    public Task<ResourceUsageResponse> GetUsageAsync() => Api.GetAsync<ResourceUsageResponse>(Url("/resource-usage"));
}
