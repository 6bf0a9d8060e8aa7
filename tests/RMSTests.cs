/*
 * Covers RMS requests in two forms. The file form keeps requests at a path, and the cloud form
 * keeps them in the rms table through a MySQL connection. Both forms add a request and reuse the
 * id of a still-open request for the same GXK and forwarder. Both then change a status, check it,
 * and list the requests for a sender.
 */
using KHelperFunctions;
using MySql.Data.MySqlClient;
using Xunit;

public class RMSTests
{

    [Fact]
    public void FileRequestsAreCreatedReusedListedAndDecided()
    {
        string folder = TestEnvironment.NewFolder("rms"), path = folder + "/mail-1.rms", id, again, error, xml;
        // A second add for the same path, GXK and forwarder while the first is still Requested
        // returns the same id, though the message differs.
        Assert.True(RMSFunctions.fnAddRMSRequest("sender@corp.com", path, "fwd@corp.com", "gxk-1", "board pack", "x@y.com;z@y.com", "Q3", "2026/05/01 10:00:00", out id, out error));
        Assert.True(RMSFunctions.fnAddRMSRequest("sender@corp.com", path, "fwd@corp.com", "gxk-1", "again", "x@y.com;z@y.com", "Q3", "", out again, out error));
        Assert.Equal(id, again);

        // Status can be checked by request id or, with the id empty, by forwarder address.
        Assert.True(RMSFunctions.fnCheckRMSStatus(path, "gxk-1", id, "", out error, out xml));
        Assert.Contains("<status>Requested</status>", xml);
        Assert.True(RMSFunctions.fnChangeRMSStatus(path, "gxk-1", "Denied", id, "not allowed", out error));
        Assert.True(RMSFunctions.fnCheckRMSStatus(path, "gxk-1", "", "fwd@corp.com", out error, out xml));
        Assert.Contains("<reasonfordeny>not allowed</reasonfordeny>", xml);

        // Once the earlier request is Denied, a new add gets a new id, and the sender listing
        // holds both requests.
        Assert.True(RMSFunctions.fnAddRMSRequest("sender@corp.com", path, "fwd@corp.com", "gxk-1", "please", "x@y.com;z@y.com", "Q3", "", out again, out error));
        Assert.NotEqual(id, again);
        Assert.True(RMSFunctions.fnAllRequestforSender(folder, out error, out xml));
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(xml, "<request>").Count);
    }

    [Fact]
    public void DatabaseRequestsAreCreatedReusedListedAndDecided()
    {
        // Removes this sender's earlier rows so the row count starts from zero.
        TestEnvironment.Sql("DELETE FROM rms WHERE sender='sender@rms.example'");
        string id, again, error, xml;
        Assert.True(RMSFunctions.fnAddRMSRequest_Cloud(TestEnvironment.Open(), "sender@rms.example", "fwd@rms.example", "gxk-2", "audit", "a@b.com", out id, "Q4", "", out error));
        // "GXK-2" reuses the "gxk-2" request, leaving one row, so the match ignores case.
        Assert.True(RMSFunctions.fnAddRMSRequest_Cloud(TestEnvironment.Open(), "sender@rms.example", "fwd@rms.example", "GXK-2", "audit", "a@b.com", out again, "Q4", "", out error));
        Assert.Equal(id, again);
        Assert.Equal(1L, TestEnvironment.Sql("SELECT COUNT(*) FROM rms WHERE sender='sender@rms.example'"));

        Assert.True(RMSFunctions.fnChangeRMSStatus_cloud(TestEnvironment.Open(), "gxk-2", "Approved", id, "", out error));
        Assert.True(RMSFunctions.fnCheckRMSStatus_Cloud(TestEnvironment.Open(), "gxk-2", id, "", out error, out xml));
        Assert.Contains("<status>Approved</status>", xml);
        // The sender lookup ignores case as well.
        Assert.True(RMSFunctions.fnAllRequestforSender_Cloud(TestEnvironment.Open(), "SENDER@rms.example", out error, out xml));
        Assert.Contains("<requestid>" + id + "</requestid>", xml);
        // An unknown id fails with this exact message, while an unknown forwarder succeeds with
        // empty XML.
        Assert.False(RMSFunctions.fnCheckRMSStatus_Cloud(TestEnvironment.Open(), "gxk-2", "no-such-id", "", out error, out xml));
        Assert.Equal("There is no request present with the id:no-such-id", error);
        Assert.True(RMSFunctions.fnCheckRMSStatus_Cloud(TestEnvironment.Open(), "gxk-2", "", "nobody@rms.example", out error, out xml));
        Assert.Equal("", xml);
    }
}
