/*
 * Tests for the audit library, covering each place an entry can be written: the appliance's dated
 * audit files, the per-identity GDPR folders, an SQL audit table named in the appliance config,
 * and the cloud table. Each test first rewrites or removes the appliance config through
 * TestEnvironment, which decides where the entry goes. It then reads the entry back through the
 * library's own readers or with direct SQL. The cloud test also checks the compressed, serialized
 * export and the KZip string helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using AuditLibrary;
using KHelperFunctions;
using KSecure;
using MySql.Data.MySqlClient;
using Xunit;

public class AuditTests
{
    static string Gss;

    /// <summary>
    /// Gives each call a new GSS folder and writes the config that points at it; any extra XML in
    /// audit is appended after the gss element.
    /// </summary>
    static void Appliance(string audit = "")
    {
        Gss = TestEnvironment.NewFolder("audit-gss");
        TestEnvironment.WriteApplianceConfig("<gss><gssfolderpath>" + Gss + "</gssfolderpath></gss>" + audit);
    }

    static string Parameters(string fields)
    {
        // The command parameters travel as an inner parameters document that is SymmIOS-encrypted
        // with the exchange key and then wrapped in a plain outer parameters element.
        return "<parameters>" + SymmIOS.Encrypt("<parameters>" + fields + "</parameters>", Constants.IOSEXCHANGE) + "</parameters>";
    }

    [Fact]
    public void LogCommandWritesTheDatedApplianceFileThatReadsBack()
    {
        Appliance();
        // The details are XML-escaped here, so the stored entry must hold the decoded text
        // asserted below.
        string reply = new Audit().fnExecuteCommand("log", Parameters("<LOGGEDINUSER>ann@corp.com</LOGGEDINUSER><ACTION>Login</ACTION><DETAILS>a &amp; b</DETAILS><DATETIME>2026-03-04 10:11:12</DATETIME>"));
        Assert.Equal("<gwp><result>true</result><message></message><data></data></gwp>", reply);

        // The file is named year_month_day_V1.audit from the entry's DATETIME value and sits in an
        // audit subfolder of the GSS folder.
        List<AuditLogV1> entries = AuditLogV1Service.fnReadLogToList(Path.Combine(Gss, "audit", "2026_03_04_V1.audit"));
        Assert.Single(entries);
        Assert.Equal("ann@corp.com", entries[0].strLoggedInUser);
        Assert.Equal("Login", entries[0].strAction);
        Assert.Equal("a & b", entries[0].strDetails);

        // An unrecognised command name still returns a gwp reply, carrying a false result and a
        // return code of -1.
        Assert.Contains("<result>false</result><message>Command not recognised.</message><data><return_code>-1</return_code></data>", new Audit().fnExecuteCommand("DELETE", ""));
    }

    [Fact]
    public void GDPREntryGoesToTheAffectedIdentitysFolderOnlyWhenNotForSQL()
    {
        Appliance();
        // The tenth argument is the affected identity, and the entry file lands under GDPR, then
        // that identity, then audit.
        Assert.True(AuditLog.fnGDPRMakeLogEntry("ann@corp.com", "", "Export", "Portal", "", "", "", "", "", "bob@corp.com", "2026-03-05 08:00:00", false));
        Assert.Single(AuditLogV1Service.fnReadLogToList(Path.Combine(Gss, "GDPR", "bob@corp.com", "audit", "2026_03_05_V1.audit")));
        // The same call with the final SQL flag set, with no audit database configured, is
        // expected to report false.
        Assert.False(AuditLog.fnGDPRMakeLogEntry("ann@corp.com", "", "Export", "Portal", "", "", "", "", "", "bob@corp.com", "2026-03-05 08:00:00", true));
    }

    [Fact]
    public void ApplianceSQLEntriesAreWrittenAndListedByDateAndUser()
    {
        Appliance("<audit><dbconnectionstring>" + SymmIOS.Encrypt(TestEnvironment.ConnectionString, Constants.IOSEXCHANGE) + "</dbconnectionstring><dbservertype>0</dbservertype></audit>");
        // The table is dropped first so the listings see only this test's two rows, and the writes
        // must succeed when the table does not exist beforehand.
        TestEnvironment.Sql("DROP TABLE IF EXISTS quatefen_secure_sign_audit");
        Assert.True(AuditLog.fnMakeLogEntry("ann@corp.com", "", "Sign", "Portal", "", "doc.pdf", "", "", "", "", "2026-03-06 09:00:00", true));
        Assert.True(AuditLog.fnMakeLogEntry("bob@corp.com", "", "Sign", "Portal", "", "doc.pdf", "", "", "", "", "2026-03-06 10:00:00", true));

        // The range starting on the entries' day and ending the next day holds both rows, and an
        // empty user filter means every user.
        List<AuditLogV1> all = AuditLog.fnGetAuditLisingForSecureSign(new DateTime(2026, 3, 6), new DateTime(2026, 3, 7), "");
        Assert.Equal(2, all.Count);
        List<AuditLogV1> ann = AuditLog.fnGetAuditLisingForSecureSign(new DateTime(2026, 3, 6), new DateTime(2026, 3, 7), "ann@corp.com");
        Assert.Equal("doc.pdf", Assert.Single(ann).strSecuredObject);
        // A range that starts on the following day returns nothing, so the end day of the earlier
        // range did not pull in later rows.
        Assert.Empty(AuditLog.fnGetAuditLisingForSecureSign(new DateTime(2026, 3, 7), new DateTime(2026, 3, 8), ""));
    }

    [Fact]
    public void CloudEntriesGoToQuatefenAuditsWithTheUsersIdsAndExportCompressed()
    {
        // With no appliance config the library falls back to the cloud table quatefen_audits.
        TestEnvironment.RemoveApplianceConfig();
        TestEnvironment.Sql("DELETE FROM quatefen_audits; DELETE FROM r_retail_users_keys WHERE user_master_id=4242; DELETE FROM keysdata WHERE email='cloud@corp.com'");
        long keysId = Convert.ToInt64(TestEnvironment.Sql("INSERT INTO keysdata (email) VALUES ('cloud@corp.com'); SELECT LAST_INSERT_ID()"));
        string email = "cloud@corp.com";
        // Linking the keysdata row to user_master_id 4242 lets the library turn the id into the
        // email and the email back into the id.
        TestEnvironment.Sql("INSERT INTO r_retail_users_keys (keys_id, user_master_id) VALUES (@p0, @p1)", keysId, 4242);

        Audit.fnWriteToAuditTrial(4242, "", "opened the vault", "Open", "Portal", "", "", "", "", "", "2026-03-08 12:00:00");
        Assert.Equal(email, TestEnvironment.Sql("SELECT loggedinuser FROM quatefen_audits WHERE user_master_id=4242 AND action='Open' AND details='opened the vault'"));

        Assert.True(AuditLog.fnMakeLogEntry(email, "", "Close", "Portal", "", "", "", "", "", "", "2026-03-09 12:00:00", false));
        Assert.Equal(4242L, TestEnvironment.Sql("SELECT user_master_id FROM quatefen_audits WHERE action='Close'"));

        using (MySqlConnection connection = new MySqlConnection(TestEnvironment.ConnectionString))
        {
            connection.Open();
            // The export is a base64 BinaryFormatter list of AuditLogV1 that is then compressed
            // with KZip, so it is unpacked in the reverse order on the next line.
            string export = AuditLogV1Service.fnReadFromAuditDatabase("", "2026-03-08", "2026-03-08", connection);
            var entries = (List<AuditLogV1>)new BinaryFormatter().Deserialize(new MemoryStream(Convert.FromBase64String(KZip.fnDecompressStringData(export))));
            Assert.Equal("Open", Assert.Single(entries).strAction);
            // Non-ASCII text must survive both the compress and GWA string round trips unchanged.
            Assert.Equal("café ü", KZip.fnDecompressStringData(KZip.fnCompressStringData("café ü")));
            Assert.Equal("café ü", KZip.fnExtractGWAString(KZip.fnCreateGWAString("café ü")));
            // A day with no rows exports as an empty string, not as an empty compressed list.
            Assert.Equal("", AuditLogV1Service.fnReadFromAuditDatabase("", "2026-01-01", "2026-01-01", connection));
        }
    }
}
