/*
 * Tests GDPRFunctions, which keeps the data-subject register, custom fields, files, notes and
 * requests as XML under a folder, and companies and groups in MySQL. File tests use fresh folders
 * from TestEnvironment.NewFolder, and database tests clear their own rows first so they can run
 * again. Most calls report success as a bool and fill an out error string. List calls return XML
 * text, which the Xml helper loads so XPath can count and read nodes.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using KHelperFunctions;
using MySql.Data.MySqlClient;
using Xunit;

public class GDPRTests
{

    static XmlDocument Xml(string text)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(text);
        return doc;
    }

    [Fact]
    public void SubjectRegisterAddsUpdatesAndDeletesUniqueEmails()
    {
        string folder = TestEnvironment.NewFolder("gdpr-register"), error;
        Assert.True(GDPRFunctions.SaveuserInfoToGdprUserXml("ann@corp.com", "Ann", "Sales", folder, out error));
        Assert.True(GDPRFunctions.SaveuserInfoToGdprUserXml("bob@corp.com", "Bob", "Ops", folder, out error));
        // Emails are unique regardless of case, so the same address in capitals is refused as a
        // duplicate.
        Assert.False(GDPRFunctions.SaveuserInfoToGdprUserXml("ANN@corp.com", "Ann again", "Sales", folder, out error));
        Assert.True(GDPRFunctions.UpdateUser(folder, "bob@corp.com", "Robert", "Ops", out error, true));
        Assert.True(GDPRFunctions.DeleteUser(folder, "ann@corp.com", out error));

        XmlDocument users = Xml(GDPRFunctions.GetAllIdentities(folder, out error));
        Assert.Equal(1, users.SelectNodes("/userlist/user").Count);
        Assert.Equal("Robert", users.SelectSingleNode("/userlist/user[email='bob@corp.com']/name").InnerText);
        // GetAllIdentities returns the email readable, but GdprUsers.xml on disk does not contain
        // it as plain text.
        Assert.DoesNotContain("bob@corp.com", File.ReadAllText(Path.Combine(folder, "GdprUsers.xml")));
    }

    [Fact]
    public void CustomFieldsAreAddedUpdatedAndDeleted()
    {
        string folder = TestEnvironment.NewFolder("gdpr-fields"), error;
        // A checkbox field with no items adds nothing to the item count; both items counted next
        // come from the list field.
        Assert.True(GDPRFunctions.AddCustomField("Consent", "checkbox", "false", true, new List<string>(), folder, true, out error));
        Assert.True(GDPRFunctions.AddCustomField("Colour", "list", "red", false, new List<string> { "red", "blue" }, folder, false, out error));
        Assert.Equal(2, Xml(GDPRFunctions.GetAllCustomFields(folder, out error)).SelectNodes("/fieldlist/customfield/items/item").Count);

        // The new definition is passed as an inner XML fragment and the field is named in lower
        // case; the asserts check that the default changed and that the fragment was not nested as
        // a second customfield.
        Assert.True(GDPRFunctions.UpdateCustomField(folder, "<label>Colour</label><type>list</type><defaultvalue>blue</defaultvalue>", "colour", out error));
        XmlDocument fields = Xml(GDPRFunctions.GetAllCustomFields(folder, out error));
        Assert.Equal("blue", fields.SelectSingleNode("/fieldlist/customfield[label='Colour']/defaultvalue").InnerText);
        Assert.Equal(0, fields.SelectNodes("//customfield/customfield").Count);
        Assert.True(GDPRFunctions.DeleteCustomField(folder, "Consent", out error));
        Assert.Equal(1, Xml(GDPRFunctions.GetAllCustomFields(folder, out error)).SelectNodes("/fieldlist/customfield").Count);
    }

    [Fact]
    public void SubjectFilesNotesAndRequests()
    {
        string folder = TestEnvironment.NewFolder("gdpr-subject"), error;
        // The test makes the Notes and Requests folders itself before saving notes and requests
        // into them.
        Directory.CreateDirectory(Path.Combine(folder, "ann@corp.com", "Notes"));
        Directory.CreateDirectory(Path.Combine(folder, "ann@corp.com", "Requests"));

        Assert.True(GDPRFunctions.SaveFileInfoToXml("ann@corp.com", "passport", "/gxk/1.gxk", folder, ".pdf", "R1", "Stored", out error, 1024, false));
        // A second file with the same name for the same subject is refused, even with another
        // path, reference and size.
        Assert.False(GDPRFunctions.SaveFileInfoToXml("ann@corp.com", "passport", "/gxk/2.gxk", folder, ".pdf", "R2", "Stored", out error, 10, false));
        Assert.Equal("File already Exists", error);
        Assert.True(GDPRFunctions.SaveFileInfoToXml("ann@corp.com", "payslip", "/gxk/3.gxk", folder, ".pdf", "R3", "Stored", out error, 10, false));
        // Files are addressed by their reference; after the update and the delete, only R1, now
        // Erased, is left.
        Assert.True(GDPRFunctions.UpdateFileInfoFromXml("ann@corp.com", folder, "R1", out error, "Erased", true));
        Assert.True(GDPRFunctions.DeleteFileInfoFromXml("ann@corp.com", folder, "R3", out error));
        XmlDocument files = Xml(GDPRFunctions.GetAllGDPRFiles(folder, "ann@corp.com", out error));
        Assert.Equal("Erased", files.SelectSingleNode("/filelist/fileinfo/status").InnerText);
        Assert.Equal(1, files.SelectNodes("/filelist/fileinfo").Count);
        // An email that would lead outside the folder gives an empty string instead of a list.
        Assert.Equal("", GDPRFunctions.GetAllGDPRFiles(folder, "../escape", out error));

        Assert.True(GDPRFunctions.SaveGDPRNoteToFile(folder, "ann@corp.com", "Called her", "N1", "dpo@corp.com", true, out error));
        Assert.Equal("Called her", Xml(GDPRFunctions.GetAllGDPRNotes(folder, "ann@corp.com", out error)).SelectSingleNode("/notes/note/subject").InnerText);

        Assert.True(GDPRFunctions.SaveGDPRRequestToFile(folder, "ann@corp.com", "Copy of my data", "Q1", "ann@corp.com", "Access", out error));
        // The request saved as Q1 is updated through its file path using q1, so the reference
        // match is expected to ignore case.
        Assert.True(GDPRFunctions.UpdateGDPRRequestXMLFile(Path.Combine(folder, "ann@corp.com", "Requests", "Requests.xml"), "q1", "Done", out error));
        XmlDocument requests = Xml(GDPRFunctions.GetAllGDPRRequests(folder, "ann@corp.com", out error));
        Assert.Equal("Done", requests.SelectSingleNode("/requests/request/status").InnerText);
    }

    [Fact]
    public void CompanyListIsKeptEncryptedPerUser()
    {
        // This email's rows are removed first, so no company is present at the start.
        TestEnvironment.Sql("DELETE FROM gdpr_user_company_info WHERE email='dpo@gdpr.example'");
        Assert.False(GDPRFunctions.fnIsAnyCompanyPresentForGDPR("dpo@gdpr.example"));
        string error;
        Assert.True(GDPRFunctions.SaveCompanyinfotoXml("dpo@gdpr.example", "Acme", "https://acme.example", "logo.png", out error, TestEnvironment.Open()));
        Assert.True(GDPRFunctions.SaveCompanyinfotoXml("dpo@gdpr.example", "Globex", "https://globex.example", "", out error, TestEnvironment.Open()));
        // Company names are compared without case, so the lower-case name clashes with the first
        // company.
        Assert.False(GDPRFunctions.SaveCompanyinfotoXml("dpo@gdpr.example", "acme", "https://acme.example", "", out error, TestEnvironment.Open()));
        Assert.Equal("company already Exists", error);
        Assert.True(GDPRFunctions.fnIsAnyCompanyPresentForGDPR("dpo@gdpr.example"));
        using (MySqlConnection connection = TestEnvironment.Open())
            Assert.Equal(2, Xml(GDPRFunctions.GetGDPRCompanies(connection, "DPO@gdpr.example", out error)).SelectNodes("/companylist/company").Count);

        // A company is removed by its URL, which leaves only the second one.
        Assert.True(GDPRFunctions.DeleteUserFromCompanyXml("dpo@gdpr.example", "https://acme.example", out error, TestEnvironment.Open()));
        using (MySqlConnection connection = TestEnvironment.Open())
            Assert.Equal("Globex", Xml(GDPRFunctions.GetGDPRCompanies(connection, "dpo@gdpr.example", out error)).SelectSingleNode("//companyname").InnerText);
    }

    [Fact]
    public void GroupsOfAnOwnerTheirMembersAndAMembersGroups()
    {
        // Fixed ids 5001, 5101 and 5102 keep these rows apart from other data. Members are deleted
        // before their groups, and the owner row is deleted and inserted again, so the batch can
        // be rerun.
        TestEnvironment.Sql("DELETE FROM gdpr_group_user WHERE gdpr_group_id IN (SELECT gdpr_group_id FROM gdpr_groups WHERE gdpr_corporate_user_id=5001); DELETE FROM gdpr_groups WHERE gdpr_corporate_user_id=5001;"
            + "DELETE FROM user_master WHERE user_master_id=5001; INSERT INTO user_master (user_master_id, loginid) VALUES (5001, 'owner@groups.example');"
            + "INSERT INTO gdpr_groups (gdpr_group_id, gdpr_group_name, gdpr_group_email_id, gdpr_corporate_user_id) VALUES (5101, 'Sales', 'sales@groups.example', 5001), (5102, 'Ops', 'ops@groups.example', 5001);"
            + "INSERT INTO gdpr_group_user VALUES (5101, 'a@groups.example'), (5101, 'b@groups.example'), (5102, 'a@groups.example')");
        string error, result;
        using (MySqlConnection connection = TestEnvironment.Open())
            Assert.True(GDPRFunctions.GetAllGdprGroups("Owner@groups.example", connection, out error, out result));
        XmlDocument groups = Xml(result);
        Assert.Equal(2, groups.SelectNodes("/grouplist/groupinfo").Count);
        Assert.Equal(2, groups.SelectNodes("/grouplist/groupinfo[name='Sales']/members/member").Count);

        // Members are listed per group: the first member belongs to both Sales and Ops, so three
        // member nodes come back, with that member twice.
        Assert.True(GDPRFunctions.GetAllGdprGroupMembers("Sales,Ops", TestEnvironment.Open(), out error, out result));
        Assert.Equal(3, Xml(result).SelectNodes("/members/member").Count);
        // The member's email in capitals still matches, giving the two groups it belongs to.
        Assert.True(GDPRFunctions.GetGDPRGroupsForMember("A@groups.example", TestEnvironment.Open(), out error, out result));
        Assert.Equal(2, Xml(result).SelectNodes("/grouplist/name").Count);
    }
}
