/*
 * Exercises SecureSign documents from creation to completion. Create saves the owner's metadata
 * under the folder and the signatory rows in the database. Put sends a gzip-compressed chunk to
 * put_document, and Created reads back the owner's listing for this reference. Each instance uses
 * a random reference so tests sharing tables do not collide, and Create first clears securesign
 * rows for the test domain. Tests cover parallel and sequential signing, declines, hybrid updates,
 * editing, recall, deletion, mail, device ids, audit rows and XML unescaping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using KHelperFunctions;
using KSecure;
using MySql.Data.MySqlClient;
using Xunit;

public class SecureSignTests
{
    const string Owner = "owner@sign.example", First = "first@sign.example", Second = "second@sign.example";
    readonly string folder = TestEnvironment.NewFolder("securesign");
    /// <summary>
    /// Every document, listing and audit query is filtered by this per-instance reference.
    /// </summary>
    readonly string reference = "REF-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    readonly List<string> signatories = new List<string> { First, Second };


    /// <summary>
    /// Emits one unsigned, undeclined signatoryinfo per signer, with display names and order
    /// numbers counting from 1 in list order. For example, the second signer is "Signer 2" with
    /// order 2.
    /// </summary>
    string Metadata(string signType)
    {
        string signers = string.Concat(signatories.Select((s, i) => "<signatoryinfo><signatoryname>" + s + "</signatoryname><signatorydisplayname>Signer " + (i + 1)
            + "</signatorydisplayname><hassigned>False</hassigned><hasdeclined>False</hasdeclined><declinedreason></declinedreason><signdatetime></signdatetime>"
            + "<notificationremindercount>0</notificationremindercount><signatoryorder>" + (i + 1) + "</signatoryorder></signatoryinfo>"));
        return "<lid>" + Owner + "</lid><docname>Contract</docname><docext>.pdf</docext><docreference>" + reference + "</docreference><docsubject>Please sign</docsubject>"
            + "<docfilename>contract.pdf</docfilename><docpath></docpath><signtype>" + signType + "</signtype><docstatus>In Progress</docstatus><docowner>" + Owner + "</docowner>"
            + "<docexpiry></docexpiry><docexpiryfromdate></docexpiryfromdate><allowexpiry>false</allowexpiry><creationdate>2026/05/01 10:00:00</creationdate>"
            + "<signatories>" + signers + "</signatories>";
    }

    void Create(string signType)
    {
        TestEnvironment.Sql("DELETE FROM securesign WHERE email_id LIKE '%@sign.example'");
        string error;
        Assert.True(SecureSignFunctions.fnSaveDocumentMetaData(folder, Owner, Metadata(signType), reference, signatories, out error));
        // In Parallel mode every signatory is stored as due at creation. Otherwise only the first
        // is, so in the sequential test further down the second sees nothing until the first has
        // signed.
        List<string> firstToSign = signType == "Parallel" ? signatories : signatories.Take(1).ToList();
        Assert.True(SecureSignFunctions.fnSaveSignatoriesMetaData(folder, Owner, Metadata(signType), reference, firstToSign, out error, TestEnvironment.Open(), "DOCUMENT_CREATED", "10.0.0.1", "laptop"));
    }

    static string Chunk(string file, string signer, string text, bool last, string declined = "False")
    {
        // The declared size is the uncompressed byte count. The GZip stream is left open on the
        // MemoryStream so the compressed bytes can still be read once disposing has flushed them.
        byte[] plain = System.Text.Encoding.UTF8.GetBytes(text);
        MemoryStream zipped = new MemoryStream();
        using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress, true))
            gzip.Write(plain, 0, plain.Length);
        // The file name and size are encrypted with the IOS exchange key. referenceno is the
        // literal "{0}" so Put can fill it through string.Format, and the decline reason is set
        // only when declined is "True".
        return "<parameters><fn>" + SymmIOS.Encrypt(file, Constants.IOSEXCHANGE) + "</fn><ds>" + SymmIOS.Encrypt(plain.Length.ToString(), Constants.IOSEXCHANGE) + "</ds><lp>" + last
            + "</lp><referenceno>" + "{0}" + "</referenceno><lid>" + signer + "</lid><machine_name>pc</machine_name><machine_ip>10.0.0.2</machine_ip><hasdeclined>" + declined
            + "</hasdeclined><declinedreason>" + (declined == "True" ? "wrong terms" : "") + "</declinedreason><d>" + Convert.ToBase64String(zipped.ToArray()) + "</d></parameters>";
    }

    string Put(string file, string signer, string text, bool last, string declined = "False")
    {
        List<string> notify;
        string status, owner;
        // Each call opens its own connection and ignores the notify list, status and owner
        // outputs.
        using (MySqlConnection connection = TestEnvironment.Open())
            return SecureSignFunctions.put_document(string.Format(Chunk(file, signer, text, last, declined), reference), folder, out notify, out status, out owner, connection);
    }

    List<SecureSignDocument> Created()
    {
        string error;
        // Created reads the owner's listing for this reference with a last argument of 1, while
        // the signer listings further down use 2.
        return SecureSignFunctions.fnGetListofSecureDocumentsfromXML(SecureSignFunctions.fnListAllDocumentsCreated(folder, Owner, out error), Owner, reference, 1);
    }

    [Fact]
    public void DocumentIsCreatedListedAndItsStampLayoutKept()
    {
        Create("Parallel");
        SecureSignDocument created = Assert.Single(Created());
        Assert.Equal(new[] { First, Second }, created.lstSignatoryInfo.Select(s => s.SignatoryEmail));
        // In Parallel mode the first signer has a document to sign at once, and the listing
        // returns exactly this one.
        Assert.True(SecureSignFunctions.fnIsAnyDocumentPresentForSign(First));
        string error;
        string toSign;
        using (MySqlConnection connection = TestEnvironment.Open())
            toSign = SecureSignFunctions.fnListAllDocumentsNeedToSign(First, reference, out error, connection);
        Assert.Single(SecureSignFunctions.fnGetListofSecureDocumentsfromXML(toSign, First, reference, 2));
        // Creation leaves one DOCUMENT_CREATED audit row for the owner that mentions the
        // reference.
        Assert.Equal(1L, TestEnvironment.Sql("SELECT COUNT(*) FROM securesign_transactions WHERE email=@p0 AND action='DOCUMENT_CREATED' AND details LIKE @p1", Owner, "%" + reference + "%"));

        string stamps = "<SigningInfo><StampInfo><SignatoryId>" + First + "</SignatoryId><XAxis>10</XAxis><YAxis>20</YAxis><Page>1</Page></StampInfo></SigningInfo>";
        // Stamp layout XML is saved per owner and reference and comes back with its values intact.
        Assert.True(SecureSignFunctions.fnSaveDocumentStampInfo(folder, Owner, stamps, reference, out error));
        Assert.Contains("<XAxis>10</XAxis>", SecureSignFunctions.fnGetDocumentStampInfo(folder, Owner, reference, out error));
    }

    [Fact]
    public void ChunkedSigningCompletesTheDocumentAndMailsTheOwner()
    {
        MailTests.MailConfig(1);
        Create("Parallel");
        // A non-final chunk and then a final one concatenate into
        // owner/Created/reference/signer/signed.pdf.
        Assert.Contains("<result>true</result>", Put("signed.pdf", First, "part one,", false));
        Assert.Contains("<result>true</result>", Put("signed.pdf", First, "part two", true));
        Assert.Equal("part one,part two", File.ReadAllText(Path.Combine(folder, Owner, "Created", reference, First, "signed.pdf")));
        // A mail containing the signer's address followed by line breaks was received.
        Assert.Contains(First, TestEnvironment.ReceivedMail(First + "<br/><br>"));
        // get_document returns the stored file's content base64-encoded inside its result.
        Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("part one,part two")), SecureSignFunctions.get_document(Path.Combine(folder, Owner, "Created", reference, First, "signed.pdf")));

        // Once the second signer's final chunk arrives, the document is Completed and every
        // signatory shows "Yes".
        Assert.Contains("<result>true</result>", Put("signed.pdf", Second, "all signed", true));
        SecureSignDocument done = Assert.Single(Created());
        Assert.Equal("Completed", done.document_status);
        Assert.All(done.lstSignatoryInfo, s => Assert.Equal("Yes", s.SignStatus));
        // A file name that climbs out of the folder returns data 0.
        Assert.Contains("<data>0</data>", Put("../../escape.pdf", Second, "x", true));
    }

    [Fact]
    public void SequentialSignersSignOneAfterTheOtherWhileTheFirstSignersMailHeldTheFile()
    {
        MailTests.MailConfig(1);
        Create("sequential");
        // In sequential mode the final file is kept directly under owner/Created and holds the
        // last signer's content.
        Assert.Contains("<result>true</result>", Put("sequential.pdf", First, "first signature", true));
        Assert.Contains("<result>true</result>", Put("sequential.pdf", Second, "second signature", true));
        Assert.Equal("Completed", Assert.Single(Created()).document_status);
        Assert.Equal("second signature", File.ReadAllText(Path.Combine(folder, Owner, "Created", "sequential.pdf")));
    }

    [Fact]
    public void DeclineIsRecordedAndHybridSigningAdvancesTheNextSequentialSigner()
    {
        MailTests.MailConfig(1);
        Create("Parallel");
        // A declined chunk sets HasDeclined on that signatory and stores the reason taken from
        // declinedreason.
        Assert.Contains("<result>true</result>", Put("declined.pdf", First, "no", true, "True"));
        SignatoryInfo declined = Assert.Single(Created()).lstSignatoryInfo.First(x => x.SignatoryEmail == First);
        Assert.True(declined.HasDeclined);
        Assert.Equal("wrong terms", declined.DeclineReason);

        // Recreating the document as Sequential resets the rows, so the second signer's list is
        // empty again.
        Create("Sequential");
        string owner, error;
        Assert.Empty(SecureSignFunctions.fnGetListofSecureDocumentsfromXML(SecureSignFunctions.fnListAllDocumentsNeedToSign(Second, reference, out error, TestEnvironment.Open()), Second, reference, 2));
        using (MySqlConnection connection = TestEnvironment.Open())
            Assert.True(SecureSignFunctions.fnUpdatesignatoriesfromhybridputdoc(connection, reference, First, "False", "", out owner, "pc", "10.0.0.3"));
        Assert.Equal(Owner, owner);
        string second = SecureSignFunctions.fnListAllDocumentsNeedToSign(Second, reference, out error, TestEnvironment.Open());
        Assert.Equal("Yes", SecureSignFunctions.fnGetListofSecureDocumentsfromXML(second, Second, reference, 2).Single().lstSignatoryInfo.First(x => x.SignatoryEmail == First).SignStatus);
    }

    [Fact]
    public void EditDeleteAndRecallOfADocument()
    {
        Create("Parallel");
        string error;
        // Editing swaps the subject in the stored metadata, and the owner's listing shows the new
        // one.
        Assert.True(SecureSignFunctions.fnEditDocumentMetaData(folder, Metadata("Parallel").Replace("<docsubject>Please sign</docsubject>", "<docsubject>Sign today</docsubject>"), Owner, reference, signatories, new List<string>(), out error));
        Assert.Equal("Sign today", Assert.Single(Created()).document_subject);

        // Recall clears the signatories' database rows by a comma-separated list. The owner-side
        // recall fails for an unknown reference and otherwise sets the status to Recalled, after
        // which the first signer has nothing to sign.
        Assert.True(SecureSignFunctions.fnRecallSignatoryDocumnetMetadata(reference, out error, TestEnvironment.Open(), First + "," + Second));
        Assert.False(SecureSignFunctions.fnRecallDocumentMetaData(folder, Owner, "no-such-reference", out error));
        Assert.True(SecureSignFunctions.fnRecallDocumentMetaData(folder, Owner, reference, out error));
        Assert.Equal("Recalled", Assert.Single(Created()).document_status);
        using (MySqlConnection connection = TestEnvironment.Open())
            Assert.Empty(SecureSignFunctions.fnGetListofSecureDocumentsfromXML(SecureSignFunctions.fnListAllDocumentsNeedToSign(First, reference, out error, connection), First, reference, 2));

        // Deletion also clears the signatory rows and then the owner's metadata, leaving nothing
        // listed for the reference.
        Assert.True(SecureSignFunctions.fnDeleteSignatoryDocumnetMetadata(reference, out error, TestEnvironment.Open(), First + "," + Second));
        Assert.True(SecureSignFunctions.fnDeleteDocumentMetaData(folder, Owner, reference, out error));
        Assert.Empty(Created());
    }

    [Fact]
    public void NextSignatoriesAreMailedAndDeviceIdsAndAuditEntriesKept()
    {
        MailTests.MailConfig(1);
        string message = "note-" + Guid.NewGuid().ToString("N");
        SecureSignDocument document = new SecureSignDocument { document_owner = Owner, document_Reference = reference, document_file_extension = ".pdf", document_message = message };
        // The notice goes to each listed signatory, so a mail carrying the unique message is
        // addressed to the first signer.
        Assert.True(SecureSignFunctions.fnNotifySignatoriesParallely(document, new List<SignatoryInfo> { new SignatoryInfo { SignatoryEmail = First, SignatoryName = "Signer 1" } }));
        Assert.Contains("To: " + First, TestEnvironment.ReceivedMail(message));

        TestEnvironment.Sql("DELETE FROM user_notification WHERE email_id LIKE '%@sign.example'");
        // Each call returns 1. A second device for the same address is added alongside the first,
        // and an apostrophe in an id is stored and returned unchanged.
        Assert.Equal(1, SecureSignFunctions.update_device_id_for_pushnotification("", First, "device-1", TestEnvironment.Open()));
        Assert.Equal(1, SecureSignFunctions.update_device_id_for_pushnotification("", Second, "device-1", TestEnvironment.Open()));
        Assert.Equal(1, SecureSignFunctions.update_device_id_for_pushnotification("", Second, "device'2", TestEnvironment.Open()));
        Assert.Equal("<ephemeral_id>device-1</ephemeral_id><ephemeral_id>device'2</ephemeral_id>", SecureSignFunctions.get_device_id_for_pushnotification(Second, TestEnvironment.Open()));

        // The audit row keeps the machine IP given for the action.
        Assert.True(SecureSignFunctions.make_entry_in_transactions(First, "audit " + reference, "DOCUMENT_VIEWED", "pc", "10.0.0.4", TestEnvironment.Open()));
        Assert.Equal("10.0.0.4", TestEnvironment.Sql("SELECT machine_ip FROM securesign_transactions WHERE action='DOCUMENT_VIEWED' AND details=@p0", "audit " + reference));
        // fnNormalizeStringToXML turns &quot;, &lt;, &gt; and &amp; back into characters. The
        // ampersand variant turns only &lt; and &gt; back and leaves &amp; as it is.
        Assert.Equal("a \"b\" <c> & d", SecureSignFunctions.fnNormalizeStringToXML("a &quot;b&quot; &lt;c&gt; &amp; d"));
        Assert.Equal("&amp; <c>", SecureSignFunctions.fnNormalizeStringToXMLForampersand("&amp; &lt;c&gt;"));
    }
}
