/*
 * Tests for the S3 wrapper against a local S3-compatible server. Each test instance gets a new
 * identity, and its objects sit under that identity's key prefix. Local files are written with
 * backslash paths and a fixed write time, so the sizes, MD5 values and timestamps read back from
 * the listings can be compared exactly. The tests cover uploading and listing, downloading and
 * object inspection, delete and rename, share records, and secure mail uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DaldeRen.AmazonS3;
using SelsaLin.AmazonS3;
using Xunit;

/// <summary>
/// Against s3rver on 127.0.0.1:4569 (.ci/run starts it with the bucket quatefen-test); the AWS SDK
/// is pointed at it by AWS_ENDPOINT_URL_S3.
/// </summary>
public class S3Tests
{
    /// <summary>
    /// These credentials and the bucket name are the ones the local server accepts.
    /// </summary>
    const string Bucket = "quatefen-test", Key = "S3RVER", Secret = "S3RVER", Region = "EUWest1";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes under its own random identity
    /// prefix and never sees another's objects.
    /// </summary>
    readonly string id = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@corp.com";
    readonly string local = TestEnvironment.NewFolder("s3-local");

    static S3Tests()
    {
        // An endpoint that is already set is kept, and the local default is used only when none is
        // given.
        if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") == null)
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4569");
    }

    S3Wrapper Wrapper()
    {
        // BaseKey ends in a slash so object keys become identity/relative path.
        return new S3Wrapper(Key, Secret, Region) { BucketName = Bucket, IdentityEmail = id, BaseKey = id + "/" };
    }

    /// <summary>
    /// A file under the sync folder, named the product's way with backslashes (MONO_IOMAP maps them).
    /// </summary>
    string LocalFile(string relative, string text)
    {
        string path = local + "\\" + id + "\\" + relative.Replace("/", "\\");
        // The folder is created from a forward-slash copy of the path.
        Directory.CreateDirectory(Path.GetDirectoryName(path.Replace("\\", "/")));
        File.WriteAllText(path, text);
        // A fixed UTC write time lets later asserts compare LastModified and getObject's timestamp
        // exactly.
        File.SetLastWriteTimeUtc(path, new DateTime(2026, 5, 1, 8, 0, 0, DateTimeKind.Utc));
        return path;
    }

    [Fact]
    public void CredentialsAndBucketAreChecked()
    {
        Assert.Equal("", S3Wrapper.fnCheckIfAWSIsValid(Key, Secret, Bucket, Region));
        // A valid bucket gives an empty string, and any failure gives a non-empty message.
        Assert.NotEqual("", S3Wrapper.fnCheckIfAWSIsValid(Key, Secret, "no-such-bucket", Region));
    }

    [Fact]
    public void FolderIsUploadedListedAndShownForTheWeb()
    {
        S3Wrapper s3 = Wrapper();
        Assert.True(s3.addEntry(LocalFile("MyFolder/a.txt", "hello"), local));
        Assert.True(s3.addEntries(new List<string> { LocalFile("MyFolder/b.txt", "world!"), LocalFile("MyFolder/sub/c.txt", "c") }, local + "\\" + id, new List<string>()));

        long used = 0;
        // Passing null lists every entry. used totals the object sizes: five bytes for "hello",
        // six for "world!" and one for "c" give 12.
        Dictionary<string, QuatefenEntry> entries = s3.getEntries(null, ref used);
        Assert.Equal(3, entries.Count);
        QuatefenEntry a = entries[id + "/MyFolder/a.txt"];
        Assert.Equal(5, a.Size);
        // The MD5 value is the quoted hex MD5 of the five-byte text, as S3 returns it.
        Assert.Equal("\"5d41402abc4b2a76b9719d911017c592\"", a.MD5);
        Assert.Equal(new DateTime(2026, 5, 1, 8, 0, 0, DateTimeKind.Utc), a.LastModified);
        Assert.Equal(12, used);
        // Passing the previous listing back marks unchanged objects as not updated.
        Assert.False(s3.getEntries(entries, ref used)[id + "/MyFolder/a.txt"].Updated);

        string error;
        Assert.Equal(3, S3Wrapper.fnGetMyFolderDetails(id + "/MyFolder/", Bucket, Key, Secret, Region, out error).Count);
        // At the identity root the single item is MyFolder, flagged as having a subfolder.
        Assert.True(Assert.Single(S3Wrapper.fnGetMyFolderDetails(id + "/", Bucket, Key, Secret, Region, out error)).ContainsSubFolder);
        Assert.Contains(id + "/MyFolder/b.txt", S3Wrapper.getEntriesForWeb(id + "/MyFolder/", Bucket, Key, Secret, Region).Keys);
    }

    [Fact]
    public void ObjectsAreDownloadedInspectedDeletedAndRenamed()
    {
        S3Wrapper s3 = Wrapper();
        string path = LocalFile("MyFolder/doc.txt", "document text");
        s3.addEntry(path, local);
        string key = id + "/MyFolder/doc.txt", copy = local + "\\copy.txt";

        // getObject writes the copy and returns the object's last write time as a UTC file time
        // string.
        Assert.Equal(new DateTime(2026, 5, 1, 8, 0, 0, DateTimeKind.Utc).ToFileTimeUtc().ToString(), s3.getObject(path, local, copy));
        Assert.Equal("document text", File.ReadAllText(copy));
        using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim())
        {
            string completedKey = null;
            // The DownloadComplete handler receives a transferComplete carrying the object key;
            // the event lets the test wait for the async download.
            s3.DownloadComplete = (sender, e) => { completedKey = ((transferComplete)e).strKey; done.Set(); };
            s3.getObjectAsync(path, local, local + "\\async.txt");
            Assert.True(done.Wait(10000));
            Assert.Equal(key, completedKey);
            Assert.Equal("document text", File.ReadAllText(local + "\\async.txt"));
        }
        Assert.Equal("document text", s3.getObjectAsString(key));
        Assert.Equal("document text", System.Text.Encoding.UTF8.GetString(s3.getObjectAsByteArray(key)));
        string md5 = "", stamp = "";
        // getMD5 returns 0 and fills in the quoted hex MD5, the same form as the listing's MD5.
        Assert.Equal(0, s3.getMD5(key, ref md5));
        Assert.Equal("\"" + string.Concat(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("document text")).Select(b => b.ToString("x2"))) + "\"", md5);
        Assert.Equal(0, s3.checkKey(key, ref stamp));

        Assert.True(s3.updateWithString(id + "/~lm", "marker"));
        Assert.Equal("marker", s3.getObjectAsString(id + "/~lm"));
        Assert.True(S3Wrapper.fnRenameEntry(key, id + "/MyFolder/renamed.txt", Bucket, Key, Secret, Region));
        Assert.Equal("document text", s3.getObjectAsString(id + "/MyFolder/renamed.txt"));
        // After the rename the old key reads back as an empty string.
        Assert.Equal("", s3.getObjectAsString(key));

        s3.deleteEntry(id + "/~lm");
        // Deleting the ~lm marker key leaves it in place, and it still reads back.
        Assert.Equal("marker", s3.getObjectAsString(id + "/~lm"));
        Assert.True(s3.deleteEntry(id + "/MyFolder/renamed.txt"));
        Assert.Equal("", s3.getObjectAsString(id + "/MyFolder/renamed.txt"));
        // Only key + ".bak" now exists, so the MD5 lookup below still returns 0 but leaves md5
        // empty: a key that merely starts with the name does not match.
        Assert.True(s3.updateWithString(key + ".bak", "backup"));
        md5 = "";
        Assert.Equal(0, s3.getMD5(key, ref md5));
        Assert.Equal("", md5);
    }

    [Fact]
    public void ShareRecordsAreListedReadAndAccepted()
    {
        S3Wrapper s3 = Wrapper();
        SharedInfo share = new SharedInfo { FilePathOnServer = "owner@corp.com/MyFolder/plan.txt", LastModified = "132000000000000000", Owner = "owner@corp.com",
            SharedFor = id, FileName = "plan.txt", OriginalFileName = "plan.txt", Size = 4, DownloadStatus = "False" };
        // The owner is passed in mixed case, but the identities below come back in lower case.
        Assert.True(s3.addSharedEntry(id, "Owner@corp.com", share, "plan.txt"));

        // The identity is given in upper case with a trailing comma, so matching must be
        // case-insensitive.
        Assert.Equal(new List<string> { "owner@corp.com" }, S3Wrapper.fnGetIdentitiesWhoAreSharingWithMe(id.ToUpper() + ",", Bucket, Key, Secret, Region));
        SharedInfo record = Assert.Single(S3Wrapper.fnGetSharedFolderDetails(id.ToUpper(), Path.Combine(local, "shares"), Bucket, Key, Secret, Region));
        Assert.Equal("owner@corp.com/MyFolder/plan.txt", record.FilePathOnServer);

        record.DownloadStatus = "True";
        // The accepted flag is written back to the stored record, which the lowercase lookup then
        // shows as True.
        Assert.True(S3Wrapper.fnUpdateAcceptSharedFile(record, Bucket, Key, Secret, Region));
        Assert.Equal("True", Assert.Single(S3Wrapper.fnGetSharedFolderDetails(id, Path.Combine(local, "shares"), Bucket, Key, Secret, Region)).DownloadStatus);
    }

    [Fact]
    public void SecureMailObjectsGoUnderTheSendersEmailsFolder()
    {
        string gxk = Path.Combine(local, "mail-1.gxk");
        File.WriteAllText(gxk, "gxk bytes");
        bool offline = true;
        // The upload uses the identity in upper case, but the object lands under the lowercase
        // prefix, and a successful upload clears the offline flag.
        Assert.True(S3Wrapper.uploadGXKToAWS(gxk, id.ToUpper(), Key, Secret, Region, Bucket, ref offline));
        Assert.False(offline);
        Assert.Equal("gxk bytes", Wrapper().getObjectAsString(id + "/Emails/mail-1.gxk"));
        Assert.Contains(S3Wrapper.getEmailsFolders("", Bucket, Key, Secret, Region).Keys, k => k.StartsWith(id));
    }
}
