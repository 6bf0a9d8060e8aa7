/*
 * Tests for outgoing mail, run against a local SMTP server and recording fakes.
 * TestEnvironment.ReceivedMail and TestEnvironment.Delivered return the recorded messages, which
 * the tests look up by a unique subject or body marker. MailConfig writes the appliance's general
 * section with a server type, an HTML template and SMTP and Exchange settings. These settings
 * decide how KMailer.fnSendEmail and the KMailManager templates send. fnSendEmailDirectly takes
 * its server settings as an argument instead of from config. MailClient is tested for its password
 * check.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using KHelperFunctions;
using KSecure;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

public class MailTests
{
    /// <summary>
    /// In these tests server type 1 sends by SMTP and type 0 through Exchange. The template's
    /// $EMAIL_MESSAGE$ placeholder is replaced by the message body, and the passwords are stored
    /// SymmIOS-encrypted.
    /// </summary>
    internal static void MailConfig(int serverType, int smtpPort = 2525)
    {
        TestEnvironment.WriteApplianceConfig("<general><emailservertype>" + serverType + "</emailservertype>"
            + "<email_html>" + SymmIOS.Encrypt("<div class=\"frame\">$EMAIL_MESSAGE$</div>", Constants.IOSEXCHANGE) + "</email_html>"
            + "<smtpserver>127.0.0.1</smtpserver><smtpport>" + smtpPort + "</smtpport><smtploginid>mailer</smtploginid>"
            + "<smtp_secured_password>" + SymmIOS.Encrypt("smtp-pass", Constants.IOSEXCHANGE) + "</smtp_secured_password><smtpissecured>false</smtpissecured><smtp_mail_from>notifications@corp.com</smtp_mail_from>"
            + "<exchange_url>https://exchange.corp.example/EWS/Exchange.asmx</exchange_url><exchange_user>mailer@corp.com</exchange_user>"
            + "<exchange_secured_password>" + SymmIOS.Encrypt("ews-pass", Constants.IOSEXCHANGE) + "</exchange_secured_password></general>");
    }

    static string Marker(string name)
    {
        // A GUID suffix makes each subject unique, so one test's mail is never mistaken for
        // another's.
        return name + "-" + Guid.NewGuid().ToString("N");
    }

    [Fact]
    public void SendEmailBySMTPWrapsTheTemplateAndAttaches()
    {
        MailConfig(1);
        string subject = Marker("smtp"), attachment = Path.Combine(TestEnvironment.Folder("mail"), "report.txt");
        File.WriteAllText(attachment, "attached text");
        // Recipients separated by a pipe become To and Cc in that order.
        Assert.True(KMailer.fnSendEmail("to@corp.com|cc@corp.com", subject, "Hello <b>there</b>", "", "", strAttachmentFileName: attachment));

        string mail = TestEnvironment.ReceivedMail(subject);
        Assert.NotNull(mail);
        Assert.Contains("To: to@corp.com", mail);
        Assert.Contains("Cc: cc@corp.com", mail);
        Assert.Contains("<div class=\"frame\">Hello ", mail);
        Assert.Contains("filename=report.txt", mail);
        Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("attached text")), mail);
        // By default the attachment file is deleted once the mail is sent.
        Assert.False(File.Exists(attachment));
        // Sending still succeeds when the named attachment no longer exists.
        Assert.True(KMailer.fnSendEmail("to@corp.com", subject + "-again", "no file", "", "", strAttachmentFileName: attachment));

        File.WriteAllText(attachment, "attached text");
        // Port 1 has no server, so the send fails; bDeleteAttachment false keeps the file.
        MailConfig(1, 1);
        Assert.False(KMailer.fnSendEmail("to@corp.com", subject + "-failed", "no server", "", "", strAttachmentFileName: attachment, bDeleteAttachment: false));
        // Writing the file again only succeeds if the failed send released its handle on the
        // attachment.
        File.WriteAllText(attachment, "the attachment is closed");
    }

    [Fact]
    public void SendEmailByExchangeDeliversThroughTheClient()
    {
        MailConfig(0);
        string subject = Marker("ews");
        Assert.True(KMailer.fnSendEmail("to@corp.com", subject, "Body text", "", ""));
        var message = TestEnvironment.Delivered("ews", subject);
        Assert.Equal("mailer@corp.com", (string)message.Element("from"));
        Assert.Equal("to@corp.com", (string)message.Element("to"));
        Assert.Contains("<div class=\"frame\">Body text</div>", (string)message.Element("body"));

        TestEnvironment.RemoveApplianceConfig();
        // With the config removed, sending reports false.
        Assert.False(KMailer.fnSendEmail("to@corp.com", subject, "Body text", "", ""));
    }

    [Fact]
    public void SendEmailDirectlyBySMTPAmazonAndExchange()
    {
        string password = SymmIOS.Encrypt("p", Constants.IOSEXCHANGE);
        string smtp = Marker("direct-smtp"), amazon = Marker("direct-ses"), ews = Marker("direct-ews");
        // A settings string of CUSTOM|host|port|secured|from selects SMTP, and recipients here are
        // separated by semicolons.
        Assert.True(KMailer.fnSendEmailDirectly("a@corp.com;b@corp.com", smtp, "direct body", "CUSTOM|127.0.0.1|2525|false|from@corp.com", "", password, (int)BodyType.Text, "", ""));
        string mail = TestEnvironment.ReceivedMail(smtp);
        Assert.Contains("a@corp.com", mail);
        Assert.Contains("b@corp.com", mail);

        // AMAZON|region selects SES, with the user argument used as the access key id.
        Assert.True(KMailer.fnSendEmailDirectly("a@corp.com", amazon, "ses body", "AMAZON|eu-west-1", "AKID", password, (int)BodyType.HTML, "Sender", "reply@corp.com"));
        Assert.Equal("ses body", (string)TestEnvironment.Delivered("ses", amazon).Element("body"));

        // Any other settings string is taken as the Exchange service URL, and the user becomes the
        // sender.
        Assert.True(KMailer.fnSendEmailDirectly("a@corp.com", ews, "ews body", "https://exchange.corp.example/EWS/Exchange.asmx", "user@corp.com", password, (int)BodyType.HTML, "", ""));
        Assert.Equal("user@corp.com", (string)TestEnvironment.Delivered("ews", ews).Element("from"));
    }

    [Fact]
    public void MailClientNeedsAPassword()
    {
        string subject = Marker("client");
        MailClient client = new MailClient { ServerUrl = "https://exchange.corp.example/EWS/Exchange.asmx", Username = "user@corp.com", Password = "", Subject = subject, Body = "b" };
        client.Recipients.Add("to@corp.com");
        // An empty password makes SendMail return 550 before anything is sent; with a password it
        // returns 0.
        Assert.Equal(550, client.SendMail());
        client.Password = "secret";
        Assert.Equal(0, client.SendMail());
        Assert.NotNull(TestEnvironment.Delivered("ews", subject));
    }

    [Fact]
    public void TemplatedMailsArriveWithTheirTextAndLinks()
    {
        MailConfig(1);
        string code = Marker("code");
        Assert.True(KMailManager.sendMail_VerificationCode("new@corp.com", code, ""));
        Assert.Contains("Subject: Email Account Verification", TestEnvironment.ReceivedMail(code));

        string reference = Marker("ref");
        string note = Marker("note");
        Assert.True(KMailManager.sendMail_FileSharedforSigningNotification("owner@corp.com", reference, "Sig", "sig@corp.com", ".pdf", "contract.pdf", note));
        string shared = TestEnvironment.ReceivedMail(note);
        Assert.Contains("Subject: Document Shared for Signing", shared);
        string link = Regex.Match(shared, "href=\"([^\"]+)\"").Groups[1].Value;
        // The signing link points at the manager URL, with the parameters in an encrypted p query
        // value.
        Assert.StartsWith(KMailManager.fnGetManagerURL() + "/SecureSign/ShowCanvas?p=", link);
        string parameters = "";
        // The p value is URL-decoded and then SymmIOS-decrypted with the exchange key, and must
        // carry the share reference.
        Assert.True(SymmIOS.Decrypt(WebUtility.UrlDecode(link.Substring(link.IndexOf("?p=") + 3)), Constants.IOSEXCHANGE, ref parameters));
        Assert.Contains(reference, parameters);
        string notified = Marker("notify"), recovery = Marker("recovery");
        Assert.True(KMailManager.sendMail_Notify("owner@corp.com", "2026-06-01 10:00", "sig@corp.com", notified, "", "", "Opened", "", "portal", ""));
        // The notification link is the manager URL with "manager" replaced by "portal", followed
        // by the notification id.
        Assert.Contains(KMailManager.fnGetManagerURL().Replace("manager", "portal") + "Notifications/?id=" + notified, TestEnvironment.ReceivedMail(notified));
        Assert.True(KMailManager.sendMail_PasswordRecoveryEmail("new@corp.com", recovery, "https://manager.corp.example", ""));
        // The recovery link is built from the base URL passed in, not from the configured manager
        // URL.
        Assert.Contains("https://manager.corp.example/Services/S/" + recovery, TestEnvironment.ReceivedMail(recovery));

        string file = Marker("file");
        Assert.True(KMailManager.sendMail_DocuSignNotification("owner@corp.com", reference, "sig@corp.com", file, "Parallel"));
        Assert.Contains("Subject: Document Signed", TestEnvironment.ReceivedMail(file));

        string signedCopy = Path.Combine(TestEnvironment.Folder("mail"), "signed.pdf");
        File.WriteAllText(signedCopy, "signed");
        string done = Marker("done");
        Assert.True(KMailManager.sendMail_DocSignedNotificationToSignatories("owner@corp.com", reference, "sig@corp.com", done, signedCopy, "Serial", true));
        string completed = TestEnvironment.ReceivedMail(done);
        Assert.Contains("Subject: Document signed by all signatories", completed);
        Assert.Contains("filename=signed.pdf", completed);
        // Unlike fnSendEmail's default, this mail keeps its attachment on disk after sending.
        Assert.True(File.Exists(signedCopy));
    }
}
