/*
 * Tests KAdminGXKManager by writing GXK files into a fresh folder per test and reading them back
 * to see who can recover the key text. Each test builds files from a key text and a list of
 * identities, where each identity is an email with a public key. It then decrypts with a private
 * key and an email. TestEnvironment supplies the key pairs: index 0 of a pair decrypts and index 1
 * is stored as the public key. Emails and the admin password are passed encrypted with SymmIOS
 * under Constants.IOSEXCHANGE, while private keys and key files are encrypted with Symm under the
 * admin password.
 */
using System.Collections.Generic;
using System.IO;
using GXK;
using GXKHandler;
using KSecure;
using Xunit;

public class GXKHandlerTests
{
    /// <summary>
    /// Shared by every test in the class. The Stranger pair is only ever listed under an email that
    /// differs from Bob's by case, or used as a wrong private key.
    /// </summary>
    static readonly string[] Admin = TestEnvironment.NewKeyPair(), Bob = TestEnvironment.NewKeyPair(), Stranger = TestEnvironment.NewKeyPair();

    static ServiceAccountDetails Identity(string email, string[] keys)
    {
        return new ServiceAccountDetails { strEmail = email, strPublicKey = keys[1] };
    }

    [Fact]
    public void DistributionKeyIsSharedWithTheListedIdentitiesOnly()
    {
        string folder = TestEnvironment.NewFolder("gxk-distribution");
        string path = Path.Combine(folder, "Admin@corp.com.gxk");
        // The third entry repeats Bob's email in upper case with the Stranger's key. The asserts
        // expect only two users and expect Bob's own key to work, so the later case-insensitive
        // duplicate is dropped.
        var identities = new List<ServiceAccountDetails> { Identity("admin@corp.com", Admin), Identity("bob@corp.com", Bob), Identity("BOB@corp.com", Stranger) };
        string error;
        Assert.True(KAdminGXKManager.fnCreateGXKForKeyWithIdentitiesInStringList("the-key-text", "Admin@corp.com", identities, folder, out error));

        GXKFile gxk = new GXKFile();
        Assert.Equal(0, gxk.fnLoadGXK(path));
        Assert.Equal("admin@corp.com", gxk.Owner);
        Assert.Equal(2, gxk.Users.Count);
        // The first document entry is expected to carry the file's own name.
        Assert.Equal("Admin@corp.com.gxk", gxk.fnGetDocumentAt(0).Name);

        Assert.Equal("the-key-text", KAdminGXKManager.fnReadDecryptionKeyFromGXK(path, Bob[0], "bob@corp.com", out error));
        Assert.Equal("", KAdminGXKManager.fnReadDecryptionKeyFromGXK(path, Stranger[0], "bob@corp.com", out error));
        Assert.NotEqual("", error);
        Assert.Equal("", KAdminGXKManager.fnReadDecryptionKeyFromGXK(path + ".missing", Bob[0], "bob@corp.com", out error));
        Assert.NotEqual("", error);

        Assert.True(KAdminGXKManager.fnCheckIfEmailHasAccessToGXK(path, new List<string> { "carol@corp.com", "BOB@corp.com" }, out error));
        Assert.False(KAdminGXKManager.fnCheckIfEmailHasAccessToGXK(path, new List<string> { "carol@corp.com" }, out error));
    }

    [Fact]
    public void AdminKeyFilesBecomeAdminOnlyGXKsAndTamperedOnesAreReported()
    {
        string folder = TestEnvironment.NewFolder("gxk-admin");
        File.WriteAllText(Path.Combine(folder, "sales.txt"), Symm.Encrypt("sales-key", "admin-pass"));
        File.WriteAllText(Path.Combine(folder, "hr.txt"), Symm.Encrypt("hr-key", "other-pass"));

        List<string> regenerate;
        string error;
        // A password that is not SymmIOS ciphertext makes the call fail, and the source key file
        // must still be there afterwards.
        Assert.False(KAdminGXKManager.fnGenerateGXKForAdminKey(new List<string> { "sales.txt", "hr.txt" },
            "not-an-encrypted-password", SymmIOS.Encrypt("admin@corp.com", Constants.IOSEXCHANGE),
            SymmIOS.Encrypt(Admin[1], Constants.IOSEXCHANGE), folder, out regenerate, out error));
        Assert.True(File.Exists(Path.Combine(folder, "sales.txt")));

        Assert.True(KAdminGXKManager.fnGenerateGXKForAdminKey(new List<string> { "sales.txt", "hr.txt" },
            SymmIOS.Encrypt("admin-pass", Constants.IOSEXCHANGE), SymmIOS.Encrypt("admin@corp.com", Constants.IOSEXCHANGE),
            SymmIOS.Encrypt(Admin[1], Constants.IOSEXCHANGE), folder, out regenerate, out error));

        // The file that failed to decrypt is reported for regeneration and deleted, while
        // sales.txt becomes sales.gxk, readable with the admin key.
        Assert.Equal(new List<string> { "hr.txt" }, regenerate);
        Assert.False(File.Exists(Path.Combine(folder, "hr.txt")));
        Assert.Equal("sales-key", KAdminGXKManager.fnReadDecryptionKeyFromGXK(Path.Combine(folder, "sales.gxk"), Admin[0], "admin@corp.com", out error));
    }

    [Fact]
    public void ServiceAccountIsAddedAndRemovedWithABackupAndRestoredOnFailure()
    {
        string folder = TestEnvironment.NewFolder("gxk-service");
        string path = Path.Combine(folder, "sales.gxk");
        string error;
        // Starts from a file that grants only the admin.
        KAdminGXKManager.fnCreateGXKForKey("sales-key", "sales", new List<ServiceAccountDetails> { Identity("admin@corp.com", Admin) }, path, out error);
        string password = SymmIOS.Encrypt("admin-pass", Constants.IOSEXCHANGE), email = SymmIOS.Encrypt("admin@corp.com", Constants.IOSEXCHANGE);
        var files = new List<string> { "sales.txt" };

        byte[] before = File.ReadAllBytes(path);
        // The private key supplied here does not match the admin identity, so the update fails and
        // the file must come back byte for byte as before.
        Assert.False(KAdminGXKManager.fnUpdateServiceAccountStatus(files, password, email, Symm.Encrypt(Stranger[0], "admin-pass"), folder, "svc@corp.com", Bob[1], true, out error));
        Assert.Equal(before, File.ReadAllBytes(path));

        Assert.True(KAdminGXKManager.fnUpdateServiceAccountStatus(files, password, email, Symm.Encrypt(Admin[0], "admin-pass"), folder, "svc@corp.com", Bob[1], true, out error));
        Assert.Equal("sales-key", KAdminGXKManager.fnReadDecryptionKeyFromGXK(path, Bob[0], "svc@corp.com", out error));
        // A successful update leaves a copy named b_<name>_*.gxk in a backups subfolder and no
        // leftover ".new" file.
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(folder, "backups"), "b_sales_*.gxk"));
        Assert.False(File.Exists(path + ".new"));

        // Removal passes an empty public key with false; afterwards the service account can no
        // longer read the key while the admin still can.
        Assert.True(KAdminGXKManager.fnUpdateServiceAccountStatus(files, password, email, Symm.Encrypt(Admin[0], "admin-pass"), folder, "svc@corp.com", "", false, out error));
        Assert.Equal("", KAdminGXKManager.fnReadDecryptionKeyFromGXK(path, Bob[0], "svc@corp.com", out error));
        Assert.Equal("sales-key", KAdminGXKManager.fnReadDecryptionKeyFromGXK(path, Admin[0], "admin@corp.com", out error));
    }
}
