using System.Collections.Generic;
using System.IO;
using PAMManager;
using Xunit;

public class PAMTests
{
    [Fact]
    public void EntryIsSavedSharedOpenedListedAndRemoved()
    {
        string root = TestEnvironment.NewFolder("pam");
        string[] owner = TestEnvironment.NewKeyPair(), sharer = TestEnvironment.NewKeyPair();
        // With an empty owner folder the first name is counter 1 under root/owner.
        string path = PAMManager.PAMManager.fnGenerateNewFileNameForPAM(root, "owner@corp.com");
        Assert.Equal(Path.Combine(root, "owner@corp.com", "owner@corp.com@1.gxk"), path);

        PAMData data = new PAMData { group = "web", url = "https://shop.example", loginid = "owner", password = "pw", notes = "n" };
        // The address is padded and mixed case. The JSON further down shows it trimmed and
        // lower-cased.
        data.lstSharedRights.Add(new SHARED_RIGHTS { email = " Sharer@Corp.com ", shareduntil = "2030-01-01" });
        var identities = new List<IDENTITY_PK> { new IDENTITY_PK("owner@corp.com", owner[1], true), new IDENTITY_PK("sharer@corp.com", sharer[1], false) };
        string error;
        Assert.True(PAMManager.PAMManager.fnSavePAMDataToFile(path, data, identities, out error));
        // Saving again to the same path moves the earlier copy to backup as @1.1, and the next
        // generated name advances to @2.
        Assert.True(PAMManager.PAMManager.fnSavePAMDataToFile(path, data, identities, out error));
        Assert.True(File.Exists(Path.Combine(root, "owner@corp.com", "backup", "owner@corp.com@1.1.gxk")));
        Assert.Equal(Path.Combine(root, "owner@corp.com", "owner@corp.com@2.gxk"), PAMManager.PAMManager.fnGenerateNewFileNameForPAM(root, "owner@corp.com"));

        List<string> names;
        // Returns each file's bytes, with the matching paths in names. Here the only file is the
        // one just saved.
        List<byte[]> files = PAMManager.PAMManager.fnGetAllFilesInPAMFolder(Path.Combine(root, "owner@corp.com"), "owner@corp.com", out names);
        Assert.Equal(new List<string> { path }, names);

        PAMData opened;
        List<string> sharedWith;
        // Opening as the sharer with both private keys succeeds. It sets owner_email and filename
        // and lists everyone the file is shared with, owner first.
        Assert.True(PAMManager.PAMManager.fnGetPAMDataFromFile(path, files[0], "sharer@corp.com", new List<string> { owner[0], sharer[0] }, out opened, out sharedWith, out error));
        Assert.Equal("pw", opened.password);
        Assert.Equal("owner@corp.com", opened.owner_email);
        Assert.Equal(path, opened.filename);
        Assert.Equal(new List<string> { "owner@corp.com", "sharer@corp.com" }, sharedWith);
        // Opening as the owner with only the sharer's private key fails.
        Assert.False(PAMManager.PAMManager.fnGetPAMDataFromFile(path, files[0], "owner@corp.com", new List<string> { sharer[0] }, out opened, out sharedWith, out error));

        // Empty description and expiry are written as empty strings, and the fields appear in a
        // fixed order.
        Assert.Equal("{\"group\":\"web\",\"description\":\"\",\"url\":\"https://shop.example\",\"loginid\":\"owner\",\"password\":\"pw\",\"notes\":\"n\",\"expiry\":\"\","
            + "\"sharedrights\":[{\"email\":\"sharer@corp.com\",\"shareduntil\":\"2030-01-01\"}]}", data.fnGetJSON());
        // Quotes and a newline in notes survive parsing, so fnGetJSON escapes them.
        Assert.Equal("say \"hi\"\n", (string)Newtonsoft.Json.Linq.JObject.Parse(new PAMData { notes = "say \"hi\"\n" }.fnGetJSON())["notes"]);

        // A key that cannot be used makes the save fail, and the file on disk stays byte-for-byte
        // the earlier version.
        Assert.False(PAMManager.PAMManager.fnSavePAMDataToFile(path, data, new List<IDENTITY_PK> { new IDENTITY_PK("owner@corp.com", "not-a-key", true) }, out error));
        Assert.Equal(files[0], File.ReadAllBytes(path));

        // Removing the file takes it out of place and keeps a copy under "removed", named @1.1.
        Assert.True(PAMManager.PAMManager.fnRemoveFile(path, out error));
        Assert.False(File.Exists(path));
        Assert.True(File.Exists(Path.Combine(root, "owner@corp.com", "removed", "owner@corp.com@1.1.gxk")));
    }

    [Fact]
    public void SaveRefusesSharingWithoutAnOwnerOrAKey()
    {
        string path = Path.Combine(TestEnvironment.NewFolder("pam-refused"), "x@corp.com@1.gxk");
        string error;
        // A save is refused when no identity is the owner, or when the owner's key is empty, and
        // in both cases nothing is written.
        Assert.False(PAMManager.PAMManager.fnSavePAMDataToFile(path, new PAMData(), new List<IDENTITY_PK> { new IDENTITY_PK("x@corp.com", "key", false) }, out error));
        Assert.False(PAMManager.PAMManager.fnSavePAMDataToFile(path, new PAMData(), new List<IDENTITY_PK> { new IDENTITY_PK("x@corp.com", "", true) }, out error));
        Assert.False(File.Exists(path));
    }
}
