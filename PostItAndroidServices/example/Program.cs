/*
 * Asks IContactService for the device's contacts, prints a notice if there are none, then prints
 * one line per contact with its emails joined by commas.
 */
using PostIt.Android.Services;
using PostIt.Services;

IContactService service = new ContactService();
var contacts = await service.GetDeviceContactsAsync();
if (contacts.Count == 0)
{
    Console.WriteLine("No contacts found.");
}

foreach (var contact in contacts)
{
    Console.WriteLine($"{contact.Id}: {contact.DisplayName} <{string.Join(", ", contact.Emails)}>");
}
