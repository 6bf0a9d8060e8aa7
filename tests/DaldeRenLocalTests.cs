/*
 * Tests the file-based parts of the DaldeRen, KSecure and AuditLibrary code: logging with
 * size-based backups, the KConfigMgr settings file, the client configuration with its encrypted
 * password, XML and string round trips of the record classes, and the saved identity cache. Most
 * files go to fresh folders from TestEnvironment.NewFolder. The share log lives under the
 * application base path, the audit log under the gss folder named in the appliance config, and the
 * identity cache in a place the tests do not choose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AuditLibrary;
using DaldeRen;
using DaldeRen.AmazonS3;
using KSecure;
using SelsaLin.AmazonS3;
using Xunit;

public class DaldeRenLocalTests
{
    [Fact]
    public void LogFileIsWrittenUnderTheAppFolderAndRotates()
    {
        string logs = Path.Combine(Utility.fnGetAppBasePath(), "Logs");
        // The Logs folder is created first, so the test does not depend on fnLogToFile creating
        // it.
        Directory.CreateDirectory(logs);
        CodeBehind.fnLogToFile("share log line", CodeBehind.ERROR, new IOException("io"));
        string log = File.ReadAllText(Path.Combine(logs, "QuatefenShare.log"));
        Assert.Contains("share log line", log);
        Assert.Contains("Error", log);

        string rotating = Path.Combine(TestEnvironment.NewFolder("rotate"), "r.log");
        KEventLogger logger = new KEventLogger(rotating) { FileSizeInKb = 1, NoOfBackups = 2 };
        // Forty lines of 100 characters make at least 4,000 bytes against a 1 KB limit, enough to
        // roll the file over more than once.
        for (int i = 0; i < 40; i++)
            logger.fnLog(new string('x', 100), KEventLogger.INFORMATION);
        // A backup is named by appending Backup1.txt to the full log path, giving
        // r.logBackup1.txt; after rolling over, the live file must stay under 2 KB.
        Assert.True(File.Exists(rotating + "Backup1.txt"));
        Assert.True(new FileInfo(rotating).Length < 2048);
    }

    [Fact]
    public void ConfigFileValuesAreReadAndUpdated()
    {
        string path = Path.Combine(TestEnvironment.NewFolder("kconfig"), "c.xml");
        File.WriteAllText(path, "<quatefen_config><general><port>25</port><on>true</on><name>n</name></general></quatefen_config>");
        KConfigMgr config = new KConfigMgr(path);
        Assert.Equal(25, config.fnGetIntValue("general", "port"));
        Assert.True(config.fnGetBooleanValue("general", "on"));
        Assert.True(config.fnSetValue("m", "general", "name"));
        // Setting a key in a section that does not exist yet succeeds; the reread below shows that
        // fnUpdate wrote both changes to disk.
        Assert.True(config.fnSetValue("x", "extra", "key"));
        config.fnUpdate();
        KConfigMgr reread = new KConfigMgr(path);
        Assert.Equal("m", reread.fnGetStringValue("general", "name"));
        Assert.Equal("x", reread.fnGetStringValue("extra", "key"));
        // A missing key gives -1 from fnGetIntValue.
        Assert.Equal(-1, reread.fnGetIntValue("general", "missing"));
    }

    [Fact]
    public void ClientConfigurationIsWrittenWithAnEncryptedPasswordAndReadBack()
    {
        string path = Path.Combine(TestEnvironment.NewFolder("client-config"), "quatefen.xml");
        ConfigurationDetails details = new ConfigurationDetails { quatefenloginid = "ann@corp.com", quatefenpassword = "pw", quatefensharefolderroot = "/tmp/share", defaultidentity = "ann@corp.com", editFolder = "/tmp/edit" };
        Assert.True(Configuration.fnWriteConfigurationDetails(details, path));
        // The password is stored transformed, so its plain value never appears as element text,
        // yet fnIsQuatefenConfigured returns it decoded.
        Assert.DoesNotContain(">pw<", File.ReadAllText(path));
        ConfigurationDetails read;
        Assert.True(Configuration.fnIsQuatefenConfigured(out read, path));
        Assert.Equal(new[] { "ann@corp.com", "pw", "/tmp/edit" }, new[] { read.quatefenloginid, read.quatefenpassword, read.editFolder });
        // A path with no file behind it gives false.
        Assert.False(Configuration.fnIsQuatefenConfigured(out read, path + ".missing"));
    }

    [Fact]
    public void RecordsRoundTripThroughTheirXml()
    {
        AuditEntry audit = new AuditEntry { Owner = "ann@corp.com", LoggedinUser = "ann@corp.com", Action = "Share", Details = "a & b", AuditDateTime = new DateTime(2026, 4, 1, 9, 0, 0) };
        AuditEntry copy = new AuditEntry();
        // Details contains an ampersand, so the round trip also checks XML escaping.
        Assert.True(copy.setXML(audit.getXML()));
        Assert.Equal("a & b", copy.Details);

        string gss = TestEnvironment.NewFolder("audit-entry-gss");
        // The appliance config points the gss folder at a fresh folder; the LOG command must then
        // write an audit file there whose name is built from the entry's date.
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + gss + "</gssfolderpath></gss>");
        Assert.Contains("<result>true</result>", new Audit().fnExecuteCommand("LOG", audit.getParametersXML()));
        Assert.Equal("Share", Assert.Single(AuditLogV1Service.fnReadLogToList(Path.Combine(gss, "audit", "2026_04_01_V1.audit"))).strAction);

        GroupInfo group = new GroupInfo { GroupName = "sales", FolderName = "Sales", GroupMembers = new List<string> { "a@corp.com", "b@corp.com" } };
        GroupInfo groupCopy = new GroupInfo();
        groupCopy.setXML(group.getXML());
        Assert.Equal(group.GroupMembers, groupCopy.GroupMembers);

        SharedInfo share = new SharedInfo { Owner = "ann@corp.com", FilePathOnServer = "ann/a.txt", LastModified = "1", SharedFor = "", FileName = "a.txt", OriginalFileName = "a.txt", Size = 3, DownloadStatus = "", IsSharedGroupKey = true };
        SharedInfo shareCopy = new SharedInfo();
        Assert.True(shareCopy.setString(share.getString()));
        // Empty strings and the boolean flag must survive the getString and setString round trip.
        Assert.Equal(new object[] { "a.txt", "", true }, new object[] { shareCopy.FileName, shareCopy.DownloadStatus, shareCopy.IsSharedGroupKey });

        QuatefenEntry entry = new QuatefenEntry { EntryKey = "ann/MyFolder/a.txt", LastModified = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc), Size = 12, MD5 = "abc", ServerTimeStamp = new DateTime(2026, 4, 2) };
        QuatefenEntry entryCopy = new QuatefenEntry();
        entryCopy.setXML(entry.getXML());
        // LastModified is compared after ToUniversalTime because the copy may come back in local
        // time; Size is boxed as a long, hence 12L.
        Assert.Equal(new object[] { entry.EntryKey, entry.LastModified, 12L, "abc" }, new object[] { entryCopy.EntryKey, entryCopy.LastModified.ToUniversalTime(), entryCopy.Size, entryCopy.MD5 });
        // A key ending in a slash reads back as a folder.
        entryCopy.setXML(new QuatefenEntry { EntryKey = "ann/MyFolder/" }.getXML());
        Assert.True(entryCopy.IsFolder);
    }

    [Fact]
    public void SettingsAndTheIdentityCacheRoundTrip()
    {
        string[] keys = TestEnvironment.NewKeyPair();
        QuatefenSettings settings = new QuatefenSettings { EmailId = "ann@corp.com", Username = "ann", Password = "pw", UserPass = "pw", Keys = Symm.Encrypt(keys[0], "pw") };
        settings.fnAddOldKey(Symm.Encrypt("old", "pw"));
        // Keys is set to the private key encrypted with pw, and with UserPass also pw it reads
        // back as the plain key; adding an old key leaves it unchanged.
        Assert.Equal(keys[0], settings.Keys);

        QuatefenSettings copy = new QuatefenSettings { UserPass = "pw" };
        // The copy is given UserPass pw before fnSetData, and must come back with the same plain
        // values and exactly one old key.
        copy.fnSetData(settings.fnGetData());
        Assert.Equal(new[] { "ann@corp.com", "ann", "pw", keys[0] }, new[] { copy.EmailId, copy.Username, copy.Password, copy.Keys });
        Assert.Equal(1, copy.fnGetOldKeyCount());

        QuatefenLogin login = new QuatefenLogin();
        login.dictQuatefenIdentityContainers["ann@corp.com"] = new QuatefenIdentityContainer { quatefenSettings = settings, listGroups = new List<GroupInfo>() };
        Assert.True(login.fnSaveIdentitiesToDatFile());
        QuatefenLogin reloaded = new QuatefenLogin();
        Assert.True(reloaded.fnLoadIdentitiesFromDatFile("ann", "pw"));
        Assert.Equal(keys[0], reloaded.dictQuatefenIdentityContainers["ann@corp.com"].quatefenSettings.Keys);
        QuatefenLogin other = new QuatefenLogin();
        // Loading for another user leaves a fresh login empty; on a login that already holds the
        // first account, the same call keeps that entry, so a load that matches nothing does not
        // clear what is there.
        other.fnLoadIdentitiesFromDatFile("bob", "pw");
        Assert.Empty(other.dictQuatefenIdentityContainers);
        reloaded.fnLoadIdentitiesFromDatFile("bob", "pw");
        Assert.True(reloaded.dictQuatefenIdentityContainers.ContainsKey("ann@corp.com"));
    }
}
