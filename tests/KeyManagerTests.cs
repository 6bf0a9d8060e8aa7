using System.Collections.Generic;
using System.IO;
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
        KeyHandler.fnWriteSymmIOSorSymmIOSSensiGeneratedKey(folder, "user.pub", "old");
        KeyHandler.fnWriteSymmIOSorSymmIOSSensiGeneratedKey(folder, "user.pub", keys[1]);
        KeyHandler.fnWriteSymmIOSorSymmIOSSensiGeneratedKey(folder, "user.key", keys[0]);

        Assert.Equal(keys[1], KeyHandler.fnReadPublicKeyFromStore(folder, "user.pub"));
        Assert.Equal(keys[0], KeyHandler.fnReadPrivateKeyFromStore(folder, "user.key"));
        Assert.Equal("", KeyHandler.fnReadPublicKeyFromStore(folder, "missing.pub"));
    }

    [Fact]
    public void RecoveredPrivateKeyIsTakenFromTheGalvolinFileAndReEncrypted()
    {
        string folder = TestEnvironment.NewFolder("keys-admin");
        string[] user = TestEnvironment.NewKeyPair(), admin = TestEnvironment.NewKeyPair();
        string error;
        KAdminGXKManager.fnCreateGXKForKey(user[0], "user", new List<ServiceAccountDetails> { new ServiceAccountDetails { strEmail = "admin@corp.com", strPublicKey = admin[1] } },
            Path.Combine(folder, "user.galvolin"), out error);

        string recovered = KeyHandler.fnReadPrivateKeyFromStore(folder, "user.key", true, "admin@corp.com",
            SymmIOS.Encrypt(admin[0], Constants.IOSEXCHANGE), SymmIOS.Encrypt("new-pass", Constants.IOSEXCHANGE));
        string plain = "";
        Assert.True(Symm.Decrypt(recovered, "new-pass", ref plain));
        Assert.Equal(user[0], plain);

        Assert.Equal("", KeyHandler.fnReadPrivateKeyFromStore(folder, "user.key", true, "admin@corp.com", SymmIOS.Encrypt(admin[0], Constants.IOSEXCHANGE), null));

        File.WriteAllText(Path.Combine(folder, "plain.galvolin"), user[0]);
        Assert.Equal(user[0], KeyHandler.fnReadPrivateKeyFromStore(folder, "plain.key", true));
    }

    [Fact]
    public void LogLinesGoToTheConfiguredFile()
    {
        CodeBehind.fnLogToFile("key manager log line", CodeBehind.WARNING, "session-7");
        string log = File.ReadAllText("/tmp/backend-tests/backend.log");
        Assert.Contains("Warning", log);
        Assert.Contains("key manager log line", log);
    }
}
