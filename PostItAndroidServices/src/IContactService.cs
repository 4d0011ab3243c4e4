/*
 * Declares a contact record with its emails and a cancellable async query that returns a read-only
 * list of them.
 */
namespace PostIt.Services;

public sealed record ContactDto(string Id, string DisplayName, IReadOnlyList<string> Emails);

public interface IContactService
{
    Task<IReadOnlyList<ContactDto>> GetDeviceContactsAsync(CancellationToken ct = default);
}
