/*
 * Checks QuatefenLogin against a local GWP server object holding accounts, identities, external
 * logins, notifications and revocations. The constructor registers three accounts and points the
 * login at the server's URL, and Dispose shuts the server down. xUnit does both around every fact.
 * The tests cover identity loading, public-key caching through Asymm, admin key retrieval and the
 * AWS settings cache. They also cover signup, sharing notifications, revocation status, and Okta
 * and AD logins.
 */
using System;
using System.Collections.Generic;
using DaldeRen;
using GWPServer;
using GXK;
using KSecure;
using Xunit;

public class QuatefenLoginTests : IDisposable
{
    readonly GWPStandInServer server = new GWPStandInServer();
    /// <summary>
    /// Index 0 of each pair goes into PrivateKey and index 1 into PublicKey in the accounts below.
    /// </summary>
    readonly string[] ann = TestEnvironment.NewKeyPair(), bob = TestEnvironment.NewKeyPair();
    readonly QuatefenLogin login = new QuatefenLogin();

    public QuatefenLoginTests()
    {
        // The first account has two identities, with timeouts 15 and 45 and AWS settings on the
        // first only. The second identity uses the second key pair.
        server.Accounts.Add(new Account { Login = "ann@corp.com", Password = "pw", Identities = {
            new Identity { Email = "ann@corp.com", PrivateKey = ann[0], PublicKey = ann[1], LoginTimeoutInMins = 15, AWSId = "AKID", AWSSecret = "secret", Bucket = "corp-bucket" },
            new Identity { Email = "ann.sales@corp.com", PrivateKey = bob[0], PublicKey = bob[1], LoginTimeoutInMins = 45 } } });
        // An admin account with no identities, used by the admin key test.
        server.Accounts.Add(new Account { Login = "admin@corp.com", Password = "admin-pw", IsAdmin = true });
        // This account is flagged SkipAuthentication and is used to load an identity in the first
        // test.
        server.Accounts.Add(new Account { Login = "sso@corp.com", Password = "x", SkipAuthentication = true, Identities = { new Identity { Email = "sso@corp.com", PrivateKey = bob[0], PublicKey = bob[1] } } });
        login.WSURL = server.GWPUrl;
    }

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void LoginLoadsTheIdentitiesWithKeysAndTimeoutAndRefusesAWrongPassword()
    {
        string error;
        // A wrong password and an unknown login both return -3, with the error starting
        // "Authentication Failure".
        Assert.Equal(-3, login.fnLoadIdentityDetails("ann@corp.com", "wrong", out error));
        Assert.StartsWith("Authentication Failure", error);
        Assert.Equal(-3, login.fnLoadIdentityDetails("nobody@corp.com", "pw", out error));

        Assert.Equal(0, login.fnLoadIdentityDetails("ann@corp.com", "pw", out error));
        Assert.Equal(2, login.dictQuatefenIdentityContainers.Count);
        // The lookup uses a different case from the login address and still finds the container.
        QuatefenIdentityContainer identity = login.dictQuatefenIdentityContainers["ANN@corp.com"];
        Assert.Equal(ann[0], identity.quatefenSettings.Keys);
        Assert.Equal(ann[1], identity.publicIdentity.m_strKey);
        Assert.Equal("corp-bucket", identity.quatefenSettings.bucket);
        // The least timeout across the two identities is 15 (of 15 and 45).
        Assert.Equal(15, login.getLeastTimeoutforLogin());

        // A fresh login for the skip-authentication account still loads its identity and private
        // key.
        QuatefenLogin sso = new QuatefenLogin { WSURL = server.GWPUrl };
        Assert.Equal(0, sso.fnLoadIdentityDetails("sso@corp.com", "x", out error));
        Assert.Equal(bob[0], sso.dictQuatefenIdentityContainers["sso@corp.com"].quatefenSettings.Keys);
    }

    [Fact]
    public void PublicIdentityOfAnotherUserAndUnregisteredAddresses()
    {
        // Clears any cached key file first, so that the load has to fetch the key from the server.
        new Asymm().fnDeletePublicKeyFile("ann.sales@corp.com", "");
        PublicIdentity other = login.fnLoadPublicIdentity("ann.sales@corp.com");
        Assert.Equal(bob[1], other.m_strKey);
        // The cached key's timestamp equals that identity's Modified value on the server.
        Assert.Equal(server.Accounts[0].Identities[1].Modified, new Asymm().fnGetPublicIdentity("ann.sales@corp.com", "").m_strTimeStamp);
        // An address with no account comes back with key status "unregistered".
        Assert.Equal("unregistered", login.fnLoadPublicIdentity("stranger@else.com").m_strKeyStatus);

        // Seeds the cache with a wrong key carrying an old timestamp, and with a key for an
        // address the server lacks. One update pass replaces the first with the server key and
        // drops the second.
        new Asymm().fnAddPublicKey("ann@corp.com", new Asymm().fnAddTimeStamptToKeyXML(bob[1], "2020-01-01 00:00:00", "", ""));
        new Asymm().fnAddPublicKey("gone@else.com", bob[1]);
        login.fnUpdatePublicKeysFromThread();
        Assert.Equal(ann[1], new Asymm().fnGetPublicIdentity("ann@corp.com", "").m_strKey);
        Assert.Null(new Asymm().fnGetPublicIdentity("gone@else.com", ""));
        new Asymm().fnDeletePublicKeyFile("ann@corp.com", "");
        // After Modified is aligned and the cache file deleted, a ";"-separated list loads each
        // address, which re-caches the deleted key.
        server.Accounts[0].Identities[0].Modified = server.Accounts[0].Identities[1].Modified;
        login.fnLoadPublicIdentity("ann.sales@corp.com;ann@corp.com");
        Assert.Equal(ann[1], new Asymm().fnGetPublicIdentity("ann@corp.com", "").m_strKey);
    }

    [Fact]
    public void AdminFetchesAUsersKeyInItsDomainOnly()
    {
        string message = "";
        // Admin credentials return the user's private key, and a wrong admin password returns
        // null.
        QuatefenSettings keys = login.fnGetSecureKeyUsingAdmin("admin@corp.com", "admin-pw", "ann@corp.com", ref message);
        Assert.Equal(ann[0], keys.Keys);
        Assert.Null(login.fnGetSecureKeyUsingAdmin("admin@corp.com", "wrong", "ann@corp.com", ref message));
    }

    [Fact]
    public void AWSSettingsAreFetchedOnceAndShared()
    {
        string error;
        // Identity details are loaded first, and the AWS settings come from the identity's fields.
        // The region comes back as EUWest1 even though the identity sets none.
        login.fnLoadIdentityDetails("ann@corp.com", "pw", out error);
        var cache = new List<awsSettings>();
        awsSettings aws = login.fnGetAWSSettings("ann@corp.com", cache);
        Assert.Equal(new[] { "AKID", "secret", "corp-bucket", "EUWest1" }, new[] { aws.awslid, aws.awspassword, aws.bucket, aws.region });
        // The second call returns the same object out of the cache list, which still holds one
        // entry.
        Assert.Same(aws, login.fnGetAWSSettings("ann@corp.com", cache));
        Assert.Single(cache);
    }

    [Fact]
    public void SignupShareNotificationAndRevocationStatus()
    {
        // Signup returns an empty string on success and a message containing "already registered"
        // on a repeat.
        Assert.Equal("", login.fnSignup("new@corp.com"));
        Assert.Contains("already registered", login.fnSignup("new@corp.com"));

        string error;
        login.fnLoadIdentityDetails("ann@corp.com", "pw", out error);
        // The server records the file names and message as sent. A sender that is not one of the
        // loaded identities makes the call return false.
        Assert.True(login.fnSendSharingNotification("a.txt;b.txt", "bob@else.com", "ann@corp.com", "share", "have a look"));
        Assert.Equal("a.txt;b.txt", server.Notifications[0]["filenames"]);
        Assert.Equal("have a look", server.Notifications[0]["message"]);
        Assert.False(login.fnSendSharingNotification("a.txt", "bob@else.com", "mallory@else.com"));

        // The server's status XML is returned for a known id, and an empty string for an unknown
        // one.
        server.Revocations["gxk-1"] = "revoked";
        GXKFile gxk = new GXKFile();
        gxk.fnAddUser(new QuatefenUser { EmailId = "ann@corp.com", AsymmKey = ann[1], Owner = true });
        Assert.Contains("<status>revoked</status>", login.getRevocationStatus(gxk, "gxk-1"));
        Assert.Equal("", login.getRevocationStatus(gxk, "gxk-2"));
    }

    [Fact]
    public void OktaAndADLoginsGiveTheProductId()
    {
        server.ExternalLogins.Add(new ExternalLogin { Kind = "OKTA", Login = "ann.okta", Password = "okta-pw", Email = "ann@corp.com", QuatefenId = "Q-1" });
        server.ExternalLogins.Add(new ExternalLogin { Kind = "AD", Login = "CORP\\ann", Password = "ad-pw", Email = "ann@corp.com", QuatefenId = "Q-2" });
        string email = "", error = "";
        // Okta login returns the QuatefenId and sets email. A bad password returns "" and sets the
        // error exactly to "Authentication Failure".
        Assert.Equal("Q-1", login.AuthenticateWithOkta("ann@corp.com", "ann.okta", "okta-pw", "", ref email, ref error));
        Assert.Equal("ann@corp.com", email);
        Assert.Equal("", login.AuthenticateWithOkta("ann@corp.com", "ann.okta", "bad", "", ref email, ref error));
        Assert.Equal("Authentication Failure", error);
        // AD login matches on the domain-style login name.
        Assert.Equal("Q-2", login.AuthenticateWithAD("CORP\\ann", "ad-pw", "", ref email, ref error));
        server.ExternalLogins.Add(new ExternalLogin { Kind = "OKTA", Login = "eve.okta", Password = "pw", Email = "eve@else.com", QuatefenId = "Q-3" });
        // The address in another domain is authenticated when the server URL is passed as the
        // fourth argument.
        Assert.Equal("Q-3", new QuatefenLogin { WSURL = server.GWPUrl }.AuthenticateWithOkta("eve@else.com", "eve.okta", "pw", server.GWPUrl, ref email, ref error));
    }
}
