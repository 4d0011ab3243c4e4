/*
 * Checks how ContactService turns a device description read from a JSON file into contacts. Read
 * writes the JSON to a fresh temp file and points the service at it through an environment
 * variable, so each call sees only its own data.
 */
using PostIt.Android.Services;
using Xunit;

public class ContactServiceTests
{
    private static Task<IReadOnlyList<PostIt.Services.ContactDto>> Read(string json)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, json);
        Environment.SetEnvironmentVariable("POSTIT_DEVICE_FILE", path);
        return new ContactService().GetDeviceContactsAsync();
    }

    [Fact]
    public async Task ContactsComeBackWithTheirNonEmptyEmails()
    {
        var contacts = await Read("""
            { "platform": "Android", "contactsRead": "Granted", "contacts": [
              { "id": "1", "displayName": "Ana", "emails": [ "ana@example.org", "", null ] },
              { "id": "2", "emails": null } ] }
            """);
        // Empty and null emails are dropped, a missing displayName comes back as an empty string,
        // and null emails give an empty list.
        Assert.Equal(2, contacts.Count);
        Assert.Equal(new[] { "ana@example.org" }, contacts[0].Emails);
        Assert.Equal("", contacts[1].DisplayName);
        Assert.Empty(contacts[1].Emails);
    }

    [Theory]
    [InlineData("""{ "platform": "Android", "contactsRead": "Denied", "contacts": [ { "id": "1" } ] }""")]
    [InlineData("""{ "contactsRead": "Granted", "contacts": [ { "id": "1" } ] }""")]
    [InlineData("""{ "platform": "Android", "contactsRead": "Granted", "contacts": [ { "displayName": "no id" } ] }""")]
    public async Task DeniedUnknownPlatformOrFailureGiveNoContacts(string device)
    {
        // A denied contactsRead, a missing platform or a contact without an id each make the whole
        // result empty, not just drop one entry.
        Assert.Empty(await Read(device));
    }
}
