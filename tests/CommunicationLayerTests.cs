/*
 * Drives KCommunicationsLayer against a GWPStandInServer that each test instance starts and
 * Dispose shuts down. The constructor registers two accounts that share one key pair, and Login
 * builds the parameter XML the login commands take, with the password encrypted by
 * KSecure.SymmIOS. The tests cover synchronous and asynchronous calls on the GWP and secure
 * service URLs, a call cancelled before it completes, the reply parsers of KCommEventArgs, the
 * CertData XML round trip and the credentials and proxy set-up.
 */
using System;
using System.Threading;
using CommunicationLayer_GWPAuth;
using GWPServer;
using Xunit;

public class CommunicationLayerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own server and accounts,
    /// released again in Dispose.
    /// </summary>
    readonly GWPStandInServer server = new GWPStandInServer();
    readonly string[] keys = TestEnvironment.NewKeyPair();

    public CommunicationLayerTests()
    {
        server.Accounts.Add(new Account { Login = "ann@corp.com", Password = "pw", Identities = { new Identity { Email = "ann@corp.com", PrivateKey = keys[0], PublicKey = keys[1] } } });
        // This account has SkipAuthentication set and no public key; the second call in the first
        // test relies on it to log in with an empty password.
        server.Accounts.Add(new Account { Login = "sso@corp.com", Password = "pw", SkipAuthentication = true, Identities = { new Identity { Email = "sso@corp.com", PrivateKey = keys[0] } } });
    }

    public void Dispose()
    {
        server.Dispose();
    }

    static string Login(string user, string password)
    {
        // The user and password are pasted into the XML without escaping, so test logins must not
        // contain XML special characters.
        return "<parameters><userid>" + user + "</userid><password>" + KSecure.SymmIOS.Encrypt(password, KSecure.Constants.IOSEXCHANGE) + "</password><ip></ip></parameters>";
    }

    [Fact]
    public void SyncGWPCallsParsePlainIOSAndTwoStageReplies()
    {
        KCommunicationsLayer layer = new KCommunicationsLayer { GWPWebServiceURL = server.GWPUrl };
        KCommEventArgs plain = layer.fnExecuteCommand_Sync_GWP("CLIENT", "GET_SERVICE_POINT", "<parameters><loginid>ann@corp.com</loginid></parameters>");
        Assert.True(plain.m_bResult);
        Assert.Contains("<sp>" + server.GWPUrl + "</sp>", plain.m_strResultData);

        KCommEventArgs ios = layer.fnExecuteCommand_Sync_GWP("CLIENT", "DO_NOT_AUTHENTICATE_AND_GET_DETAILS", Login("sso@corp.com", ""), false, 1);
        Assert.True(ios.m_bResult);
        Assert.Contains("<id>sso@corp.com</id>", ios.m_strResultData);

        // With the right password the reply data begins with the logins element for that account;
        // the next call differs only in the password and must fail.
        KCommEventArgs secured = layer.fnExecuteCommand_Sync_GWP("CLIENT", "AUTHENTICATE_AND_GET_DETAILS_WITH_CLOUD_SETTINGS", Login("ann@corp.com", "pw"), true);
        Assert.True(secured.m_bResult);
        Assert.StartsWith("<logins><login><id>ann@corp.com</id>", secured.m_strResultData);

        KCommEventArgs refused = layer.fnExecuteCommand_Sync_GWP("CLIENT", "AUTHENTICATE_AND_GET_DETAILS_WITH_CLOUD_SETTINGS", Login("ann@corp.com", "bad"), true);
        Assert.False(refused.m_bResult);
        Assert.StartsWith("Authentication Failure", refused.m_strMessage);

        // An unknown command still gets an answer, with m_bResult false and the server's message
        // text.
        KCommEventArgs unknown = layer.fnExecuteCommand_Sync_GWP("CLIENT", "NO_SUCH", "<parameters/>");
        Assert.False(unknown.m_bResult);
        Assert.Equal("Command not recognised.", unknown.m_strMessage);
    }

    [Fact]
    public void SecureServiceAnswersSyncAndAsyncAndACancelledCallGetsNoCallback()
    {
        KCommunicationsLayer layer = new KCommunicationsLayer { GWPSecureWebServiceURL = server.SecureUrl };
        // This login is not among the registered accounts, so the reply data is expected to say
        // NOT_REGISTERED.
        Assert.Contains("NOT_REGISTERED", layer.fnExecuteCommand_Sync_Secure("CLIENT", "GET_SERVICE_POINT", "<parameters><loginid>x@y.com</loginid></parameters>").m_strResultData);

        KCommEventArgs received = null;
        ManualResetEventSlim done = new ManualResetEventSlim();
        // The callback stores the event arguments and releases the wait; each wait below fails the
        // test if no callback arrives within ten seconds.
        layer.CommunicationCompletionCallbackFunctionName = (sender, e) => { received = (KCommEventArgs)e; done.Set(); };
        layer.fnExecuteCommand_Async_Secure("CLIENT", "GET_SERVICE_POINT", "<parameters><loginid>ann@corp.com</loginid></parameters>");
        Assert.True(done.Wait(10000));
        Assert.True(received.m_bResult);
        Assert.Contains(server.GWPUrl, received.m_strResultData);

        KCommunicationsLayer gwp = new KCommunicationsLayer { GWPWebServiceURL = server.GWPUrl };
        ManualResetEventSlim gwpDone = new ManualResetEventSlim();
        KCommEventArgs gwpReceived = null;
        gwp.CommunicationCompletionCallbackFunctionName = (sender, e) => { gwpReceived = (KCommEventArgs)e; gwpDone.Set(); };
        gwp.fnExecuteCommand_Async_GWP("CLIENT", "GET_SERVICE_POINT", "<parameters><loginid>ann@corp.com</loginid></parameters>");
        Assert.True(gwpDone.Wait(10000));
        // The layer's message is passed as the assertion text, so a failure shows why the call
        // failed.
        Assert.True(gwpReceived.m_bResult, gwpReceived.m_strMessage);

        KCommunicationsLayer cancelled = new KCommunicationsLayer { GWPSecureWebServiceURL = server.SecureUrl };
        bool called = false;
        cancelled.CommunicationCompletionCallbackFunctionName = (sender, e) => called = true;
        cancelled.fnExecuteCommand_Async_Secure("CLIENT", "GET_SERVICE_POINT", "<parameters><loginid>ann@corp.com</loginid></parameters>");
        // Cancelling right after the asynchronous call starts must keep the callback from running;
        // the check comes after 1.5 seconds, so a callback arriving later than that would go
        // unnoticed.
        cancelled.fnCancelCurrentCommand();
        Thread.Sleep(1500);
        Assert.False(called);
    }

    [Fact]
    public void ParsersCertificateRecordAndProxySetUp()
    {
        KCommEventArgs args = new KCommEventArgs();
        args.fnParseResult("<gwp><result>false</result><message>no</message><data><![CDATA[<x/>]]></data></gwp>");
        Assert.False(args.m_bResult);
        Assert.Equal("<x/>", args.m_strResultData);
        args.fnParseResultGMS("<gms><result>true</result><message></message><data><![CDATA[<x/>]]></data></gms>");
        Assert.Equal("<x/>", args.m_strResultData);
        args.fnParseResult("not xml");
        Assert.False(args.m_bResult);
        // The nested reply carries token and response values of bad; the assertion holds when
        // fnParseResultForClients returns false or leaves no result data.
        Assert.False(args.fnParseResultForClients("<gwp><result>true</result><message/><data><gwp><name>k</name><token>bad</token><response>bad</response></gwp></data></gwp>") && args.m_strResultData.Length > 0);

        CertData cert = new CertData { strSerialNumberString = "01", strIssuedBy = "CA & Co", strName = "gwp", strDateTime = "2026" };
        CertData copy = new CertData();
        // The issuer contains an ampersand, so the round trip checks that GetXML escapes it and
        // setXML restores it.
        Assert.True(copy.setXML(cert.GetXML()));
        Assert.Equal("CA & Co", copy.strIssuedBy);

        KCommunicationsLayer layer = new KCommunicationsLayer();
        // Both set-up methods are expected to return 0 for services pointed at the server's URLs.
        Assert.Equal(0, layer.fnSetCredentialsAndProxyGWP(new CommunicationLayer_GWPAuth.GWPService.GWPService { Url = server.GWPUrl }));
        Assert.Equal(0, layer.fnSetCredentialsAndProxy(new CommunicationLayer_GWPAuth.GWPSecureService.GWPSecureService { Url = server.SecureUrl }));
    }
}
