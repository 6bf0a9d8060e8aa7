/*
 * Tests for key storage and the key manager's logging. The first two tests write key files into a
 * new folder and read them back through KeyHandler. They also cover recovery of a private key from
 * a .galvolin file: one wrapped for an admin service account, and one holding the key as plain
 * text. The logging tests check that lines reach the configured log file. They also check, in a
 * separate application domain, that lines reach a syslog listener on loopback once syslog is
 * turned on in that domain's config.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GXKHandler;
using KeyManager;
using KSecure;
using Xunit;

public class KeyManagerTests
{
    [Fact]
    public void KeyFilesAreWrittenAndReadBack()
    {
        string folder = TestEnvironment.NewFolder("keys-plain");
        string[] keys = TestEnvironment.NewKeyPair();
        // The first write of "old" is overwritten by the second, so the read below must return the
        // new public key and not the stale one.
        KeyHandler.fnWriteSymmIOSorSymmIOSSensiGeneratedKey(folder, "user.pub", "old");
        KeyHandler.fnWriteSymmIOSorSymmIOSSensiGeneratedKey(folder, "user.pub", keys[1]);
        KeyHandler.fnWriteSymmIOSorSymmIOSSensiGeneratedKey(folder, "user.key", keys[0]);

        Assert.Equal(keys[1], KeyHandler.fnReadPublicKeyFromStore(folder, "user.pub"));
        Assert.Equal(keys[0], KeyHandler.fnReadPrivateKeyFromStore(folder, "user.key"));
        // A key file that does not exist reads as an empty string instead of throwing.
        Assert.Equal("", KeyHandler.fnReadPublicKeyFromStore(folder, "missing.pub"));
    }

    [Fact]
    public void RecoveredPrivateKeyIsTakenFromTheGalvolinFileAndReEncrypted()
    {
        string folder = TestEnvironment.NewFolder("keys-admin");
        string[] user = TestEnvironment.NewKeyPair(), admin = TestEnvironment.NewKeyPair();
        string error;
        // Wraps the user's private key for the admin account's public key and saves it beside the
        // key store as user.galvolin.
        KAdminGXKManager.fnCreateGXKForKey(user[0], "user", new List<ServiceAccountDetails> { new ServiceAccountDetails { strEmail = "admin@corp.com", strPublicKey = admin[1] } },
            Path.Combine(folder, "user.galvolin"), out error);

        // With the recovery flag, the admin email, the admin's private key and a new password
        // (both SymmIOS-encrypted), the key is read from the .galvolin file named after the
        // requested .key and returned encrypted under the new password.
        string recovered = KeyHandler.fnReadPrivateKeyFromStore(folder, "user.key", true, "admin@corp.com",
            SymmIOS.Encrypt(admin[0], Constants.IOSEXCHANGE), SymmIOS.Encrypt("new-pass", Constants.IOSEXCHANGE));
        string plain = "";
        Assert.True(Symm.Decrypt(recovered, "new-pass", ref plain));
        Assert.Equal(user[0], plain);

        // Without a new password the recovery returns an empty string.
        Assert.Equal("", KeyHandler.fnReadPrivateKeyFromStore(folder, "user.key", true, "admin@corp.com", SymmIOS.Encrypt(admin[0], Constants.IOSEXCHANGE), null));

        File.WriteAllText(Path.Combine(folder, "plain.galvolin"), user[0]);
        // A .galvolin file holding the private key as plain text is returned as it is when only
        // the recovery flag is given.
        Assert.Equal(user[0], KeyHandler.fnReadPrivateKeyFromStore(folder, "plain.key", true));
    }

    [Fact]
    public void LogLinesGoToTheConfiguredFile()
    {
        Directory.CreateDirectory(TestEnvironment.Root);
        CodeBehind.fnLogToFile("key manager log line", CodeBehind.WARNING, "session-7");
        string log = File.ReadAllText("/tmp/backend-tests/backend.log");
        Assert.Contains("Warning", log);
        Assert.Contains("key manager log line", log);
        // Opening with FileShare.None throws if any other handle still has the log open, so this
        // checks the logger released the file after writing.
        File.Open("/tmp/backend-tests/backend.log", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }

    /// <summary>In an application domain of its own (so no other part has configured log4net) with syslogenabled true.</summary>
    [Fact]
    public void WithSyslogEnabledLogLinesAlsoReachTheSyslogServer()
    {
        // Port 0 lets the OS choose a free loopback port, which is then written into the syslog
        // appender config.
        using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            string folder = TestEnvironment.NewFolder("keymanager-syslog"), config = Path.Combine(folder, "app.config");
            File.WriteAllText(Path.Combine(folder, "Log4Net.config.xml"), "<log4net><appender name=\"syslog\" type=\"log4net.Appender.RemoteSyslogAppender\">"
                + "<layout type=\"log4net.Layout.PatternLayout\" value=\"%level %message\" /><remoteAddress value=\"127.0.0.1\" /><remotePort value=\""
                + ((IPEndPoint)listener.Client.LocalEndPoint).Port + "\" /></appender><root><appender-ref ref=\"syslog\" /></root></log4net>");
            // The copied app config points the appliance folder at the new folder, where the
            // Log4Net config above was written, and turns syslogenabled on.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("/tmp/backend-tests/appliance", folder).Replace("\"syslogenabled\" value=\"false\"", "\"syslogenabled\" value=\"true\""));
            AppDomain domain = AppDomain.CreateDomain("syslog", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The line is logged inside the new domain, so its log4net setup comes from the
                // rewritten config.
                domain.DoCallBack(() => CodeBehind.fnLogToFile("key manager syslog line", CodeBehind.WARNING));
                listener.Client.ReceiveTimeout = 5000;
                IPEndPoint from = null;
                string received;
                // Other datagrams may reach the listener first, so it keeps receiving until the
                // test line arrives; the five-second timeout makes Receive throw if it never does.
                do
                    received = Encoding.UTF8.GetString(listener.Receive(ref from));
                while (!received.Contains("key manager syslog line"));
                // With no session id passed, the layout's message carries the NO SESSION text.
                Assert.Contains("WARN SESSION ID:NO SESSION key manager syslog line", received);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
