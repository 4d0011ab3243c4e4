/*
 * Requests contact-read permission, loads every device contact through the MAUI Contacts API, and
 * maps each to a ContactDto with its id, display name and non-empty email addresses. An unknown
 * platform, a refused permission, a null result or any thrown exception all yield an empty list,
 * so callers never receive an error. ExtractEmails does the per-contact email filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using PostIt.Services;

namespace PostIt.Android.Services;

/// <summary>
/// Reads contacts via MAUI Essentials and wraps the static API in a DTO-shape interface.
/// </summary>
public sealed class ContactService : IContactService
{
    public async Task<IReadOnlyList<ContactDto>> GetDeviceContactsAsync(CancellationToken ct = default)
    {
        // Unsupported platforms report Unknown, so contacts are not read there.
        if (DeviceInfo.Current.Platform == DevicePlatform.Unknown)
        {
            return Array.Empty<ContactDto>();
        }

        try
        {
            var status = await Permissions.RequestAsync<Permissions.ContactsRead>();
            // Any status other than Granted, such as Denied or Restricted, ends the read.
            if (status != PermissionStatus.Granted)
            {
                return Array.Empty<ContactDto>();
            }

            var contacts = await Contacts.Default.GetAllAsync();
            if (contacts is null)
            {
                return Array.Empty<ContactDto>();
            }

            // Count() walks the sequence once just to presize the list.
            var list = new List<ContactDto>(contacts.Count());
            foreach (var c in contacts)
            {
                var emails = ExtractEmails(c.Emails);
                // A null display name becomes an empty string, so the DTO never holds a null name.
                list.Add(new ContactDto(c.Id, c.DisplayName ?? string.Empty, emails));
            }

            return list;
        }
        catch (Exception)
        {
            // Any platform-specific failure degrades to an empty list.
            return Array.Empty<ContactDto>();
        }
    }

    private static IReadOnlyList<string> ExtractEmails(IEnumerable<ContactEmail>? emails)
    {
        if (emails is null)
        {
            return Array.Empty<string>();
        }

        var result = new List<string>();
        foreach (var e in emails)
        {
            // Null or empty addresses are dropped; for example, "a@x", "" and null yield only
            // "a@x". Whitespace-only addresses are kept.
            if (!string.IsNullOrEmpty(e.EmailAddress))
            {
                result.Add(e.EmailAddress);
            }
        }
        return result;
    }
}
