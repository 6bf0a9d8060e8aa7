/*
 * Drives the mailbox manager through writes and reads of GWA entries. Messages go in through
 * writeGWAEntry or its hybrid-check and S3 variants, then come back through the inbox, sent-items,
 * GDPR and statistics readers. xUnit constructs the class once per fact, so each test gets its own
 * folder from TestEnvironment.NewFolder and its own Mailbox from the field initialisers. Only the
 * MySQL tables and the S3 bucket are shared between tests, so tests that use them clear or
 * randomise their own rows and keys first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GXK;
using MailboxManager;
using MySql.Data.MySqlClient;
using SelsaLin.AmazonS3;
using Xunit;
using Mailbox = MailboxManager.MailboxManager;

public class MailboxTests
{
    /// <summary>
    /// Every mailbox call in a test takes this folder as its root, so entries written in one test
    /// are not seen by another.
    /// </summary>
    readonly string data = TestEnvironment.NewFolder("mailbox");
    readonly Mailbox mailbox = new Mailbox();

    /// <summary>
    /// The subject and path come from the id, so id g1 gives "Subject g1" and "old/path/g1". The
    /// minute argument sets the creation time, which lets a test control inbox order. Type "cloud"
    /// is the case in which the write replaces the path.
    /// </summary>
    static GWAEntry Entry(string gxkid, string from, string to, int minute)
    {
        return new GWAEntry { From = from, Recipients = to, gxkid = gxkid, Subject = "Subject " + gxkid, DateCreated = new DateTime(2026, 6, 1, 9, minute, 0), strPath = "old/path/" + gxkid, strType = "cloud" };
    }


    [Fact]
    public void MessageIsDeliveredToTheSentAndInboxFoldersOnceAndReadNewestFirst()
    {
        // g1 is written a second time two lines below, yet the sent items hold only g1 and g2, so
        // a repeated id is not stored twice.
        Assert.True(mailbox.writeGWAEntry(Entry("g1", "ann@corp.com", "bob@corp.com; cat@corp.com", 1), data));
        Assert.True(mailbox.writeGWAEntry(Entry("g2", "ann@corp.com", "bob@corp.com", 2), data));
        Assert.True(mailbox.writeGWAEntry(Entry("g1", "ann@corp.com", "bob@corp.com; cat@corp.com", 1), data));

        // Sent items are sorted here because the test does not fix their order, unlike the inbox
        // order checked below.
        Assert.Equal(new[] { "g1", "g2" }, mailbox.readSentItems("ann@corp.com", data).Select(e => e.gxkid).OrderBy(g => g));
        List<GWAEntry> inbox = mailbox.readInbox("bob@corp.com", data);
        // The inbox comes back newest first: g2 (minute 2) comes before g1 (minute 1).
        Assert.Equal(new[] { "g2", "g1" }, inbox.Select(e => e.gxkid));
        // For a cloud entry the stored path is rebuilt as sender/Emails/id.gxk, replacing the
        // given "old/path/g1".
        Assert.Equal("ann@corp.com/Emails/g1.gxk", inbox[1].strPath);
        // The "; " separated recipient list still delivers g1 to the second recipient, and that
        // recipient gets only g1.
        Assert.Single(mailbox.readInbox("cat@corp.com", data));
        // An address with no mail gives an empty list rather than an exception, and the assertion
        // after it expects strError to be left non-empty.
        Assert.Empty(mailbox.readInbox("nobody@corp.com", data));
        Assert.NotEqual("", mailbox.strError);

        // Type "local" makes the write keep the caller's path verbatim, ampersand included, as the
        // read-back below shows.
        GWAEntry local = Entry("g3", "ann@corp.com", "bob@corp.com", 3);
        local.strType = "local";
        local.strPath = "R&D/g3.gxk";
        Assert.True(mailbox.writeGWAEntry(local, data));
        Assert.Equal("R&D/g3.gxk", mailbox.readInbox("bob@corp.com", data).Single(e => e.gxkid == "g3").strPath);
    }

    [Fact]
    public void HybridDomainsAreQueuedAndOthersDeliveredLocally()
    {
        // Deletes, then re-inserts, the rows that make hyb.example a domain of a user flagged
        // ishybrid with an onsite URL. Deleting first lets the test rerun without duplicate keys.
        TestEnvironment.Sql("DELETE FROM domains WHERE domain='hyb.example'; DELETE FROM user_master WHERE user_master_id=6001; DELETE FROM onsite_configuration WHERE user_master_id=6001; DELETE FROM domain_uploads WHERE domain='hyb.example';"
            + "INSERT INTO user_master (user_master_id, loginid, ishybrid) VALUES (6001, 'admin@hyb.example', 1); INSERT INTO domains (user_master_id, domain, deleted) VALUES (6001, 'hyb.example', 0);"
            + "INSERT INTO onsite_configuration VALUES (6001, 'https://hybrid.hyb.example/')");
        // Mail and main databases are separate parameters, so two connections are opened even
        // though both point at the test database.
        using (MySqlConnection mailDb = TestEnvironment.Open())
        using (MySqlConnection mainDb = TestEnvironment.Open())
            Assert.True(mailbox.writeGWAEntryWithHybridCheck(Entry("h1", "ann@corp.com", "dan@hyb.example;bob@corp.com", 3), data, mailDb, mainDb));
        // Only the local recipient gets an inbox copy. The hybrid-domain recipient gets none, and
        // instead gets a pending domain_uploads row (status 0) carrying the onsite URL.
        Assert.Single(mailbox.readInbox("bob@corp.com", data));
        Assert.Empty(mailbox.readInbox("dan@hyb.example", data));
        Assert.Equal("https://hybrid.hyb.example/", TestEnvironment.Sql("SELECT hybrid_point_url FROM domain_uploads WHERE domain='hyb.example' AND email='dan@hyb.example' AND status=0"));
    }

    [Fact]
    public void MailGXKIsImportedFromS3()
    {
        // Points the S3 client at a local endpoint unless the environment already names one.
        if (Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") == null)
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4569");
        string[] keys = TestEnvironment.NewKeyPair();
        // Builds a secure-mail GXK with an owner and one recipient. A return of 0 from
        // fnSecureBuffer is treated as success and fills OutputData for the upload.
        GXKFile gxk = new GXKFile { InputData = new byte[] { 1, 2, 3 } };
        gxk.fnAddUser(new QuatefenUser { EmailId = "eve@corp.com", AsymmKey = keys[1], Owner = true });
        gxk.fnAddUser(new QuatefenUser { EmailId = "fay@corp.com", AsymmKey = keys[1] });
        gxk.fnAddDocument(new SecuredDocument { Name = "Quarterly figures", Type = GXKFILETYPE.SECUREMAIL });
        Assert.Equal(0, gxk.fnSecureBuffer());
        // A random 8-hex-character id keeps reruns from colliding in the shared bucket.
        string id = "m" + Guid.NewGuid().ToString("N").Substring(0, 8), file = Path.Combine(data, id + ".gxk");
        File.WriteAllBytes(file, gxk.OutputData);
        bool offline = false;
        // offline is passed by ref, and its value afterwards is not checked.
        Assert.True(S3Wrapper.uploadGXKToAWS(file, "eve@corp.com", "S3RVER", "S3RVER", "EUWest1", "quatefen-test", ref offline));

        // The key is the sender's address, then Emails, then the file name. download.gxk is a
        // scratch path for the fetched object.
        using (MySqlConnection mailDb = TestEnvironment.Open())
        using (MySqlConnection mainDb = TestEnvironment.Open())
            Assert.True(mailbox.writeGWAEntryFromS3("eve@corp.com/Emails/" + id + ".gxk", "S3RVER", "S3RVER", "quatefen-test", "EUWest1", Path.Combine(data, "download.gxk"), DateTime.UtcNow, data, mailDb, mainDb));
        GWAEntry received = mailbox.readInbox("fay@corp.com", data).Single(e => e.gxkid == id);
        // Sender, subject and recipients are taken from the GXK. The subject is the document name,
        // and the recipients are every user joined by ";" with no space, owner first.
        Assert.Equal(new[] { "eve@corp.com", "Quarterly figures", "eve@corp.com;fay@corp.com" }, new[] { received.From, received.Subject, received.Recipients });
        // The scratch download is gone after the import.
        Assert.False(File.Exists(Path.Combine(data, "download.gxk")));
    }

    [Fact]
    public void ReadFlagsCountersRemoveAndRevoke()
    {
        mailbox.writeGWAEntry(Entry("r1", "ann@corp.com", "bob@corp.com", 1), data);
        mailbox.writeGWAEntry(Entry("r2", "ann@corp.com", "bob@corp.com", 2), data);
        Statistics before = mailbox.fnGetStatistics("bob@corp.com", data);
        // Two fresh messages count as two in total and two new.
        Assert.Equal(new[] { 2, 2 }, new[] { before.nTotalInboxEmails, before.nNewInboxEmails });

        // Marking r1 read lowers the new count to 1 and sets bRead. Marking it unread brings the
        // count back to 2.
        mailbox.fnSetEmailRead("bob@corp.com", data, "r1");
        Assert.Equal(1, mailbox.fnGetStatistics("bob@corp.com", data).nNewInboxEmails);
        Assert.True(mailbox.readInbox("bob@corp.com", data).Single(e => e.gxkid == "r1").bRead);
        mailbox.fnSetEmailUnRead("bob@corp.com", data, "r1");
        Assert.Equal(2, mailbox.fnGetStatistics("bob@corp.com", data).nNewInboxEmails);
        // Notified ids show up in the statistics' lstNotifiedGXK.
        mailbox.fnSetEmailNotified("bob@corp.com", data, "r2");
        Assert.Contains("r2", mailbox.fnGetStatistics("bob@corp.com", data).lstNotifiedGXK);

        // Revoking keeps the sender's copy but flags it bRevoked.
        Assert.True(mailbox.revokeItem("ann@corp.com", data, "r2"));
        Assert.True(mailbox.readSentItems("ann@corp.com", data).Single(e => e.gxkid == "r2").bRevoked);
        // The folder name "INBOX" or "SENTITEMS" picks which copy is removed. Each removal touches
        // only that user's folder, so r2 remains in both.
        Assert.True(mailbox.removeItem("bob@corp.com", data, "r1", "INBOX"));
        Assert.Equal(new[] { "r2" }, mailbox.readInbox("bob@corp.com", data).Select(e => e.gxkid));
        Assert.True(mailbox.removeItem("ann@corp.com", data, "r1", "SENTITEMS"));
        Assert.Equal(new[] { "r2" }, mailbox.readSentItems("ann@corp.com", data).Select(e => e.gxkid));
    }

    [Fact]
    public void ContactsGDPRCopiesAndDistributionEntries()
    {
        // The first update is given "Bob@…" and the second "bob@…". The list still holds bob once,
        // in lower case, so addresses are compared and stored lower-cased. The result is
        // single-quoted and comma-joined.
        mailbox.fnUpdateContactsCache("ann@corp.com", data, "Bob@corp.com;cat@corp.com");
        mailbox.fnUpdateContactsCache("ann@corp.com", data, "bob@corp.com");
        Assert.Equal("'bob@corp.com','cat@corp.com'", mailbox.fnGetContactsList("ann@corp.com", data));

        // Two ordinary messages from the GDPR recipient set its sent count to 2. The GDPR copy d1
        // does not raise that count; it is read back only through the GDPR readers.
        Assert.True(mailbox.writeGWAEntry(Entry("s1", "dpo@corp.com", "ann@corp.com", 3), data));
        Assert.True(mailbox.writeGWAEntry(Entry("s2", "dpo@corp.com", "ann@corp.com", 4), data));
        Assert.True(mailbox.writeGWAEntryOnGDPR("ann@corp.com", "dpo@corp.com", Entry("d1", "ann@corp.com", "dpo@corp.com", 5), data));
        Assert.Equal("d1", mailbox.readGDPRItems("dpo@corp.com", data).Single().gxkid);
        Assert.Equal("d1", mailbox.readGDPREmail("dpo@corp.com", data).Single().gxkid);
        Assert.Equal(2, mailbox.fnGetStatistics("dpo@corp.com", data).nTotalSentItemsEmails);

        // Round-trips an ADD entry and checks that the id, the forward-block flag and the validity
        // end date survive.
        ADDEntry add = new ADDEntry { gxkid = "g9", isForwardBlocked = 1, originalOwner = "ann@corp.com", DateCreated = new DateTime(2026, 6, 1), validfrom = new DateTime(2026, 6, 1), validtill = new DateTime(2026, 7, 1) };
        Assert.True(mailbox.writeAddEntry("new@corp.com", add, data));
        ADDEntry read = mailbox.readADDEntry("new@corp.com", data).Single();
        Assert.Equal(new object[] { "g9", 1, new DateTime(2026, 7, 1) }, new object[] { read.gxkid, read.isForwardBlocked, read.validtill });

        // Serialising a list to base64 and back must give an equal list.
        Assert.Equal(new List<string> { "x" }, (List<string>)Mailbox.fnDeSearaliseFromByteArray(Mailbox.fnSeraliseIntoBase64Object(new List<string> { "x" })));
    }
}
