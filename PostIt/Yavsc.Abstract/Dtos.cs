// Data shared by the PostIt client and the API (and its stand-in server).
namespace Yavsc.Abstract.Resources
{
    /// <summary>
    /// Usage figures for one user; the cost is a decimal while the measured quantities are doubles.
    /// </summary>
    public sealed record ResourceUsageSummary(string UserName, double ApiCalls, double CpuSeconds, double BandwidthMb, double StorageMb, decimal EstimatedCost);

    /// <summary>
    /// When IsAdmin is false, ResourceUsageViewModel takes the first entry of Summaries as the
    /// caller's own summary.
    /// </summary>
    public sealed record ResourceUsageResponse(bool IsAdmin, List<ResourceUsageSummary> Summaries);
}

namespace Yavsc.Api.Client
{
    /// <summary>
    /// The nullable fields may come back empty; AdministrationUserViewModel passes each one through
    /// unchanged.
    /// </summary>
    public sealed record UserDto(string Id, string UserName, string? FullName, string? Email, string? Calendar, string? Address, string? Bank);

    public sealed record UserFileDto(long Id, string FileName);

    public sealed record AttachmentDto(long Id, string FileName);

    public sealed record PrestationDto(long Id, string Name, string? Description, decimal Price);

    /// <summary>
    /// BrushPageViewModel turns Prestations into the choices of its form, and its Code is sent back
    /// in the command.
    /// </summary>
    public sealed record ActivityDto(string Code, string Name, string ProviderName, List<PrestationDto> Prestations);

    /// <summary>
    /// Status is matched as plain text against the status names the details page knows, such as
    /// "New" or "Accepted".
    /// </summary>
    public sealed record BillingQuerySummaryDto(long Id, string Code, string ClientName, string ActivityName, string Status);

    /// <summary>
    /// The details page shows Latitude and Longitude only when both are present, and allows editing
    /// only while Status is "New" or "Accepted".
    /// </summary>
    public sealed record BillingQueryDto(
        long Id, string Code, string ClientName, string ProviderName, string ActivityCode, string ActivityName,
        string Status, DateTime EventDate, string? Description, string? Reason, string? Info, bool Consent,
        decimal Provision, string? Address, double? Latitude, double? Longitude,
        List<PrestationDto> Prestations, List<AttachmentDto> Attachments);

    /// <summary>A new command, or the changes to one.</summary>
    public sealed record BillingCommandDto(
        string ActivityCode, DateTime EventDate, string? Reason, string? Address, double? Latitude, double? Longitude,
        List<long> PrestationIds, string? Info, bool Consent);

    /// <summary>
    /// QueryId is the id of the billing query the estimate was created for.
    /// </summary>
    public sealed record EstimateDto(long Id, long QueryId, decimal Total);
}
