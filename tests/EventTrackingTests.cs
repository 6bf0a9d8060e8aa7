/*
 * Runs EventTracking against the MySQL database reached through TestEnvironment. Identity inserts
 * matching keysdata, user_master and r_retail_users_keys rows, and Clean removes every row a test
 * made for one email domain, so each test can run again on the same database. The tests cover
 * inserting, loading and enriching an event from those user tables, the lead upsert that puts a
 * lead into a list chosen by alias, and the email helpers.
 */
using System;
using KHelperFunctions;
using MySql.Data.MySqlClient;
using Xunit;

public class EventTrackingTests
{

    static long Identity(string email, int keyType, long invitedBy, string name)
    {
        // Every identity gets status Active, a fixed created time and the given key type; the
        // enrichment test expects that created time back as invited_date.
        long keysId = Convert.ToInt64(TestEnvironment.Sql("INSERT INTO keysdata (email, status, key_type, invited_by_keys_id, created, invites_sent) VALUES (@p0, 'Active', @p1, @p2, '2026-02-03 04:05:06', 3); SELECT LAST_INSERT_ID()", email, keyType, invitedBy));
        long userId = Convert.ToInt64(TestEnvironment.Sql("INSERT INTO user_master (loginid, name, phone1, ip) VALUES (@p0, @p1, '+4412345', '10.1.2.3'); SELECT LAST_INSERT_ID()", email, name));
        TestEnvironment.Sql("INSERT INTO r_retail_users_keys VALUES (@p0, @p1)", keysId, userId);
        return keysId;
    }

    static void Clean(string domain)
    {
        // Rows are deleted in an order that keeps the subqueries working: r_retail_users_keys and
        // temporary_hold find their rows through keysdata, so keysdata goes after them, and
        // lead_lists_leads goes before the leads it joins. The pattern %@ plus the domain matches
        // every email of that domain.
        TestEnvironment.Sql("DELETE FROM event_tracking WHERE domain=@p0 OR email LIKE @p1; DELETE FROM r_retail_users_keys WHERE keys_id IN (SELECT keys_id FROM keysdata WHERE email LIKE @p1);"
            + "DELETE FROM user_master WHERE loginid LIKE @p1; DELETE FROM temporary_hold WHERE keys_id IN (SELECT keys_id FROM keysdata WHERE email LIKE @p1); DELETE FROM keysdata WHERE email LIKE @p1;"
            + "DELETE lead_lists_leads FROM lead_lists_leads JOIN leads ON leads.id=lead_lists_leads.lead_id WHERE leads.email LIKE @p1; DELETE FROM leads WHERE email LIKE @p1", domain, "%@" + domain);
    }

    [Fact]
    public void EventIsInsertedLoadedEnrichedFromTheUserTablesAndUpdated()
    {
        Clean("et.example");
        long inviter = Identity("boss@et.example", 0, 0, "Big Boss");
        long invitee = Identity("new@et.example", 0, inviter, "New Person");
        // The hold row gives the invitee the reference ref-42, which the enriched invite_url must
        // end with.
        TestEnvironment.Sql("INSERT INTO temporary_hold VALUES (@p0, 'ref-42')", invitee);

        EventTracking created = new EventTracking(EventTracking.NEW_IDENTITY, new DateTime(2026, 2, 3, 10, 0, 0), "new@et.example", "10.9.9.9");
        created.fnInsertEventTrackingRecordToDB();
        Assert.True(created.event_tracking_id > 0);

        using (MySqlConnection connection = TestEnvironment.Open())
        {
            EventTracking loaded = new EventTracking(created.event_tracking_id, connection);
            Assert.Equal(new[] { EventTracking.NEW_IDENTITY, "new@et.example" }, new[] { loaded.event_name, loaded.email });
            // Enrichment writes its results back to the database, so a fresh load is checked below
            // rather than this object.
            Assert.True(loaded.fnGetAllDetailsForEntryAndUpdateToDatabase(connection));

            EventTracking enriched = new EventTracking(created.event_tracking_id, connection);
            // Traced: keys_id is the invitee's row; the inviter's email and name come from the
            // first identity, which the invitee's invited_by_keys_id points to; domain is the part
            // of the email after the at sign; status and account type come from keysdata;
            // invited_date is its created time.
            Assert.Equal(new object[] { invitee, "boss@et.example", "Big Boss", "et.example", "Active", 0, new DateTime(2026, 2, 3, 4, 5, 6) },
                new object[] { enriched.keys_id, enriched.invited_by_email, enriched.invited_by_name, enriched.domain, enriched.status, enriched.account_type, enriched.invited_date });
            Assert.EndsWith("/ref-42", enriched.invite_url);

            string name, phone;
            EventTracking.fnGetUserMasterDetailsFromEmail("boss@et.example", connection, out name, out phone);
            Assert.Equal(new[] { "Big Boss", "+4412345" }, new[] { name, phone });

            EventTracking other = new EventTracking("NO SUCH EVENT", DateTime.UtcNow, "new@et.example", "");
            other.fnInsertEventTrackingRecordToDB(connection);
            // An event name that is not recognised makes enrichment return false.
            Assert.False(other.fnGetAllDetailsForEntryAndUpdateToDatabase(connection));
        }
    }

    [Fact]
    public void LeadIsUpsertedAndPlacedInTheListChosenByAlias()
    {
        Clean("mautic.example");
        // The five lists are rebuilt with fixed ids, so the ids asserted below stand for aliases:
        // 3 is new-user-corporate and 4 is live-user-corporate.
        TestEnvironment.Sql("DELETE FROM lead_lists; INSERT INTO lead_lists (id, alias) VALUES (1, 'new-user'), (2, 'new-user-potential'), (3, 'new-user-corporate'), (4, 'live-user-corporate'), (5, 'live-user-individual')");
        using (MySqlConnection connection = TestEnvironment.Open())
        {
            // A new identity of account type 0 on a domain that is not private is expected to land
            // in list 3, with the first word of name stored as firstname.
            EventTracking invited = new EventTracking(EventTracking.NEW_IDENTITY, DateTime.UtcNow, "lead@mautic.example", "") { name = "Lee Ad", account_type = 0, domain = "mautic.example" };
            Assert.True(invited.fnUpdateMautic(connection));
            object leadId = TestEnvironment.Sql("SELECT id FROM leads WHERE email='lead@mautic.example'");
            Assert.Equal("Lee", TestEnvironment.Sql("SELECT firstname FROM leads WHERE id=@p0", leadId));
            Assert.Equal(3, TestEnvironment.Sql("SELECT leadlist_id FROM lead_lists_leads WHERE lead_id=@p0", leadId));
            // Once the list entry is marked as manually removed, a second upsert must leave the
            // flag set.
            TestEnvironment.Sql("UPDATE lead_lists_leads SET manually_removed=1 WHERE lead_id=@p0", leadId);
            Assert.True(invited.fnUpdateMautic(connection));
            Assert.Equal(true, TestEnvironment.Sql("SELECT manually_removed FROM lead_lists_leads WHERE lead_id=@p0", leadId));

            EventTracking accepted = new EventTracking(EventTracking.ACCEPTED_IDENTITY, DateTime.UtcNow, "lead@mautic.example", "") { name = "Lee Ad", account_type = 0 };
            Assert.True(accepted.fnUpdateMautic(connection));
            // Accepting moves the lead to list 4, and the lead row is updated rather than added
            // again, so there is still one.
            Assert.Equal(4, TestEnvironment.Sql("SELECT leadlist_id FROM lead_lists_leads WHERE lead_id=@p0", leadId));
            Assert.Equal(1L, TestEnvironment.Sql("SELECT COUNT(*) FROM leads WHERE email='lead@mautic.example'"));
        }
    }

    [Fact]
    public void DomainAndPrivateEmailHelpers()
    {
        // The domain comes back in lower case, and an address without an at sign gives an empty
        // string.
        Assert.Equal("corp.example", EventTracking.fnExtractDomainFromEmail("Ann@Corp.Example"));
        Assert.Equal("", EventTracking.fnExtractDomainFromEmail("no-at-sign"));
        // gmail.com counts as a private address, while the test's corporate domain does not.
        Assert.True(new EventTracking().fnIsPrivateEmail("someone@gmail.com"));
        Assert.False(new EventTracking().fnIsPrivateEmail("someone@corp.example"));
    }
}
