/*
 * Tests the PM secret store and the appliance settings that PM reads. Each test writes an
 * appliance config whose gssfolderpath is the root, and PM resolves per-user files under its pm
 * subfolder. Secrets are stored encrypted under a caller-supplied key, and user names become
 * folder names. Secondary tokens are issued per address into an XML document, and AD and Okta
 * settings are read from the same config.
 */
using System.IO;
using System.Xml;
using KSecure;
using PMManager;
using Xunit;

public class PMTests
{
    [Fact]
    public void StoredSecretIsReadBackWithTheSameKeyOnly()
    {
        // The config must be written before any PM call, because PM finds its folder through it.
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + TestEnvironment.Folder("gss") + "</gssfolderpath></gss>");
        string error;
        Assert.True(PM.fnStore("alice@example.com", "s3cret", "user-key", "gp.txt", out error));

        string data;
        // The same key returns the plain text. The wrong key fails with a non-empty error, and the
        // file on disk does not hold the plain text.
        Assert.True(PM.fnGetData("alice@example.com", "user-key", "gp.txt", out data, out error));
        Assert.Equal("s3cret", data);
        Assert.False(PM.fnGetData("alice@example.com", "wrong-key", "gp.txt", out data, out error));
        Assert.NotEqual("", error);
        Assert.NotEqual("s3cret", File.ReadAllText(Path.Combine(TestEnvironment.Folder("gss"), "pm", "alice@example.com", "gp.txt")));

        Assert.False(PM.fnGetData("alice@example.com", "user-key", "missing.txt", out data, out error));
        // A missing file gives exactly this error text.
        Assert.Equal("File not present!", error);
    }

    [Fact]
    public void PathsOutsideTheUsersFolderAreRefused()
    {
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + TestEnvironment.Folder("gss") + "</gssfolderpath></gss>");
        string error;
        // A name that climbs out of the user's folder is refused with "Invalid file name", and
        // nothing appears two levels up.
        Assert.False(PM.fnStore("alice@example.com", "s3cret", "k", "../../escape.txt", out error));
        Assert.Equal("Invalid file name", error);
        Assert.False(File.Exists(Path.Combine(TestEnvironment.Folder("gss"), "escape.txt")));
    }

    [Fact]
    public void PresenceAndRemovalOfTheUsersPM()
    {
        string gss = TestEnvironment.NewFolder("pm-presence");
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + gss + "</gssfolderpath></gss>");
        string error;
        // Presence is false before any store and true after one. A space in the user name becomes
        // an underscore in the folder (pm/carl_user), and removal deletes the stored file.
        Assert.False(PM.fnIsPMPresentForUser("carl user"));
        PM.fnStore("carl user", "pw", "k", "gp.txt", out error);
        Assert.True(PM.fnIsPMPresentForUser("carl user"));
        Assert.True(PM.fnRemovePMForUser("carl user"));
        Assert.False(File.Exists(Path.Combine(gss, "pm", "carl_user", "gp.txt")));
        // A user name of ".." is refused by both the presence check and the removal.
        Assert.False(PM.fnIsPMPresentForUser(".."));
        Assert.False(PM.fnRemovePMForUser(".."));
    }

    [Fact]
    public void SecondaryTokensAreIssuedPerAddressAndRegenerated()
    {
        string gss = TestEnvironment.NewFolder("pm-secondary");
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + gss + "</gssfolderpath></gss>");
        string data, error;
        // The two ";"-separated addresses give two email nodes, and the token for each address is
        // 8 characters long.
        Assert.True(PM.fnGetSecondaryPasswordData("a@x.com;b@x.com", "k", out data, false, out error));
        XmlDocument first = new XmlDocument();
        first.LoadXml(data);
        Assert.Equal(2, first.SelectNodes("/data/email").Count);
        string token = first.SelectSingleNode("/data/email[address='b@x.com']/secondary/password/token").InnerText;
        Assert.Equal(8, token.Length);

        // With regenerate set, asking for one address gives a document with two tokens. The first
        // of them equals the token issued earlier for that address.
        Assert.True(PM.fnGetSecondaryPasswordData("b@x.com", "k", out data, true, out error));
        XmlDocument second = new XmlDocument();
        second.LoadXml(data);
        XmlNodeList tokens = second.SelectNodes("/data/email/secondary/password/token");
        Assert.Equal(2, tokens.Count);
        Assert.Equal(token, tokens[0].InnerText);
        // Without the appliance config the call fails.
        TestEnvironment.RemoveApplianceConfig();
        Assert.False(PM.fnGetSecondaryPasswordData("b@x.com", "k", out data, false, out error));
    }

    [Fact]
    public void ADAndOktaSettingsAreRead()
    {
        // AD values come from the children of ad and Okta values from the children of okta. Both
        // readers return true and hand back the values as written.
        TestEnvironment.WriteApplianceConfig("<ad><adenabled>true</adenabled><adurl>LDAP://dc.corp</adurl><ademail>mail</ademail><adprompt>Corp login</adprompt></ad>"
            + "<okta><jsonurl>https://corp.okta.example/api</jsonurl><strOKTAJSONAPITOken>tok</strOKTAJSONAPITOken></okta>");
        string url, attribute, prompt, jsonUrl, token;
        Assert.True(PM.fnReadADConfiguration(out url, out attribute, out prompt));
        Assert.Equal(new[] { "LDAP://dc.corp", "mail", "Corp login" }, new[] { url, attribute, prompt });
        Assert.True(PM.fnReadOktaConfiguration(out jsonUrl, out token));
        Assert.Equal(new[] { "https://corp.okta.example/api", "tok" }, new[] { jsonUrl, token });
    }
}
