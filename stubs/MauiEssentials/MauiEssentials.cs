// Stand-in for the device side of Microsoft.Maui.Essentials. The served package's plain net10.0
// build reports an unknown platform and reads nothing; on a phone the host answers. Here the
// device's platform, permission answer and contacts come from the JSON file named by the
// environment variable POSTIT_DEVICE_FILE, read on every call:
// { "platform": "Android", "contactsRead": "Granted",
//   "contacts": [ { "id": "1", "displayName": "Ana", "emails": [ "ana@example.org" ] } ] }
// No file, or no platform in it, is an unknown platform.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Devices
{
    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Unknown { get; } = new("Unknown");
    }

    public interface IDeviceInfo
    {
        DevicePlatform Platform { get; }
    }

    public static class DeviceInfo
    {
        public static IDeviceInfo Current { get; } = new FileDeviceInfo();

        private sealed class FileDeviceInfo : IDeviceInfo
        {
            public DevicePlatform Platform =>
                DeviceFile.Read()?["platform"]?.GetValue<string>() is { Length: > 0 } name ? new(name) : DevicePlatform.Unknown;
        }
    }

    internal static class DeviceFile
    {
        public static JsonNode? Read()
        {
            string? path = Environment.GetEnvironmentVariable("POSTIT_DEVICE_FILE");
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public enum PermissionStatus { Unknown, Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            internal abstract string Name { get; }
        }

        public sealed class ContactsRead : BasePermission
        {
            internal override string Name => "contactsRead";
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>()
            where TPermission : BasePermission, new()
        {
            string? answer = DeviceFile.Read()?[new TPermission().Name]?.GetValue<string>();
            return Task.FromResult(Enum.TryParse(answer, out PermissionStatus status) ? status : PermissionStatus.Unknown);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    public sealed record ContactEmail(string? EmailAddress);

    public sealed record Contact(string Id, string? DisplayName, IReadOnlyList<ContactEmail>? Emails);

    public interface IContacts
    {
        Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default);
    }

    public static class Contacts
    {
        public static IContacts Default { get; } = new FileContacts();

        private sealed class FileContacts : IContacts
        {
            public Task<IEnumerable<Contact>> GetAllAsync(CancellationToken cancellationToken = default)
            {
                var contacts = DeviceFile.Read()?["contacts"]?.AsArray().Select(c => new Contact(
                    c!["id"]!.GetValue<string>(),
                    c["displayName"]?.GetValue<string>(),
                    c["emails"]?.AsArray().Select(e => new ContactEmail(e?.GetValue<string>())).ToList()));
                return Task.FromResult<IEnumerable<Contact>>(contacts?.ToList() ?? []);
            }
        }
    }
}
