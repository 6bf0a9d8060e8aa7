/*
 * Builds and sends the system's notification emails. Each public static method assembles a subject
 * and an HTML body by string concatenation from its arguments; one method also builds a plain-text
 * body. It hands them to KMailer.fnSendEmail with a fixed positional argument list and returns
 * that call's boolean result. Portal links start from fnGetManagerURL, which reads a configured
 * base URL and always ends it with a slash; many methods then swap the text "manager" in it for a
 * caller-supplied subdomain. The signing and forwarding-request methods put an encrypted XML
 * parameter block into their links. Most methods wrap their work in a try block with an empty
 * catch, and a method that sends more than once returns the result of the last send that
 * completed.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using KSecure;

using System.Net.Mail;
using System.ComponentModel;
using log4net;

using ConfigReader;

namespace KHelperFunctions
{
    /// <summary>
    /// A static-only holder of mail builders with no fields, so calls share no state beyond the
    /// configuration reads made through ConfigReader and can be made in any order. Each builder is
    /// independent: it computes its own URL, body and subject, and then makes one or a few
    /// fnSendEmail calls. Changing one template never affects another, but the shared helpers
    /// fnGetManagerURL and fnGetSupportURL feed many of them, so altering their output changes
    /// every link built on them.
    /// </summary>
    public class KMailManager
    {
        #region WELCOME EMAIL FOR DOMAIN EMAIL IDENTITY
        /// <summary>
        /// Sends either the administrator-issued invitation or, when bReminderMail is true, a
        /// reminder of it. The register link is the manager base URL followed by
        /// IdentityAcceptance/Accept/ and then strTemporaryReference. The reference is concatenated
        /// as given, so the caller must pass text that is already valid inside a URL path.
        /// strOriginalInviteSentDate appears only in the reminder wording and is printed exactly as
        /// supplied. strAdminEmail serves three roles: a visible mailto link, the sixth fnSendEmail
        /// argument, and the fourteenth, sender-address argument.
        /// </summary>
        public static bool sendMail_WelcomeEmailToDomainEmailIdentity(string toEmail, string strTemporaryReference, string strAdminEmail, string strSenderName, string strPreamble, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, bool bReminderMail, string strOriginalInviteSentDate, string strHybridPointURL)
        {
            // The log line is written before the try block, so it is recorded even when building
            // or sending the mail later throws and the method returns false.
            KHelperFunctions.KHelper.fnCaptureInfoToLogs("Sending welcome email to domain identity with hybrid URL: " + strHybridPointURL, false);

            // fnGetManagerURL guarantees a trailing slash, and the button link below relies on it.
            // Appending "IdentityAcceptance/Accept/" directly only forms a correct path because
            // the base already ends in "/".
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            // Only a non-empty replacement text alters the base URL. String.Replace is
            // case-sensitive and replaces every occurrence of lowercase "manager". With
            // replacement "acme", a host label "manager" becomes "acme", and any path segment
            // containing "manager" changes as well. A null replacement passes the inequality test,
            // and String.Replace then deletes each occurrence instead of replacing it.
            if (strResellerURLSubdomainReplacementText != "") { strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText); }

            // Starts false and changes only when fnSendEmail returns. If anything in the try block
            // throws before that call completes, the empty catch leaves it false, which is the
            // only failure signal callers receive.
            bool bResult = false;
            try
            {
                string strHtmlMessage = "";
                // In reminder mode the body gains a red REMINDER banner and the original
                // invitation date, and the invitation wording switches from present to past tense.
                // The closing part of the body, with the register button and contact lines, is
                // shared with the first-time welcome below.
                if (bReminderMail) {

                    strHtmlMessage += "<br/><div style=\"width:100%;padding:5px;background-color:#ffffff;text-align:center;\"><span style=\"color:#Cf3535\">REMINDER</span></div><br/>";

                    strHtmlMessage += "This is a reminder email to remind you to register with Quatefen - Incredibly easy to use email and document security solution.<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "You had received an invitation for your email <b>" + toEmail + "</b>";
                    strHtmlMessage += " to join the Quatefen security infrastructure by your company's Quatefen Administrator. This invitation was sent to you on <b>" + strOriginalInviteSentDate + "</b><br/>";

                    // A reminder always goes out without the caller's preamble. Whatever was
                    // passed in, even a non-empty value, is replaced with an empty string before
                    // the send.
                    strPreamble = "";

                } else {
                    // The first-time welcome states that the company administrator registered
                    // toEmail. toEmail is shown in bold and inserted exactly as passed.
                    strHtmlMessage += "Welcome to Quatefen! - Incredibly easy to use email and document security solution.<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "Your company's Quatefen administrator has registered your email <b>" + toEmail + "</b> to join the Quatefen security infrastructure.";
                }

                strHtmlMessage += "<br/>";
                strHtmlMessage += "With this, a Quatefen Identity has been created for you<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You are just one step away from using a world class content security solution.<br/>";
                strHtmlMessage += "<br/>";

                // The register button is a one-cell table whose cell and anchor each carry the
                // full inline style: green background, white text, rounded corners and no
                // wrapping. Only the href is built at run time.
                strHtmlMessage += "                                                    <div align=\"center\">";
                strHtmlMessage += "                                                        <table width=\"0\" border=\"0\" cellspacing=\"5\" cellpadding=\"5\"><tr>";
                strHtmlMessage += "                                                                &nbsp;</td><td style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;";
                strHtmlMessage += "                                                                    -ms-border-radius: 10px; border-radius: 10px; background-color: #35cf35; color: #ffffff;";
                strHtmlMessage += "                                                                    padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;";
                strHtmlMessage += "                                                                    font-family: Helvetica, Arial, sans-serif; font-size: 12px;\" valign=\"Center\">";
                strHtmlMessage += "                                                                    <a style=\"background-color: #35cf35; color: #ffffff; padding: 8px; text-decoration: none;font-weight: bold";
                // The href is base URL + "IdentityAcceptance/Accept/" + reference. For a reference
                // "ABC123" and a base ending in "/", the path part of the link is
                // IdentityAcceptance/Accept/ABC123.
                strHtmlMessage += "                                                                        text-wrap: suppress; white-space: nowrap;\" href=\"" + strManagerURL + "IdentityAcceptance/Accept/" + strTemporaryReference + "\">";
                strHtmlMessage += "                                                                        >> REGISTER NOW <<</a>";
                strHtmlMessage += "                                                                </td>";
                strHtmlMessage += "                                                        </tr></table>";
                strHtmlMessage += "                                                    </div>";

                strHtmlMessage += "<br/>";

                // strAdminEmail is written twice as a mailto link alongside the fixed support
                // mailbox. This gives the recipient two contacts: the company administrator and
                // the support desk.
                strHtmlMessage += "Your Quatefen Corporate account is managed by <a href=\"mailto:" + strAdminEmail + "\">" + strAdminEmail + "</a>. If you have any queries or any issues please send an email to <a href=\"mailto:" + strAdminEmail + "\">" + strAdminEmail + "</a> or to <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                string strSubject = "Quatefen Identity Creation";

                // The subject changes only for reminders; otherwise it keeps the identity-creation
                // subject set just above.
                if (bReminderMail) { strSubject = "REMINDER - Please accept the invitation sent by your corporate administrator"; }

                // A null preamble becomes an empty string, so fnSendEmail always receives a string
                // for its seventh argument. In reminder mode the value is already empty, because
                // it was cleared earlier.
                if (string.IsNullOrEmpty(strPreamble)) strPreamble = "";
                // The call is positional. The fourth and fifth arguments are the reseller logo and
                // subdomain text, the sixth and fourteenth are strAdminEmail, the seventh is the
                // preamble, the tenth is strHybridPointURL, the fifteenth is the sender name, and
                // the last three are true. Reordering or dropping any argument silently changes
                // its meaning in the call.
                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, strAdminEmail, strPreamble, "", false, strHybridPointURL, "", false, false, strAdminEmail, strSenderName, true, true, true);
            }
            catch (System.Exception)
            {
            }
            // The value is true only when the send reported success. Every exception path returns
            // false.
            return bResult;
        }
        #endregion

        #region WELCOME EMAIL FOR QUATEFEN IDENTITY FROM EXTERNAL USERS
        /// <summary>
        /// Builds an HTML body and a plain-text body side by side from the same wording, then sends
        /// whichever the flags select. bHTML defaults to true and bTEXT to false. With both true
        /// the recipient gets two mails and the method returns the second send's result. With both
        /// false nothing is sent and it returns false. strAdditionalData takes the tenth argument
        /// position, where other builders pass strHybridPointURL.
        /// </summary>
        public static bool sendMail_WelcomeEmailToInvitation(string toEmail, string strTemporaryReference, string strPersonSendingInviteEmail, string strSenderName, string strPreamble, bool bReminderMail, string strOriginalInviteSentDate,string strAdditionalData, bool bHTML = true, bool bTEXT = false)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;
            try
            {
                string strHtmlMessage = "";
                string strTextMessage = "";
                // The reminder branch adds the banner, the inviter and the original date to both
                // bodies, and clears strPreamble so reminders carry no preamble. The text body
                // uses carriage-return line-feed pairs where the HTML uses <br/> tags.
                if (bReminderMail){

                    strHtmlMessage += "<br/><div style=\"width:100%;padding:5px;background-color:#ffffff;text-align:center;\"><span style=\"color:#cf3535\">REMINDER</span></div><br/>";

                    strHtmlMessage += "This is a reminder email to remind you to register with Quatefen - Incredibly easy to use email and document security solution.<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "You have received this invitation for your email <b>" + toEmail + "</b> to join the Quatefen security infrastructure. This invitation was sent by <b>" + strPersonSendingInviteEmail + "</b> on <b>" + strOriginalInviteSentDate + "</b><br/>";

                    // The plain-text body mirrors each HTML line, using \r\n in place of <br/>.
                    // Keep the two bodies in step when changing the wording, because either one
                    // may be the only version the recipient sees.
                    strTextMessage += "\r\nREMINDER\r\n\r\n";
                    strTextMessage += "This is a reminder email to remind you to register with Quatefen - Incredibly easy to use email and document security solution.\r\n";
                    strTextMessage += "\r\n";
                    strTextMessage += "You have received this invitation for your email:" + toEmail + " to join the Quatefen security infrastructure. This invitation was sent by " + strPersonSendingInviteEmail + " on " + strOriginalInviteSentDate + "\r\n";

                    strPreamble = "";

                }else{
                    // The first-time branch shows toEmail and the inviting address in both bodies
                    // and does not mention a date.
                    strHtmlMessage += "Welcome to Quatefen! - Incredibly easy to use email and document security solution.<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "Your email <b>" + toEmail + "</b> is invited to join the Quatefen security infrastructure. This invitation was sent by <b>" + strPersonSendingInviteEmail + "</b><br/>";

                    strTextMessage += "Welcome to Quatefen! - Incredibly easy to use email and document security solution.\r\n";
                    strTextMessage += "\r\n";
                    strTextMessage += "Your email " + toEmail + " is invited to join the Quatefen security infrastructure. This invitation was sent by " + strPersonSendingInviteEmail + "\r\n";
                }

                strHtmlMessage += "<br/>";
                strHtmlMessage += "With this invitation, a <b>Free Quatefen Identity</b> has been created for you<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You are just one step away from using a world class content security solution.<br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "                                                    <div align=\"center\">";
                strHtmlMessage += "                                                        <table width=\"0\" border=\"0\" cellspacing=\"5\" cellpadding=\"5\"><tr>";
                strHtmlMessage += "                                                                &nbsp;</td><td style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;";
                strHtmlMessage += "                                                                    -ms-border-radius: 10px; border-radius: 10px; background-color: #35cf35; color: #ffffff;";
                strHtmlMessage += "                                                                    padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;";
                strHtmlMessage += "                                                                    font-family: Helvetica, Arial, sans-serif; font-size: 12px;\" valign=\"Center\">";
                strHtmlMessage += "                                                                    <a style=\"background-color: #35cf35; color: #ffffff; padding: 8px; text-decoration: none;font-weight: bold";
                // This link uses the same base + IdentityAcceptance/Accept/ + reference pattern as
                // the domain welcome, so both invitation flows land on the same acceptance path.
                strHtmlMessage += "                                                                        text-wrap: suppress; white-space: nowrap;\" href=\"" + strManagerURL + "IdentityAcceptance/Accept/" + strTemporaryReference + "\">";
                strHtmlMessage += "                                                                        >> REGISTER NOW <<</a>";
                strHtmlMessage += "                                                                </td>";
                strHtmlMessage += "                                                        </tr></table>";
                strHtmlMessage += "                                                    </div>";

                strHtmlMessage += "<br/>";

                strHtmlMessage += "If you have any queries or any issues please email us at <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                strTextMessage += "\r\n";
                strTextMessage += "With this invitation, a Free Quatefen Identity has been created for you\r\n";
                strTextMessage += "\r\n";
                strTextMessage += "You are just one step away from using a world class content security solution.\r\n";
                strTextMessage += "\r\n";
                
                // Plain text has no anchors, so the text body prints the acceptance URL on its own
                // line for the reader to copy. It is built exactly like the HTML button's href.
                strTextMessage += "Copy and paste the following URL in a web browser to get started.\r\n";

                strTextMessage += "\r\n";
                strTextMessage += strManagerURL + "IdentityAcceptance/Accept/" + strTemporaryReference;
                strTextMessage += "\r\n";
                strTextMessage += "\r\n";

                strTextMessage += "If you have any queries or any issues please email us at support@securemail.example. We will be happy to answer any of your queries.\r\n";

                // Only reminders get a second, red button. It is a mailto link to a fixed
                // stop-reminders mailbox with a preset subject. The text body has no equivalent,
                // so a text-only reminder offers no way to stop reminders.
                if (bReminderMail){

                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "                                                    <div align=\"center\">";
                    strHtmlMessage += "                                                        <table width=\"0\" border=\"0\" cellspacing=\"5\" cellpadding=\"5\"><tr>";
                    strHtmlMessage += "                                                                &nbsp;</td><td style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;";
                    strHtmlMessage += "                                                                    -ms-border-radius: 10px; border-radius: 10px; background-color: #cf3535; color: #ffffff;";
                    strHtmlMessage += "                                                                    padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;";
                    strHtmlMessage += "                                                                    font-family: Helvetica, Arial, sans-serif; font-size: 12px;\" valign=\"Center\">";
                    strHtmlMessage += "                                                                    <a style=\"background-color: #cf3535; color: #ffffff; padding: 8px; text-decoration: none;font-weight: bold";
                    strHtmlMessage += "                                                                        text-wrap: suppress; white-space: nowrap;\" href=\"mailto: stopreminders@securemail.example?subject=Stop Reminders\">";
                    strHtmlMessage += "                                                                        >> CLICK HERE TO STOP REMINDERS <<</a>";
                    strHtmlMessage += "                                                                </td>";
                    strHtmlMessage += "                                                        </tr></table>";
                    strHtmlMessage += "                                                    </div>";

                }

                string strSubject = "Quatefen Invitation";
                if (bReminderMail) { strSubject = "REMINDER - Quatefen Invitation"; }
                // Normalises a null preamble to empty before either send. Reminder mode has
                // already emptied it.
                if (string.IsNullOrEmpty(strPreamble)) strPreamble = "";

                // The HTML send uses the inviting address as both the sixth and the fourteenth
                // argument, with strSenderName as the display name.
                if(bHTML){
                    bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", strPersonSendingInviteEmail, strPreamble, "", false, strAdditionalData, "", false, false, strPersonSendingInviteEmail, strSenderName, true, true, true);
                }
                // Differs from the HTML send only in the body and in the seventeenth argument,
                // which is false here and true there. If both flags are set, this result
                // overwrites the HTML send's result.
                if(bTEXT){
                    bResult = KMailer.fnSendEmail(toEmail, strSubject, strTextMessage, "", "", strPersonSendingInviteEmail, strPreamble, "", false, strAdditionalData, "", false, false, strPersonSendingInviteEmail, strSenderName, true, false, true);
                }
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        /// <summary>
        /// Sends a caller-built invitation body with the fixed invitation subject, using the same
        /// argument pattern as the text-only send above. It has no try/catch, so an exception from
        /// fnSendEmail propagates to the caller instead of becoming false.
        /// </summary>
        public static bool sendMail_WelcomeEmailToInvitation2(string toEmail, string strPersonSendingInviteEmail, string strSenderName, string strTextMessage, string strAdditionalData)
        {
            string strSubject = "Quatefen Invitation";
            return KMailer.fnSendEmail(toEmail, strSubject, strTextMessage, "", "", strPersonSendingInviteEmail, "", "", false, strAdditionalData, "", false, false, strPersonSendingInviteEmail, strSenderName, true, false, true);
        }
        #endregion
          
        #region FOR NEW QUATEFEN ACCOUNT (NOT DOMAIN ACCOUNT)
        /// <summary>
        /// Sends the welcome for a newly created standalone account. The body has the greeting, the
        /// login id and a link whose text and target are both the manager base URL. The sender
        /// address and display name are fixed. The sixteenth argument is false here, unlike the
        /// invitation builders.
        /// </summary>
        public static bool sendMail_NewQuatefenAccountCreation(string name, string toEmail, string loginid, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;
            try
            {
                // name passes through WebUtility.HtmlEncode, so markup characters show literally:
                // a name "A&B" is written as "A&amp;B" and displays as A&B.
                string strHtmlMessage = "Hello " + WebUtility.HtmlEncode(name) + ",<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Welcome to Quatefen!<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Your Quatefen Account has been successfully created with<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Login ID: <b>" + loginid + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You can start using Quatefen. You can login to your Quatefen Portal with the following link.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "\">" + strManagerURL + "</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";

                string strSubject = "Welcome to Quatefen";

                // No reseller logo or subdomain is passed; strHybridPointURL is the tenth
                // argument.
                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region FOR NEW QUATEFEN ACCOUNT (NOT DOMAIN ACCOUNT)
        /// <summary>
        /// Sends the registration mail with an email-confirmation button and download guidance. The
        /// confirmation link is base URL + "Services/Confirmation/" + strEncryptedData.
        /// strEncryptedData is concatenated without URL encoding, so it must already be valid in a
        /// URL path. The last argument is true, while the simpler account-created mail passes
        /// false.
        /// </summary>
        public static bool sendMail_NewQuatefenAccountWithIdentityCreation(string name, string toEmail, string loginid, string strEncryptedData, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Welcome to Quatefen! - Incredibly easy to use email and document security solution.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Your Quatefen Account has been successfully created.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Login ID          : <b>" + loginid + "</b>   <br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "                                                    <div align=\"center\">";
                strHtmlMessage += "                                                        <table width=\"0\" border=\"0\" cellspacing=\"5\" cellpadding=\"5\"><tr>";
                strHtmlMessage += "                                                                &nbsp;</td><td style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;";
                strHtmlMessage += "                                                                    -ms-border-radius: 10px; border-radius: 10px; background-color: #35cf35; color: #ffffff;";
                strHtmlMessage += "                                                                    padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;";
                strHtmlMessage += "                                                                    font-family: Helvetica, Arial, sans-serif; font-size: 12px;\" valign=\"Center\">";
                strHtmlMessage += "                                                                    <a style=\"background-color: #35cf35; color: #ffffff; padding: 8px; text-decoration: none;font-weight: bold";
                // Given a base ending in "/", the confirm link path reads Services/Confirmation/
                // followed by the caller's token, exactly as passed.
                strHtmlMessage += "                                                                        text-wrap: suppress; white-space: nowrap;\" href=\"" + strManagerURL + "Services/Confirmation/" + strEncryptedData + "\">";
                strHtmlMessage += "                                                                        >> CLICK HERE TO CONFIRM YOUR EMAIL <<</a>";
                strHtmlMessage += "                                                                </td>";
                strHtmlMessage += "                                                        </tr></table>";
                strHtmlMessage += "                                                    </div>";

                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You are now ready to send and receive secured emails! In addition to this, you also have 10GB of cloud storage to save your files in the cloud, which are encrypted and can be only access by you.<br/>";

                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";

                // Both download links are base URL + "downloads" and rely on fnGetManagerURL's
                // trailing slash. The Outlook paragraph and the desktop-client paragraph point to
                // the same page.
                strHtmlMessage += "If you are a Microsoft Outlook 2007, 2010 or 2013 user, then please download the Quatefen Addin for Microsoft Outlook and install it on your machine. Once this is installed, your Outlook is Quatefen Enabled Client. You can download the Quatefen Addin from <a href=\"" + strManagerURL + "downloads\">Downloads</a>.<br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "If you are not a Microsoft Outlook user and you use a web-based email clients, then you will have to download the Quatefen for Windows or Quatefen for Mac from <a href=\"" + strManagerURL + "downloads\">Downloads</a>. You will be able to open the secured attachment and view the contents.<br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "Quatefen lets you send and read secured emails using Microsoft Outlook, iOS Devices, Android Devices, Blackberry, Mac OSX and the Windows Phone.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "If you have any queries or any issues please email us at <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                string strSubject = "Quatefen Registration";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", true);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region PROFILE PASSWORD RESET
        /// <summary>
        /// Sends a self-service password-reset notice. It shows the temporary password in bold and,
        /// as the body states, withholds the login id. The link points to the bare manager base URL
        /// and shows fixed link text instead of the URL.
        /// </summary>
        public static bool sendMail_ProfilePasswordReset(string toEmail, string strTemporaryPassword, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Your Quatefen account password has been reset. For security reasons, we are not displaying your login id in this email. Please login to the Quatefen Manager Portal with your loginid and use the temporary password<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Temporary Password: <b>" + strTemporaryPassword + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You will have to change your password as soon as you login.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please open the following link in your browser<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "\">Login to Change Password</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "to login to your Manager Portal.";

                string strSubject = "Information: Profile password reset";

                // Uses the fixed notification sender, with strHybridPointURL in the tenth
                // position.
                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region EMAIL WHEN RESELLER IS CREATED
        /// <summary>
        /// Tells a new reseller their login id and temporary password and links to the manager base
        /// URL, with the URL shown as the link text. No subdomain replacement and no hybrid URL
        /// apply: the tenth argument is empty.
        /// </summary>
        public static bool sendMail_ResellerAccountCreated(string toEmail, string loginid, string strTemporaryPassword)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            bool bResult = false;
            try
            {
                string strHtmlMessage = "Welcome to Quatefen!<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You have been added as a Quatefen Reseller with<br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "Login ID: <b>" + loginid + "</b><br/>";
                strHtmlMessage += "Temporary Password: <b>" + strTemporaryPassword + "</b><br/>";

                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You will have to change your password as soon as you login.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please open the following link in your browser<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "\">" + strManagerURL + "</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "to login to your Manager Portal.";

                string strSubject = "Welcome to Quatefen";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }

        #endregion

        #region EMAIL WHEN DISTIBUTOR IS CREATED
        /// <summary>
        /// Has the same structure and arguments as the reseller mail above and differs only in the
        /// role named in the body. Changes to the shared layout need making in both.
        /// </summary>
        public static bool sendMail_DistributorAccountCreated(string toEmail, string loginid, string strTemporaryPassword)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            bool bResult = false;
            try
            {
                string strHtmlMessage = "Welcome to Quatefen!<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You have been added as a Quatefen Distributor with<br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "Login ID: <b>" + loginid + "</b><br/>";
                strHtmlMessage += "Temporary Password: <b>" + strTemporaryPassword + "</b><br/>";

                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You will have to change your password as soon as you login.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please open the following link in your browser<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "\">" + strManagerURL + "</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "to login to your Manager Portal.";

                string strSubject = "Welcome to Quatefen";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region EMAIL WHEN CORPORATE ACCOUNT IS CREATED
        /// <summary>
        /// Welcomes a new corporate administrator. The body shows the HTML-encoded company name,
        /// the login id and the temporary password, plus a login link built as the base URL, then
        /// "Account/al/", then strEncryptedData. The URL replacement runs before the try block, but
        /// String.Replace with a non-null search text does not throw there.
        /// </summary>
        public static bool sendMail_CorporateAdminAccountCreated(string toEmail, string company_name, string loginid, string strTemporaryPassword, string strEncryptedData, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText); 

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Welcome to Quatefen!<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You have been added as an Administrator for your company's Quatefen account with <br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Company Name: <b>" + WebUtility.HtmlEncode(company_name) + "</b><br/>";
                strHtmlMessage += "Login ID: <b>" + loginid + "</b><br/>";
                strHtmlMessage += "Temporary Password: <b>" + strTemporaryPassword + "</b><br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "<br/>";
                strHtmlMessage += "You will have to change your password as soon as you login.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please open the following link in your browse<br/>";
                strHtmlMessage += "<br/>";
                // The link path is Account/al/ followed by the caller's token, exactly as passed.
                // The token is not URL-encoded here, so it must already be URL-safe.
                strHtmlMessage += "<a href=\"" + strManagerURL + "Account/al/" + strEncryptedData + "\">LOGIN TO CHANGE PASSWORD</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "to login to your Manager Portal.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Please read the attached document to perfom a quick setup of your corporate account.";

                string strSubject = "Welcome to Quatefen";

                // The eleventh argument is a fixed local file path that the body calls the
                // attached setup document. Together with the ninth argument true and the trailing
                // false, true, false, this is the same pattern the signed-document mail uses for
                // its file. The method does not check that the file exists before sending.
                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", true, "", @"C:\keys\qg\Quatefen - Corporate Administrator - Quick Setup.pdf", false, false, "notifications@securemail.example", "Quatefen Security", false, true, false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }

        /// <summary>
        /// Same as the corporate administrator welcome except that the body says the account is an
        /// SOT account. The link, the fixed file path and all fnSendEmail arguments are identical,
        /// so changes to the shared flow need mirroring in both methods.
        /// </summary>
        public static bool sendMail_SOTCorporateAdminAccountCreated(string toEmail, string company_name, string loginid, string strTemporaryPassword, string strEncryptedData, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Welcome to Quatefen!<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You have been added as an Administrator for your company's Quatefen SOT account with <br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Company Name: <b>" + WebUtility.HtmlEncode(company_name) + "</b><br/>";
                strHtmlMessage += "Login ID: <b>" + loginid + "</b><br/>";
                strHtmlMessage += "Temporary Password: <b>" + strTemporaryPassword + "</b><br/>";
                strHtmlMessage += "<br/>";

                strHtmlMessage += "<br/>";
                strHtmlMessage += "You will have to change your password as soon as you login.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please open the following link in your browse<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "Account/al/" + strEncryptedData + "\">LOGIN TO CHANGE PASSWORD</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "to login to your Manager Portal.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Please read the attached document to perfom a quick setup of your corporate account.";

                string strSubject = "Welcome to Quatefen";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", true, "", @"C:\keys\qg\Quatefen - Corporate Administrator - Quick Setup.pdf", false, false, "notifications@securemail.example", "Quatefen Security", false, true, false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region CORPORATE ADMINISTRATOR ACTIVATION NEEDED - EMAIL TO ADMIN
        /// <summary>
        /// Tells an administrator that a user accepted an identity and needs a license assigned.
        /// strUserName is HTML-encoded; email and the inviter address are shown as passed. The link
        /// goes to base URL + "DomainEmailIdentities", after any subdomain replacement.
        /// </summary>
        public static bool sendMail_CorporateAdminIdentityActivationRequired(string toEmail, string strUserName, string email, string strPersonSendingInviteEmail,string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "The user with following details<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Name: <b>" + WebUtility.HtmlEncode(strUserName) + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "has accepted the Quatefen Identity for email <br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Email: <b>" + email + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "for Quatefen Activation.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "This user was invited by <b>" + strPersonSendingInviteEmail + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please login to the Manager Portal and <b>assign a license</b> to the Identity for the email account, so that the user can start using the Quatefen Security.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "The URL to the identities portal is <br/>";
                strHtmlMessage += "<br/>";
                // The identities page link relies on the trailing slash from fnGetManagerURL.
                // Replace keeps that slash because it touches only the text "manager".
                strHtmlMessage += "<a href=\"" + strManagerURL + "DomainEmailIdentities\">Click here to view your list of corporate identities</a><br/>";
                strHtmlMessage += "<br/>";

                string strSubject = "Information: Action Required";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region INFORM USER OF IDENTITY ADDED TO HIS ACCOUNT - EMAIL TO USER
        /// <summary>
        /// Tells a user that an identity under a corporate domain was added to their account and is
        /// waiting for the corporate administrator to activate it. The body names the identity
        /// address twice and the inviting address once, and carries no link. The reseller logo,
        /// subdomain text and strHybridPointURL are passed through to fnSendEmail.
        /// </summary>
        public static bool sendMail_InformUserOfNewIdentityAwaitingActivationFromAdmin(string toEmail, string strUserName, string email, string strInviteeEmail, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "The identity for email account <b>" + email + "</b> has been added to your Quatefen account. ";
                strHtmlMessage += "You were sent this invitation from <b>" + strInviteeEmail + "</b><br/><br/>";
                strHtmlMessage += "The email <b>" + email + "</b> belongs to a corporate account. ";
                strHtmlMessage += "You will have to wait until your corporate Quatefen administrator activates your account. Your corporate Quatefen administrator has been informed accordinlgy.<br/>";
                strHtmlMessage += "<br/>";

                string strSubject = "Information: New identity added to your account awaiting activation from administrator";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region INFORM CORPORATE ADMIN THAT USER HAS ACCEPTED THE INVITATION - EMAIL TO ADMIN
        /// <summary>
        /// An informational copy for the corporate administrator that a user accepted an identity;
        /// no action is asked. strUserName is HTML-encoded; the link shows and targets the possibly
        /// rebranded manager base URL.
        /// </summary>
        public static bool sendMail_InformCorporateAdminThatUserHasAcceptedTheInvitation(string toEmail, string strUserName, string email, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);

            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "The user with following details<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Name: <b>" + WebUtility.HtmlEncode(strUserName) + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "has accepted the Quatefen Identity for email <br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Email: <b>" + email + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "This is just for your information. No action is required.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "The URL to the portal is <br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "\">" + strManagerURL + "</a><br/>";
                strHtmlMessage += "<br/>";

                // The subject embeds the accepted address, so each acceptance gets its own subject
                // line, and an empty email yields a subject ending in "by ".
                string strSubject = "Information: Acceptance by " + email;

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region ADMIN ACTIVATION - EMAIL TO THE USER
        /// <summary>
        /// Confirms to the user that the administrator activated the identity for registeredEmail.
        /// No portal URL is built; the reseller logo, subdomain text and strHybridPointURL go
        /// straight through to fnSendEmail.
        /// </summary>
        public static bool sendMail_EmailIdentityActivatedByAdmin(string toEmail, string registeredEmail, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Your Quatefen Identity with<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Email: <b>" + registeredEmail + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "has been successfully <b>activated</b> by your company's Quatefen Administrator. You will now be able to receive secured emails on this email account.<br/>";

                string strSubject = "Information: Identity activated by Quatefen administrator";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region IDENTITY ACCESSED BY ADMIN - EMAIL TO USER
        /// <summary>
        /// A security notice that the company administrator accessed the identity for
        /// strEmailOfKeyRead to read mail or documents. The body is fixed apart from that address,
        /// and no link is included.
        /// </summary>
        public static bool sendMail_IdentityAccessedEmail(string toEmail, string strEmailOfKeyRead, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Your Quatefen Identity with<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Email: <b>" + strEmailOfKeyRead + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "has been accessed by the administrator of your company to read your email/document. <br/><br/><b>This is just a security information</b>.";
                strHtmlMessage += "<br/>";

                string strSubject = "Information: Identity Accessed";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region RESET USER PASSWORD BY ADMINISTRATOR - EMAIL TO USER
        /// <summary>
        /// Sends the temporary password set by a company administrator. The link targets the
        /// administrator login path under the possibly rebranded base URL.
        /// </summary>
        public static bool sendMail_PasswordResetByCorporateAdministrator(string toEmail, string strTemporaryPassword, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);
            if (!strManagerURL.EndsWith("/")) strManagerURL += "/";
            // Example: a base ending in "/" becomes base + "Account/admin". The slash check above
            // only matters if the base ever arrives without its trailing slash, and the final link
            // has none.
            strManagerURL += "Account/admin";
            
            bool bResult = false;
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Your Quatefen account password has been reset by the administrator of your company. For security reasons, we are not displaying your login id in this email. Please login to the Quatefen Manager Portal with your loginid and use the temporary password<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Temporary Password: <b>" + strTemporaryPassword + "</b><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You will have to change your password as soon as you login.<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "Please open the following link in your browse<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<a href=\"" + strManagerURL + "\">Login to Change Password</a><br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "to login to your Manager Portal and change your password.";

                string strSubject = "Information: Profile password reset";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region NOTIFY
        /// <summary>
        /// Sends an event notification for a reference. The body opens with an inline style block,
        /// then a banner sentence chosen by the event name, then a one-row table with recipient,
        /// time and reference, then a link to the notifications page. The subject combines refid
        /// and notification_event. A null notification_event throws at the first Equals call, which
        /// the outer catch turns into false.
        /// </summary>
        public static bool sendMail_Notify(string toEmail, string notification_datetime, string notification_from_email_identity, string refid, string details, string userhostaddress, string notification_event, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);

            bool bResult = false;
            try
            {
                string strHtmlMessage = "";

                // The style element defines the classes used below: tdStyle for the table cells,
                // caption for the red heading, start for the banner boxes, round for the red
                // rounded frame, and title and info for each cell's label and value. Renaming a
                // class here means renaming its uses below.
                strHtmlMessage += "<style type=\"text/css\">";
                strHtmlMessage += ".tdStyle {";
                strHtmlMessage += "\ttext-align: left;";
                strHtmlMessage += "\tbackground-color: rgb(230,230,230);";
                strHtmlMessage += "\tfont: Gotham, \"Helvetica Neue\", Helvetica, Arial, sans-serif;";
                strHtmlMessage += "\t-webkit-border-radius: 4px;";
                strHtmlMessage += "\t-moz-border-radius: 4px;";
                strHtmlMessage += "\t-ms-border-radius: 4px;";
                strHtmlMessage += "\tborder-radius: 4px;";
                strHtmlMessage += "}";
                strHtmlMessage += "caption {";
                strHtmlMessage += "\tcolor: #FFF;";
                strHtmlMessage += "\tbackground-color: rgb(207,53,53);";
                strHtmlMessage += "\tfont: Gotham, \"Helvetica Neue\", Helvetica, Arial, sans-serif;";
                strHtmlMessage += "\ttext-align: center;";
                strHtmlMessage += "\ttext-transform: capitalize;";
                strHtmlMessage += "}";
                strHtmlMessage += ".start {";
                strHtmlMessage += "\tpadding: 5px;";
                strHtmlMessage += "\ttext-align: center;";
                strHtmlMessage += "\tbackground-color: #ffffff;";
                strHtmlMessage += "\t-webkit-border-radius: 10px;";
                strHtmlMessage += "\t-moz-border-radius: 10px;";
                strHtmlMessage += "\t-ms-border-radius: 10px;";
                strHtmlMessage += "\tborder-radius: 10px;";
                strHtmlMessage += "\tcolor: #cf353535;";
                strHtmlMessage += "\tfont: Gotham, \"Helvetica Neue\", Helvetica, Arial, sans-serif;";
                strHtmlMessage += "\ttext-align: center;";
                strHtmlMessage += "\tcolor: #CF3535;";
                strHtmlMessage += "}";
                strHtmlMessage += ".round {";
                strHtmlMessage += "\ttext-align: center;";
                strHtmlMessage += "\tpadding: 2px;";
                strHtmlMessage += "\tbackground-color: rgb(207,53,53);";
                strHtmlMessage += "\t-ms-border-radius: 10px;";
                strHtmlMessage += "\t-webkit-border-radius: 10px;";
                strHtmlMessage += "\t-moz-border-radius: 10px;";
                strHtmlMessage += "\tborder-radius: 10px;";
                strHtmlMessage += "}";
                strHtmlMessage += ".title {";
                strHtmlMessage += "\ttext-transform: capitalize;";
                strHtmlMessage += "\tfont-size: small;";
                strHtmlMessage += "\tcolor: #999;";
                strHtmlMessage += "}";
                strHtmlMessage += ".info {";
                strHtmlMessage += "\tfont-family: Consolas, \"Andale Mono\", \"Lucida Console\", \"Lucida Sans Typewriter\", Monaco, \"Courier New\", monospace;";
                strHtmlMessage += "\tfont-size: medium;";
                strHtmlMessage += "}";
                strHtmlMessage += "</style>";
                strHtmlMessage += "<div class=\"start\">";
                // The event name is compared case-insensitively. "acknowledged" and "ACKNOWLEDGED"
                // both choose the acknowledgement sentence, and "Rejected" chooses the rejection
                // sentence.
                if (notification_event.Equals("ACKNOWLEDGED", System.StringComparison.OrdinalIgnoreCase))
                {
                    strHtmlMessage += "This is a notification to let you know that your email/document with the following details has been received by the intended recipient and has been acknowledged.";
                }
                else if (notification_event.Equals("REJECTED", System.StringComparison.OrdinalIgnoreCase))
                {
                    strHtmlMessage += "This is a notification to let you know that your email/document with the following details has been received by the intended recipient but the recipient has opted to REJECT the notification request.";
                }
                else {
                    // Any other event name falls back to a generic sentence that includes refid.
                    strHtmlMessage += "Notification for your email/document with reference: " + refid;
                }
                
                strHtmlMessage += "</div>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<div class=\"round\">";
                strHtmlMessage += "  <table width=\"100%\" border=\"0\" cellpadding=\"2\" cellspacing=\"2\">";
                strHtmlMessage += "    <caption style=\"font-size:x-large\">";
                // The caption shows the event name exactly as passed; the caption style only
                // capitalises it on display.
                strHtmlMessage += notification_event;
                strHtmlMessage += "    </caption>";

                // format for display only

                string strFormattedDate;
                DateTime dtManipulated;

                // Formatting is cosmetic, so it has its own try block. A failure here keeps the
                // original text and does not abort the mail.
                try
                {
                    strFormattedDate = "";

                    // TryParse and ToString both use the current culture. A parseable input is
                    // rewritten as a two-digit day, abbreviated month name, four-digit year and
                    // 24-hour time with seconds, for example "05 Mar" followed by the year and
                    // "14:03:09".
                    if (DateTime.TryParse(notification_datetime, out dtManipulated))
                    {
                        strFormattedDate = dtManipulated.ToString("dd MMM yyyy HH:mm:ss");
                    }

                    // The replacement happens only when formatting produced text. Unparseable or
                    // empty input is shown exactly as the caller passed it.
                    if (!string.IsNullOrEmpty(strFormattedDate))
                    {
                        notification_datetime = strFormattedDate;
                    }
                }
                catch (System.Exception)
                {
                }

                strHtmlMessage += "     <tr>";
                strHtmlMessage += "         <td class=\"tdStyle\" width=\"33%\"><span class=\"title\">Recipient</span><br/><span class=\"info\">" + notification_from_email_identity + "</span></td>";
                // The label says UTC, but the method does no time-zone conversion, so callers must
                // pass a UTC value for the label to hold.
                strHtmlMessage += "         <td class=\"tdStyle\" width=\"33%\"><span class=\"title\">Date and Time (UTC - Universal Time Coordinated)</span><br/><span class=\"info\">" + notification_datetime + "</span></td>";
                strHtmlMessage += "         <td class=\"tdStyle\" width=\"33%\"><span class=\"title\">Reference</span><br/><span class=\"info\">" + refid + "</span></td>";
                strHtmlMessage += "     </tr>";
                strHtmlMessage += "  </table>";
                strHtmlMessage += "</div>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<div class=\"start\">";
                // The link is base URL + "Notifications/?id=" + refid. refid is not URL-encoded,
                // so it must already be valid in a query string.
                strHtmlMessage += "You can view all references to this notifications and other notifications from <a href=\"" + strManagerURL + "Notifications/?id=" + refid + "\">VIEW NOTIFICATION</a>";
                strHtmlMessage += "</div>";

                // The subject shows both refid and the event name unformatted.
                string strSubject = "Notification for Reference ID:" + refid + ". Event: " + notification_event;
                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region FUNCTION TO GET MANAGER URL
        /// <summary>
        /// Returns the portal base URL and never returns null or empty. A non-empty "manager_url"
        /// configuration value replaces the built-in default and gets a "/" appended if it lacks
        /// one, so a configured "base" comes back as "base/". If the value is empty or the read
        /// throws, the default is returned, and the default already ends in "/". Many builders
        /// append paths such as "downloads" directly and rely on that trailing slash.
        /// </summary>
        public static string fnGetManagerURL()
        {
            string strManagerURL = "https://manager.securemail.example/";
            try
            {
                string strTemp = ConfigReader.ConfigReader.fnReadWebConfigData("manager_url");
                if (!String.IsNullOrEmpty(strTemp))
                {
                    strManagerURL = strTemp;
                    if (!strManagerURL.EndsWith("/")) strManagerURL += "/";
                }
            }
            catch (System.Exception)
            {
            }
            return strManagerURL;
        }

        /// <summary>
        /// Private helper returning the "support_url" configuration value. Unlike fnGetManagerURL,
        /// any value the read returns replaces the default, including an empty one; the default
        /// survives only when the read throws. No trailing slash is added.
        /// </summary>
        static string fnGetSupportURL()
        {
            string strSupportURL = "http://support.securemail.example";
            try
            {
                
                 strSupportURL = ConfigReader.ConfigReader.fnReadWebConfigData("support_url");
                
            }
            catch (System.Exception)
            {
            }
            return strSupportURL;
        }
        #endregion

        #region IDENTITY UPGRADE TO PREMIUM - EMAIL
        /// <summary>
        /// Announces a Premium upgrade for strIdentityEmail. isTrial selects both the body and the
        /// subject. The trial body adds the one-year complimentary notice and the trial subject
        /// says so. Both bodies end with the single break added after the branch.
        /// </summary>
        public static bool sendMail_IdentityUpgradedToPremium(string toEmail, string strIdentityEmail, bool isTrial = false)
        {
            bool bResult = false;
            try
            {
                string strHtmlMessage = "";
                string strSubject = "";
                
                if (!isTrial)
                {
                    strHtmlMessage = "Hello,<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "Congratulations! Your email identity with email address <b>" + strIdentityEmail + "</b> has been upgraded to Premium. You will now be able to use the complete potential of Quatefen with all its tools and services.";
                    strSubject = "Premium Service Upgrade";
                }
                else
                {
                    strHtmlMessage = "Hello,<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "Congratulations! Your email identity with email address <b>" + strIdentityEmail + "</b> has been upgraded to Premium. You will now be able to use the complete potential of Quatefen with all its tools and services.<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "<br/>";
                    strHtmlMessage += "This is a complimentary upgrade which is only valid for <b>1 year</b><br/>";
                    strHtmlMessage += "<br/>";

                    strSubject = "Complimentary 1 year Premium Service Upgrade";
                }

                strHtmlMessage += "<br/>";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion
        #region IDENTITY UPGRADE TO PREMIUM - EMAIL - INFORMS SENDER ABOUT THE UPGRADE
        /// <summary>
        /// Confirms to the person who made a complimentary upgrade that it was done. The subject is
        /// the fixed complimentary-upgrade text, a dash and strIdentityEmail, and the body asks for
        /// no action.
        /// </summary>
        public static bool sendMail_IdentityUpgradedToPremiumInformSender(string toEmail, string strIdentityEmail)
        {
            bool bResult = false;
            try
            {
                string strHtmlMessage = "";
                string strSubject = "";

                strSubject = "Complimentary 1 year Premium Service Upgrade - " + strIdentityEmail;

                strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "You have just done an complimentary upgrade to Premium for the Identity with email <b>" + strIdentityEmail + "</b>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += "This is just for your information, no action is required";
                strHtmlMessage += "<br/>";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region ACKNOWLEDGE FOR DELETION OF A IDENTITY - INFORMS REQUESTER
        /// <summary>
        /// Confirms an identity deletion to the requester. toEmail is both the recipient and the
        /// address printed as the requester. deletionDetails is inserted between two horizontal
        /// rules exactly as passed, so callers supply it as ready HTML.
        /// </summary>
        public static bool sendMail_InformDeletionToRequester(string toEmail, string emailToBeDeleted, string deletionDetails)
        {
            bool bResult = false;
            try
            {
                string strHtmlMessage = "";
                string strSubject = "Email Identity Deletion Notice";

                strHtmlMessage += "This is to inform you that as per your request the email identity with the following details has been removed from the Quatefen System.<br/><br/><br/>";
                strHtmlMessage += "Email: <b>" + emailToBeDeleted + "</b></br>";
                strHtmlMessage += "Requester's Email: <b>" + toEmail + "</b></br></br>";
                strHtmlMessage += "Deletion Details: <hr/>" + deletionDetails +"<hr/>";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region INFORM CORPORATE ADMIN ABOUT AD CONNECTOR PROBLEMS
        /// <summary>
        /// Relays an AD connector message to a corporate administrator. The body is only a greeting
        /// plus strMessage, which the caller supplies as ready HTML. The subject is fixed, and the
        /// reseller logo, subdomain text and strHybridPointURL pass through.
        /// </summary>
        public static bool sendMail_InformCorporateAdminAboutADConnectorProblems(string toEmail, string strEmail, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strMessage, string strHybridPointURL)
        {
            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += strMessage;
                strHtmlMessage += "<br/>";

                string strSubject = "Quatefen AD Connector: Information";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM CORPORATE ADMIN ABOUT THE PASSWORD RECOVERY REQUEST BY A USER ON A AD HYBRID INTERFACE.        
        /// <summary>
        /// Sends two mails in order: first a notice to the user that the administrator was
        /// informed, then the reset request to strAdminEmail, with a link to DomainEmailIdentities
        /// under the caller-supplied strManagerURL. bResult holds the first send's result until the
        /// second overwrites it. If the second step throws, for example on a null strManagerURL,
        /// the user mail has already gone out and the method returns the first send's result.
        /// </summary>
        public static bool sendMail_PasswordRecoveryEmailHybridUserAdminWillReset(string toEmail, string strManagerURL, string strAdminEmail, string strHybridPointURL)
        {
            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>You have requested a password recovery for your Quatefen Account. If you have not done so, then please ignore this email.<br/>";
                
                strHtmlMessage += "<br/><b>******************************************</b>";
                strHtmlMessage += "<br/><b>DEBUG INFO: " + toEmail + "</b>";
                strHtmlMessage += "<br/><b>******************************************</b>";
                
                strHtmlMessage += "<br/>Your corporate administrator has been informed of this password request.<br/><br/>";
                
                strHtmlMessage += "<br/>";
                strHtmlMessage += "If you have any queries or any issues please email us at <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                string strSubject = "Quatefen Password Recovery";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);

                // Send this to Admin

                strHtmlMessage = "Hello,<br/><br/>You have a request to reset the password for identity <b>" + toEmail + "</b>. Please perform a password reset for this user using the Manager Portal<br/><br/>";

                strHtmlMessage += "<br/><b>******************************************</b>";
                strHtmlMessage += "<br/><b>DEBUG INFO: " + toEmail + "</b>";
                strHtmlMessage += "<br/><b>******************************************</b>";

                // Normalises the caller's URL so the appended page name forms a path: "base"
                // becomes "base/", then "base/DomainEmailIdentities".
                if (!strManagerURL.EndsWith("/")) strManagerURL += "/";
                strHtmlMessage += "<a href=\"" + strManagerURL + "DomainEmailIdentities\">OPEN MANAGER TO EDIT IDENTITY</a>";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "If you have any queries or any issues please email us at <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                strSubject = "Quatefen Password Recovery Request";
                
                // Goes to strAdminEmail rather than toEmail. The return value reflects this
                // administrator mail only.
                bResult = KMailer.fnSendEmail(strAdminEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);           
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO USER FOR PASSWORD RECOVERY
        /// <summary>
        /// Sends the recovery link built from the caller-supplied strManagerURL and
        /// strRecoveryCode. The two-hour validity exists only in the text; this method does not
        /// track expiry. A null strManagerURL throws at EndsWith, which the catch turns into false
        /// before anything is sent.
        /// </summary>
        public static bool sendMail_PasswordRecoveryEmail(string toEmail, string strRecoveryCode, string strManagerURL, string strHybridPointURL)
        {
            bool bResult = false;

            try
            {
                // Example: a caller passing "base" gets the link "base/Services/S/" followed by
                // the recovery code. The code is not URL-encoded, so it must already be URL-safe.
                if (!strManagerURL.EndsWith("/")) strManagerURL += "/";
                string strHtmlMessage = "Hello,<br/><br/>You have requested a password recovery for your Quatefen Account. If you have not done so, then please ignore this email else please click on the following link to start your recovery process.<br/>";

                strHtmlMessage += "<br/><b>******************************************</b>";
                strHtmlMessage += "<br/><b>DEBUG INFO: " + toEmail + "</b>";
                strHtmlMessage += "<br/><b>******************************************</b>";

                strHtmlMessage += "<br/>Please note this password reset link is valid for <b>2 hours</b> after which it will expire.<br/><br/>";

                strHtmlMessage += "<a href=\"" + strManagerURL + "Services/S/" + strRecoveryCode + "\">Start Password Recovery Process</a>";
                strHtmlMessage += "<br/><br/>";

                strHtmlMessage += "If you have any queries or any issues please email us at <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                string strSubject = "Quatefen Password Recovery";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO USER FOR PASSWORD RECOVERY (RESELLERS ONLY)
        /// <summary>
        /// Handles a reseller's reset request in two steps. It first confirms to the reseller that
        /// the request was logged, and only if that send succeeds does it alert the support
        /// mailbox. The return value is false if the first send failed; otherwise it is the result
        /// of the support alert.
        /// </summary>
        public static bool sendMail_PasswordRecoveryForReseller(string toEmail)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>You have requested a password reset for your Quatefen Account. We have recorded this request and the Quatefen Support Team will perform the password reset after verification for you within next 24 hours.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "If you have any queries or any issues please email us at <a href=\"mailto:support@securemail.example\">support@securemail.example</a>. We will be happy to answer any of your queries.<br/>";

                string strSubject = "Quatefen Password Recovery";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

                // Inform Team

                if (bResult)
                {
                    // The support alert shows the reseller's address and asks staff to confirm by
                    // phone before resetting.
                    strHtmlMessage = "The reseller with email1 address as <b>" + toEmail + "</b> has requested a password reset. Please call the reseller and confirm this request before resetting the password";
                    strHtmlMessage += "<br/><br/>";

                    // This overwrites bResult, so a delivered reseller confirmation followed by a
                    // failed support alert returns false.
                    bResult = KMailer.fnSendEmail("support@securemail.example", "Request for password reset", strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

                }

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO USER TO INFORM INVITEE EMAIL ADDRESS IS INVALID
        /// <summary>
        /// Tells the inviter that the invitation to emailAddressOfRecepient could not be delivered
        /// and that the auto-created identity was deleted. The address is shown as passed; the rest
        /// of the text, including the whitelist instructions, is fixed.
        /// </summary>
        public static bool sendMail_InformInviteeEmailInvalid(string toEmail, string emailAddressOfRecepient, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>You had sent a Quatefen invitation to <b>" + emailAddressOfRecepient + "</b>. Unfortunately, our mail server failed to deliver the invitation email to this account. The reason for this failure could be that the email account is invalid or the email account does not exists.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Alternatively the invitation email could have been marked as SPAM by your recepient's email server. In this case you will have to inform your recepient to ensure that the email coming from <b>donotreply@securemail.example</b> needs to be added in his whitelist. You can then resend the invite. For further details, please ask our specialists at <b>support@securemail.example</b>";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "We have deleted the identity for this user which is automatically created when you send him an invite.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "This implies that there is a possibility that the secured email or secured document that you have sent with this invite, may not be openable by the recepient. Please make note of this.";

                string strSubject = "Failure to send your invitation";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO USER TO INFORM HIM TO BACKUP HIS IDENTITIES
        /// <summary>
        /// Reminds a user to back up identities. user_type chooses the maintenance page linked from
        /// the body.
        /// </summary>
        public static bool sendMail_ReminderForBackup(string toEmail, int user_type, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "This is a reminder email to tell you to please backup your identities.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Quatefen does not store any passwords and your identities are encrypted and secured using your password. Hence we cannot reset your password unless you have backed up your identitites. The backed up identity file is required to restore your password in case you forget your password. Quatefen will not be responsible for any loss of data in case you have not backed up your identities and have forgotten your password.";
                strHtmlMessage += "<br/><br/>";
                
                // Only user_type 3 links to DomainEmailIdentities/Maintenance; every other value,
                // including 0 and negative numbers, links to UserEmailIdentities/Maintenance.
                if(user_type==3){
                    strHtmlMessage += "To backup your identities now please <a href=\"" + strManagerURL + "DomainEmailIdentities/Maintenance\">CLICK HERE</a>";
                }else{
                    strHtmlMessage += "To backup your identities now please <a href=\"" + strManagerURL + "UserEmailIdentities/Maintenance\">CLICK HERE</a>";
                }

                string strSubject = "Please backup your identities";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO USER TO INFORM HIM ABOUT CANCELLATION OF HIS PREVIOUS INVITE
        /// <summary>
        /// Tells the inviter that an invitation was withdrawn after going unaccepted. The 180-day
        /// figure is fixed text; this method computes no elapsed time from dateTime, which is only
        /// displayed.
        /// </summary>
        public static bool sendMail_SendEmailToUserToInformCancellationOfHisInvite(string toEmail, string strEmailAddressOfThePersonInvited, DateTime dateTime, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                // dateTime is formatted as two-digit day, two-digit month and four-digit year
                // separated by hyphens, so day 5 of month 3 prints as "05-03-" followed by the
                // year.
                strHtmlMessage += "You had send a Quatefen Invitation to <b>" + strEmailAddressOfThePersonInvited + "</b> on <b>" + dateTime.ToString("dd-MM-yyyy") + "</b>";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Since the user has not accepted your invitation for the past 180 days, we are deleting the Invitation for security reasons. If you still need to send a secured email or document to this email address, you will have to resend a fresh invite and get the user to accept the invitation.";
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Quatefen Invitation Notice";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        /// <summary>
        /// Tells the inviter an invitation was withdrawn because the mail bounced, optionally
        /// showing the bounce reason. Compared with the cancellation mail above, it uses the
        /// do-not-reply sender address instead of the notifications sender, and its last argument
        /// is true.
        /// </summary>
        public static bool sendMail_SendEmailToUserToInformCancellationOfHisInviteDueToMailBoucneBack(string toEmail, string strEmailAddressOfThePersonInvited, DateTime dateTime, string strHybridPointURL, string strBoucnedReason = "")
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "You had send a Quatefen Invitation to <b>" + strEmailAddressOfThePersonInvited + "</b> on <b>" + dateTime.ToString("dd-MM-yyyy") + "</b>";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Quatefen has tried to send an invitation to this email address and the mail has been returned as un-delivered. Hence we are deleting the Invitation for security reasons. If you still need to send a secured email or document to this email address, you will have to resend a fresh invite to the right email address.";
                strHtmlMessage += "<br/><br/>";
                if (!String.IsNullOrEmpty(strBoucnedReason)) {
                    // Encoding happens before the line-feed swap on purpose. Inserting <br/> first
                    // would let HtmlEncode turn those tags into visible "&lt;br/&gt;" text.
                    // Example: "Mailbox full" and "retry" separated by a line feed become "Mailbox
                    // full<br/>retry". Carriage returns are left in place.
                    strHtmlMessage += WebUtility.HtmlEncode(strBoucnedReason).Replace("\n", "<br/>");
                }
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Quatefen Invitation Cancellation Notice";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "donotreply@securemail.example", "Quatefen Security", true);
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM USER THAT ADMIN HAS ADDED A SMIME KEY TO HYS QUATEFENRING
        /// <summary>
        /// Tells a user the administrator added an S/MIME key with the given serial to their key
        /// ring and asks them to log in to finish the integration. The LOGIN link calls
        /// fnGetManagerURL again, which gives the same value as strManagerURL because no subdomain
        /// replacement applies here.
        /// </summary>
        public static bool sendMail_InformUserThatSMIMEKeyIsAddedByAdmin(string toEmail, string serial, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "The Quatefen Administrator of your company has added an SMIME key to your QuatefenRing with serial no <b>" + serial + "</b>.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Please click on the following link and authenticate to the Quatefen Manager Portal to complete the integration into your account. Once you have completed this integration, you will be able to start using the key to open emails which are secured using this SMIME key in Microsoft Outlook.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "<a href=\"" + fnGetManagerURL() + "\">LOGIN</a>";                
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Addition of key to your QuatefenRing by Administrator";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM ADMIN THAT A USER HAS ADDED A SMIME KEY TO THEIR QUATEFENRING
        /// <summary>
        /// Tells an administrator that the user strUserEmailAddress added an S/MIME key with the
        /// given serial. It states the key joins the corporate key ring at the administrator's next
        /// portal login. The body has no link.
        /// </summary>
        public static bool sendMail_InformAdminThatSMIMEKeyIsAddedByUser(string toEmail, string strUserEmailAddress, string serial, string strHybridPointURL)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "The user with Email Identity <b>" + strUserEmailAddress + "</b> has added an SMIME key to his QuatefenRing with serial no <b>" + serial + "</b>.";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "This key will be added to your Corporate QuatefenRing next time you login to the Quatefen Manager Portal.";
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Addition of key to your corporate QuatefenRing";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM USER THAT HE HAS A NEW ACCOUNT
        /// <summary>
        /// Tells a user that their identity was split into a separate account because the domain's
        /// corporation set up its own server. It gives the new login id and says the password is
        /// unchanged. No hybrid URL is passed: the tenth argument is empty.
        /// </summary>
        public static bool sendMail_InfomUserThatNewAccountCreated(string toEmail, string strNewLoginID)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "This is to inform you that, your identity with email address <b>" + toEmail + "</b> has been converted into an independent account. This has been affected as the corporate that holds the domain for this email identity has setup the Quatefen Hybrid Server in their enviornment. <br/><br/>";
                strHtmlMessage += "The new Login id for your account is <b>" + strNewLoginID + "</b>. The password for this account is same as that of your other account and it has not been changed.<br/><br/>";
                strHtmlMessage += "For more details please contact your corporate Quatefen Administrator";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Please note your other Quatefen Account that you currently use still remains same and only your new account is created with the new login id.";
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Creation of new Quatefen Account";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM USER THAT HE HAS A NEW ACCOUNT FOR DOMAIN MIGRATION
        /// <summary>
        /// Same shape as the previous mail, but the reason given is conversion to a corporate
        /// account, and it names strCorporateAccount. It also passes no hybrid URL.
        /// </summary>
        public static bool sendMail_InfomUserThatNewAccountCreatedForDomainMigration(string toEmail, string strNewLoginID, string strCorporateAccount)
        {
            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            bool bResult = false;

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "This is to inform you that, your identity with email address <b>" + toEmail + "</b> has been converted into an independent account. This has been affected as your account has been converted into a corporate account.<br/><br/>";
                strHtmlMessage += "This identity is now under the corporate <b>" + strCorporateAccount + "</b><br/><br/>";
                strHtmlMessage += "The new Login id for your account is <b>" + strNewLoginID + "</b>. The password for this account is same as that of your other account and it has not been changed.<br/><br/>";
                strHtmlMessage += "For more details please contact your corporate Quatefen Administrator";
                strHtmlMessage += "<br/><br/>";
                strHtmlMessage += "Please note your other Quatefen Account that you currently use still remains same and only your new account is created with the new login id.";
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Creation of new Quatefen Account";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM USER THAT HE WAS MOVED TO A NEW ACCOUNT FOR DOMAIN MIGRATION        
        /// <summary>
        /// Tells a user the identity toEmail was moved, not copied, into the corporate account
        /// strCorproateAccountName, and that login details are unchanged. strHybridPointURL is
        /// passed through.
        /// </summary>
        public static bool sendMail_InfomUserForDomainMigration(string toEmail, string strCorproateAccountName, string strHybridPointURL)
        {
            bool bResult = false;

            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "This is to inform you that, your identity with email address <b>" + toEmail + "</b> has been <b>moved</b> into a corporate account.<br/><br/>";
                strHtmlMessage += "This identity is now under the corporate <b>" + strCorproateAccountName + "</b><br/><br/>";
                strHtmlMessage += "Please note there is <b>no</b> change in your login credentais.";
                strHtmlMessage += "<br/><br/>";

                string strSubject = "Transfer of Quatefen Identity to Corporate Account";

                bResult = KMailer.fnSendEmail(toEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM SUPPORT TEAM/RELEASE TEAM A UPGRADE HAS BEEN DONE ON QUATEFEN SERVERS
        /// <summary>
        /// Sends the caller's upgrade log body to two fixed log mailboxes, with the server name in
        /// the subject. Both sends are attempted in order, and the return value reflects only the
        /// second; an exception in the first skips the second and returns false.
        /// </summary>
        public static bool sendMailConfirmingUpgradeDone(string servername, string strHtmlMessage)        
        {
            bool bResult = false;

            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            try
            {                

                bResult = KMailer.fnSendEmail("upgrade-log1@securemail.example", "Site Upgrade Log:" + servername, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

                bResult = KMailer.fnSendEmail("upgrade-log2@securemail.example", "Site Upgrade Log:" + servername, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM DISTRIBUTOR ABOUT A NEW CORPORATE ACCOUNT CREATION BY RESELLER
        /// <summary>
        /// Tells a distributor that a reseller created a corporate account. nameOfReseller and
        /// company_name are HTML-encoded in the body; the other fields are shown as passed. The
        /// subject uses the unencoded reseller name.
        /// </summary>
        public static bool sendMail_CorporateAdminAccountCreatedInformDistributor(string emailOfDistributor, string nameOfReseller, string company_name, string loginid, string license_type_name, string days, string start_date, string users, bool bRaiseInvoice, string subscription_no)
        {
            bool bResult = false;

            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "This is to inform you that, your reseller <b>" + WebUtility.HtmlEncode(nameOfReseller) + "</b> has created a new corporate account with the following details:<br/><br/>";
                strHtmlMessage += "Company Name: <b>" + WebUtility.HtmlEncode(company_name) + "</b><br/>";
                strHtmlMessage += "Login ID: <b>" + loginid + "</b><br/>";
                strHtmlMessage += "License Name: <b>" + license_type_name + "</b><br/>";
                strHtmlMessage += "Days: <b>" + days + "</b><br/>";
                strHtmlMessage += "Start Date: <b>" + start_date + "</b><br/>";
                strHtmlMessage += "License Count: <b>" + users + "</b><br/>";
                strHtmlMessage += "Subscription No: <b>" + subscription_no + "</b><br/><br/><br/>";

                string strSubject = "Information: Creation of new Corporate Account by " + nameOfReseller;

                // When an invoice is needed, a banner is appended and the subject is replaced.
                // Example: users "10" and days "365" produce the banner text "RAISE AN INVOICE FOR
                // 10 LICENSES FOR 365 DAYS TO" followed by the encoded reseller name.
                if (bRaiseInvoice)
                {
                    strHtmlMessage += "************ <b> YOU NEED TO RAISE AN INVOICE FOR " + users + " LICENSES FOR " + days + " DAYS TO " + WebUtility.HtmlEncode(nameOfReseller) + "</b> ************";

                    strSubject = "Invoice needs to be raised for new subscription account creation by " + nameOfReseller;
                }

                bResult = KMailer.fnSendEmail(emailOfDistributor, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO INFORM DISTRIBUTOR ABOUT A CORPORATE LICENSE ALLOCATION BY RESELLER
        /// <summary>
        /// Mirrors the new-account distributor mail for an additional license allocation.
        /// corporateaccount_id fills the Login ID line, and the invoice banner and subject swap
        /// follow the same rule when bRaiseInvoice is true.
        /// </summary>
        public static bool sendMail_CorporateLicenseAssignedInformDistributor(string emailOfDistributor, string nameOfReseller, string corporate_name, string corporateaccount_id, string license_type_name, string days, string start_date, string users, bool bRaiseInvoice, string subscription_no)
        {
            bool bResult = false;

            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();

            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += "This is to inform you that, your reseller <b>" + WebUtility.HtmlEncode(nameOfReseller) + "</b> has assigned a new license with the following details:<br/><br/>";
                strHtmlMessage += "Company Name: <b>" + WebUtility.HtmlEncode(corporate_name) + "</b><br/>";
                strHtmlMessage += "Login ID: <b>" + corporateaccount_id + "</b><br/>";
                strHtmlMessage += "License Name: <b>" + license_type_name + "</b><br/>";
                strHtmlMessage += "Days: <b>" + days + "</b><br/>";
                strHtmlMessage += "Start Date: <b>" + start_date + "</b><br/>";
                strHtmlMessage += "License Count: <b>" + users + "</b><br/>";
                strHtmlMessage += "Subscription No: <b>" + subscription_no + "</b><br/><br/><br/>";

                string strSubject = "Information: New license assignment by " + nameOfReseller;

                if (bRaiseInvoice)
                {
                    strHtmlMessage += "************ <b> YOU NEED TO RAISE AN INVOICE FOR " + users + " LICENSES FOR " + days + " DAYS TO " + WebUtility.HtmlEncode(nameOfReseller) + "</b> ************";

                    strSubject = "Invoice needs to be raised for additional subscription license allocation by " + nameOfReseller;
                }

                bResult = KMailer.fnSendEmail(emailOfDistributor, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);

            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO RESELLERS REGARDING LICENSE EXPIRATION
        /// <summary>
        /// Wraps the caller's message after a greeting and sends it with the caller's subject. No
        /// link is added and no hybrid URL is passed.
        /// </summary>
        public static bool sendMail_license_expiry_notice(string strEmail, string strSubject, string strMessage)
        {
            bool bResult = false;

            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();
            try
            {
                string strHtmlMessage = "Hello,<br/><br/>";
                strHtmlMessage += strMessage;
                bResult = KMailer.fnSendEmail(strEmail, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }

            return bResult;
        }
        #endregion

        #region EMAIL TO QUATEFEN SENDING EMAIL TO A DOMAIN that has its own hybrid
        /// <summary>
        /// Sends a caller-built body and subject. strFrom goes in both the sixth and the fourteenth
        /// (sender) positions, with strSenderName as the display name, and the sixteenth argument
        /// is true.
        /// </summary>
        public static bool fnSendGSSNotification(string strTo, string strFrom, string strSenderName, string strHtmlMessage, string strSubject, string strHybridPointURL)
        {
            bool bResult = false;

            string strManagerURL = fnGetManagerURL();
            string strSupportURL = fnGetSupportURL();
            try
            {
                bResult = KMailer.fnSendEmail(strTo, strSubject, strHtmlMessage, "", "", strFrom, "", "", false, strHybridPointURL, "", false, false, strFrom, strSenderName, true);
            }
            catch (System.Exception) {
            }
            return bResult;
        }
        #endregion

        #region INVITE AS BETA TESTER
        /// <summary>
        /// Sends the beta program invitation to strEmailAddress, with that address printed in bold.
        /// The method is void, so the send result is discarded and any exception is swallowed;
        /// callers cannot tell whether the mail went out. The portal host in the text is fixed and
        /// does not come from fnGetManagerURL.
        /// </summary>
        public static void sendMail_InformAboutBetaProgram(string strEmailAddress)
        {
            try
            {
                string strSubject = "Invitation to Quatefen Beta Program";
                string strMessage = "<p>Hello,</p>";
                strMessage += "<p>We are happy to invite you to the <strong>Quatefen Beta Program</strong>.</p>";
                strMessage += "<p>The invitation is being sent for  <strong>" + strEmailAddress + "</strong>.</p>";
                strMessage += "<p>You are now ready to start testing the <strong>Quatefen Beta Products</strong>. If you start using the Beta Products you will be bound by our <strong>Quatefen Beta Testing Agreement</strong> (http://www.securemail.example/beta-testing-agreement/). If you do not accept this agreement, please let us know via email to support@securemail.example.</p>";
                strMessage += "<p>To start using the beta products, please login to the portal at <strong>https://manager.securemail.example</strong> and go to <strong>Downloads</strong>. Under Downloads, you will see a new tab called <strong>Additional Downloads</strong>. You will be able to see the list of all the software which are in the Beta stage and are released for beta testing.</p>";
                strMessage += "<p>Please let us know if you need any more help and we will be happy to help you.</p>";
                strMessage += "<p>&nbsp;</p>";

                KMailer.fnSendEmail(strEmailAddress, strSubject, strMessage, "", "", "", "", "", false, "","", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception) {
            }
        }
        #endregion

       #region SEND AN EXCEPTION TO EMAIL ADDRESS

        /// <summary>
        /// Mails strEmail as the body of an exception alert to a fixed mailbox. The ninth argument
        /// is true here, unlike most builders. The method is void and swallows every exception, so
        /// reporting a failure never throws back into the caller's error path.
        /// </summary>
        public static void fnSendExceptionEmail(string strEmail)
        {
            try
            {
                string strFromEmail = "notifications@securemail.example";
                try
                {
                    // The configured sender replaces the default whenever the read returns, even
                    // with an empty value. The default address survives only when the read throws.
                    strFromEmail = ConfigReader.ConfigReader.fnReadWebConfigData("notification_sender_email");
                }
                catch (System.Exception)
                {
                }
                KMailer.fnSendEmail("exceptions@securemail.example", "Exception Alert!", strEmail, "", "", "", "", "", true, "", "", false, false, strFromEmail, "Quatefen Security", false);
            }
            catch (System.Exception) { }
        }
        #endregion

        #region INFORM CORPORATE ADMINISTRATOR ABOUT LICENSE ASSIGNMENT
        /// <summary>
        /// Relays a caller-written license-assignment message to a corporate administrator. The
        /// body is a greeting plus strMessage, with the fixed subject "License assignment"; the
        /// reseller logo, subdomain text and strHybridPointURL pass through to fnSendEmail.
        /// </summary>
        public static bool sendMail_InformCorporateAdminThatWeHaveAssignedLicenses(string strAdministratorEmailAddress, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText ,string strMessage, string strHybridPointURL) {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "") strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);

            bool bResult = false;            
            try
            {
                string strHtmlMessage = "Hello,<br/>";
                strHtmlMessage += "<br/>";
                strHtmlMessage += strMessage;
                strHtmlMessage += "<br/>";

                string strSubject = "License assignment";

                bResult = KMailer.fnSendEmail(strAdministratorEmailAddress, strSubject, strHtmlMessage, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText, "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception) {}
            return bResult;
        }
        #endregion

        #region SEND VERIFICATION CODE TO EMAIL ADDRESS
        /// <summary>
        /// Sends the verification code in large red text under a short heading. The code is
        /// inserted as passed, and strHybridPointURL goes in the tenth position.
        /// </summary>
        public static bool sendMail_VerificationCode(string strEmail, string strVerificationCode, string strHybridPointURL) {
            bool bResult = false;
            try
            {
                string strMessage = "<span style=\"text-align:center;\">Your email verification code is as follows</span><br/>";
                strMessage += "<br/>";
                strMessage += "<span style=\"color:#CF3535;font-size:36pt;text-align:center;\">" + strVerificationCode + "</span><br/>";
                string strSubject = "Email Account Verification";
                bResult = KMailer.fnSendEmail(strEmail, strSubject, strMessage, "", "", "", "", "", false, strHybridPointURL, "", false, false, "notifications@securemail.example", "Quatefen Security", false);
            }
            catch (System.Exception)
            {
            }
            return bResult;
        }
        #endregion

        #region SEND GENERIC EMAIL MESSAGE TO ADDRESS
        /// <summary>
        /// Sends any caller-built body and subject from the configured notification sender, with
        /// the ninth argument true as in the exception alert. It is void and swallows every
        /// exception.
        /// </summary>
        public static void fnSendGenericEmail(string strEmailBody, string strEmailTo, string strSubject)
        {
            try
            {
                string strFromEmail = "notifications@securemail.example";
                try
                {
                    strFromEmail = ConfigReader.ConfigReader.fnReadWebConfigData("notification_sender_email");
                }
                catch (System.Exception)
                {
                }
                KMailer.fnSendEmail(strEmailTo, strSubject, strEmailBody, "", "", "", "", "", true, "", "", false, false, strFromEmail, "Quatefen Security", false);
            }
            catch (System.Exception) { }
        }
        #endregion

        #region FUNCTION TO SEND EMAIL TO SHARED ON SECURE SIGN      
        /// <summary>
        ///  Function to send email to shared on secure sign      
        /// </summary>
        public static bool sendMail_FileSharedforSigningNotification(string owner, string docRefNo, string signatoryName, string signatory, string docExt, string fileName, string documentMessage)
        {
            bool bResult = false;
            try
            {
                // The configured portal URL is the default for the signing link. It is replaced
                // below when owner and signatory are on different mail domains.
                string strManagerURL = KMailManager.fnGetManagerURL();

                // Host url change for quatefen and hybrid
                MailAddress maOwner = new MailAddress(owner);
                // MailAddress parsing throws FormatException on a malformed owner or signatory.
                // The outer catch turns that into false before anything is sent.
                MailAddress maSignatory = new MailAddress(signatory);
                // Host comparison ignores case, so hosts differing only in letter case count as
                // the same domain. Different domains switch the link base to the fixed public
                // portal URL.
                if (!maOwner.Host.Equals(maSignatory.Host, StringComparison.InvariantCultureIgnoreCase)) strManagerURL = "https://manager.securemail.example";

                string strHtmlMessage = "A document has been shared to you for signing. The details are:-<br/><br/>";
                strHtmlMessage += "<strong>Sender:</strong> <br/>" + WebUtility.HtmlEncode(owner) + "<br/><br>";
                // The message is HTML-encoded first and only then are \r\n pairs turned into
                // <br/>, so the inserted tags survive. A lone \n is left as is and does not break
                // the line in HTML.
                strHtmlMessage += "<strong>Message:</strong> <br/>" + WebUtility.HtmlEncode(documentMessage).Replace("\r\n", "<br/>");
                strHtmlMessage += "<br/><br/>";

                // Collects the seven values the signing page reads: owner, reference, a type of
                // "2", signatory, extension and two fixed flags. fnGetXml serialises them under
                // the root name "data". The XML is then encrypted with SymmIOS.Encrypt and
                // URL-encoded, so it travels as a single query value p.
                KParameterXmlGenerator hInnerParameters = new KParameterXmlGenerator();
                hInnerParameters.fnAddParameter("owner", owner, true);
                hInnerParameters.fnAddParameter("refno", docRefNo, true);
                hInnerParameters.fnAddParameter("type", "2", true);
                hInnerParameters.fnAddParameter("signatory", signatory, true);
                hInnerParameters.fnAddParameter("ext", docExt, true);
                hInnerParameters.fnAddParameter("isCallFromDefiner", "false", true);
                hInnerParameters.fnAddParameter("isCallFromMailLink", "true", true);
                
                string strMainParameterXML = hInnerParameters.fnGetXml("data", false);
                // The link is base + "/SecureSign/ShowCanvas?p=" + the encoded value. Only that
                // encoded value depends on the inputs.
                string strHref = strManagerURL + "/SecureSign/ShowCanvas?p=" + WebUtility.UrlEncode(SymmIOS.Encrypt(strMainParameterXML, Constants.IOSEXCHANGE));
                
                KHelper.fnCaptureInfoToLogs("href: " + strHref, false);

                strHtmlMessage += " <table align=\"center\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"25%\"><tbody><tr>";
                strHtmlMessage += "<td style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;";
                strHtmlMessage += "                                                                    -ms-border-radius: 10px; border-radius: 10px; background-color: #cf3533; color: #ffffff;";
                strHtmlMessage += "                                                                    padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;";
                strHtmlMessage += "                                                                    font-family: Helvetica, Arial, sans-serif; font-size: 12px;\" valign=\"top\">";
                strHtmlMessage += "                                                                    <a style=\"background-color: #cf3533; color: #ffffff; padding: 8px; text-decoration: none;";
                strHtmlMessage += "                                                                        text-wrap: suppress; white-space: nowrap;\" href=\"" + strHref + "\">";
                strHtmlMessage += "                                                                        Sign Document</a>";
                strHtmlMessage += "                                                                </td>";
                strHtmlMessage += " </tr></tbody></table>";

                string strSubject = "Document Shared for Signing";

                // Goes to the signatory with empty sender address and name arguments, unlike the
                // builders that pass the fixed notification sender.
                bResult = KMailer.fnSendEmail(signatory, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
            }
            catch (System.Exception) { }
            return bResult;
        }
        #endregion

        #region function to send email to owner on Docu sign status change      
        /// <summary>
        ///  Function to send email to send email to Owner once the documetn was individually signed on Docu sign      
        /// </summary>
        public static bool sendMail_DocuSignNotification(string owner, string docRefNo, string signatory, string fileName, string signatureMethod)
        {
            bool bResult = false;
            try
            {
                // Sends the signing update to the owner. fileName, signatory and signatureMethod
                // are HTML-encoded, and the subject is a fixed "Document Signed".
                string strManagerURL = KMailManager.fnGetManagerURL();

                string strHtmlMessage = "There is an update for you about the document you shared for signing. The details are:-<br/><br>";
                strHtmlMessage += "<strong>Document:</strong> <br/>" + WebUtility.HtmlEncode(fileName) + "<br/><br>";
                strHtmlMessage += "<strong>Signatory:</strong> <br/>" + WebUtility.HtmlEncode(signatory) + "<br/><br>";
                strHtmlMessage += "<strong>Signature Method:</strong> <br/>" + WebUtility.HtmlEncode(signatureMethod) + "<br/><br>";
                strHtmlMessage += "<br/>";

                string strSubject = "Document Signed";

                bResult = KMailer.fnSendEmail(owner, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
            }
            catch (System.Exception) { }
            return bResult;
        }
        #endregion

        #region function to send email to signatories on recall      
        /// <summary>
        ///  Function to send email to the signatories once the document is recalled by the owner      
        /// </summary>
        public static bool sendMail_DocuRecallNotification(string owner, string docRefNo, string signatories, string docExt, string fileName)
        {
            bool bResult = false;
            try
            {
                string strManagerURL = KMailManager.fnGetManagerURL();

                // The owner is HTML-encoded into a single recall line that every signatory
                // receives unchanged.
                string strHtmlMessage = "<strong>" + WebUtility.HtmlEncode(owner) + "</strong> has recalled  the document and is unavailable for signing.<br/>";
                string strSubject = "Recalled";
                // Trim(',') drops leading and trailing commas before the split, so "a,b," yields
                // two addresses. An inner ",," still yields an empty entry, and an empty list
                // yields one empty recipient.
                foreach (String signatory in signatories.Trim(',').Split(','))
                {
                    // Only this call passes true as the thirteenth argument. Each loop pass
                    // overwrites bResult, so the method returns the last signatory's result, and
                    // an exception stops the loop at that address.
                    bResult = KMailer.fnSendEmail(signatory, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, true, "notifications@securemail.example", "Quatefen Security", false);
                }
            }
            catch (System.Exception) { }
            return bResult;
        }
        #endregion

        #region FUNCTION TO SEND EMAIL TO Declined file shared on DocuSign      
        /// <summary>
        ///  Function to send email to Owner when file is declined on DocuSign      
        /// </summary>
        public static bool sendMail_DeclineFileSharedforSigningNotification(string owner, string docRefNo, string signatory, string fileName, string reason, string signatureMethod)
        {
            bool bResult = false;
            try
            {
                // Sends the decline notice to the owner. fileName, signatory, the reason and
                // signatureMethod are all HTML-encoded, and the subject is a fixed "Declined".
                string strManagerURL = KMailManager.fnGetManagerURL();

                string strHtmlMessage = "The document you shared for signing has been declined. The details are:-<br/><br/>";
                strHtmlMessage += "<strong>Document:</strong> <br/>" + WebUtility.HtmlEncode(fileName) + "<br/><br>";
                strHtmlMessage += "<strong>Signatory:</strong> <br/>" + WebUtility.HtmlEncode(signatory) + "<br/><br>";
                strHtmlMessage += "<strong>Reason for decline:</strong> <br/>" + WebUtility.HtmlEncode(reason) + "<br/><br>";
                strHtmlMessage += "<strong>Signature Method:</strong> <br/>" + WebUtility.HtmlEncode(signatureMethod) + "<br/>";

                strHtmlMessage += "<br/>";

                string strSubject = "Declined";

                bResult = KMailer.fnSendEmail(owner, strSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
            }
            catch (System.Exception) { }
            return bResult;
        }
        #endregion

        #region FUNCTION TO SEND EMAIL TO Signatory corresponding to each singnatory      
        /// <summary>
        ///  Function to send email to Signatory  when singnatory has signed on the Docu sign completed or Signed by one singnatory get    
        ///  as copy of dcosument already signed      
        /// </summary>
        public static bool sendMail_DocSignedNotificationToSignatories(string owner, string docRefNo, string signatories, string fileName, string documentPath, string signatureMethod, bool statusCompleted = false)
        {
            bool bResult = false;
            try
            {
                string strManagerURL = KMailManager.fnGetManagerURL();                
                string strHtmlMessage = string.Empty;

                // statusCompleted chooses the audience and the text. When true, the owner learns
                // all signatories have signed, with file name and method. When false, the signer
                // receives their own copy.
                if (statusCompleted)
                {
                    strHtmlMessage = "The enclosed secured document has been signed by all signatories. Details as under:<br/><br>";
                    strHtmlMessage += "<strong>Document:</strong> <br/>" + WebUtility.HtmlEncode(fileName) + "<br/><br>";
                    strHtmlMessage += "<strong>Signature Method:</strong> <br/>" + WebUtility.HtmlEncode(signatureMethod) + "<br/>";
                    strHtmlMessage += "<br/>";
                }
                else
                {
                    strHtmlMessage = "You have signed the document. <br/>Your copy of the signed document enclosed herewith.";
                    strHtmlMessage += "<br/><br/>";
                }

                string strSubject = statusCompleted ? "Document signed by all signatories" : "Your copy of signed document";

                // The recipient is owner when complete and otherwise the whole signatories string,
                // which is passed unsplit. documentPath fills the eleventh argument with the ninth
                // and seventeenth set to true, the same file-carrying pattern as the corporate
                // welcome.
                bResult = KMailer.fnSendEmail(statusCompleted ? owner : signatories, strSubject, strHtmlMessage, "", "", "", "", "", true, "", documentPath, false, false, "", "", false, true, false);
            }
            catch (System.Exception) { }
            return bResult;
        }
        #endregion

        //RMS EMAIL NOTIFICATIONS
        #region FUNCTION TO SEND REQUEST AUTHORIZATION EMAIL
        /// <summary>
        ///  Function to send email to send Request Authorization email      
        /// </summary>
        public static bool sendMail_RMSRequestSent(String strEmail, String requester, String sender, String gxkid, String requestid, String subject, String receipients, String reason)
        {
            // Asks strEmail to grant or deny forwarding a protected mail. All displayed values are
            // HTML-encoded. The Grant and Deny links each carry their own encrypted parameter
            // block; the two blocks hold the same six values and differ only in status.
            bool bResult = false;
            string strManagerURL = KMailManager.fnGetManagerURL();
            try
            {

                string strHtmlMessage = "<span style=\"text-align:center;\"><label style='font-weight:bold'>" + WebUtility.HtmlEncode(requester) + "</label> wants to forward a protected email with<br><br><label style='font-weight:bold'>Subject:</label><br>" + WebUtility.HtmlEncode(subject) + "<br><br><label style='font-weight:bold'>To:</label><br>" + WebUtility.HtmlEncode(receipients) + "<br><br><label style='font-weight:bold'>Reason:</label><br>" + WebUtility.HtmlEncode(reason) + "</span><br><br>";
                KParameterXmlGenerator hInnerParameters = new KParameterXmlGenerator();
                hInnerParameters.fnAddParameter("gxkid", gxkid, true);
                hInnerParameters.fnAddParameter("requestid", requestid, true);
                hInnerParameters.fnAddParameter("sender", sender, true);
                hInnerParameters.fnAddParameter("requester", requester, true);
                hInnerParameters.fnAddParameter("subject", subject, true);
                hInnerParameters.fnAddParameter("emails", receipients, true);                
                hInnerParameters.fnAddParameter("status", "Granted", true);
                string strMainParameterXML = hInnerParameters.fnGetXml("data", false);
                String strEmailSubject = "Authorised Data Distribution Request for forward permision";
                // The grant link is base + "/RMSRequest/Grant?p=" + the URL-encoded ciphertext.
                // Only the path, without the parameter, goes to the log.
                string strHref = strManagerURL + "/RMSRequest/Grant?p=" + WebUtility.UrlEncode(SymmIOS.Encrypt(strMainParameterXML, Constants.IOSEXCHANGE));
                KHelper.fnCaptureInfoToLogs("href: " + strManagerURL + "/RMSRequest/Grant", false);



                KParameterXmlGenerator hInnerParameters2 = new KParameterXmlGenerator();
                hInnerParameters2.fnAddParameter("gxkid", gxkid, true);
                hInnerParameters2.fnAddParameter("requestid", requestid, true);
                hInnerParameters2.fnAddParameter("sender", sender, true);
                hInnerParameters2.fnAddParameter("requester", requester, true);
                hInnerParameters2.fnAddParameter("subject", subject, true);
                hInnerParameters2.fnAddParameter("emails", receipients, true);                
                hInnerParameters2.fnAddParameter("status", "Denied", true);
                string strMainParameterXML2 = hInnerParameters2.fnGetXml("data", false);
                // Built exactly like the grant link but from the Denied block and the Deny path. A
                // change to the parameters must be made in both blocks, or the two links will
                // disagree.
                string strHref2 = strManagerURL + "/RMSRequest/Deny?p=" + WebUtility.UrlEncode(SymmIOS.Encrypt(strMainParameterXML2, Constants.IOSEXCHANGE));
                KHelper.fnCaptureInfoToLogs("href: " + strManagerURL + "/RMSRequest/Deny", false);


                // Two styled cells separated by an empty spacer hold the green Grant and red Deny
                // buttons, each wrapping its own href.
                strHtmlMessage += " <table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"25%\"><tbody>";
                strHtmlMessage += "                                    <tr>";
                strHtmlMessage += "<td width=\"45%\" style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;-ms-border-radius: 10px; border-radius: 10px; background-color: #35cf33; color: #ffffff;padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;\" valign=\"top\"> <a style=\"background-color: #35cf33;color: #ffffff; padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;\" href=\"" + strHref + "\">";
                strHtmlMessage += "Grant</a>";
                strHtmlMessage += " </td><td style=\"\"></td><td width=\"45%\" style=\"text-align: center; -webkit-border-radius: 10px; -moz-border-radius: 10px;-ms-border-radius: 10px; border-radius: 10px; background-color: #cf3533; color: #ffffff;padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;\" valign=\"top\"><a style=\"background-color: #cf3533;color: #ffffff; padding: 8px; text-decoration: none; text-wrap: suppress; white-space: nowrap;\" href=\"" + strHref2 + "\">";
                strHtmlMessage += "Deny </a>";
                strHtmlMessage += "   </td></tr></tbody></table>";

                // Sent with empty sender address and name, like the other signing-style builders.
                bResult = KMailer.fnSendEmail(strEmail, strEmailSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
            }
            catch (Exception) { }
            return bResult;
        }
        #endregion

        #region FUNCTION TO SEND EMAIL TO INFORM REQUESTER THAT REQUEST WAS APPROVED (GRANTED) OR NOT (DENIED)      
        /// <summary>
        ///  Function to send email to inform the requester about the status of the request      
        /// </summary>
        public static bool sendMail_RMSStatusChanged(String requester, String sender, String gxkid, String requestid, String status, String reasonfordeny, String emailsubject, String emailreciepients)
        {
            bool bResult = false;
            string strManagerURL = KMailManager.fnGetManagerURL();
            try
            {
                // TrimEnd removes every trailing comma, so "a,b,," becomes "a,b". A null list
                // throws at EndsWith, which the catch turns into false.
                if (emailreciepients.EndsWith(","))
                {
                    emailreciepients = emailreciepients.TrimEnd(',');
                }

                string strHtmlMessage = "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tbody>" +
                                    "                                    <tr><td width=\"100%\" style=\"white-space: nowrap;\" valign=\"top\">" + WebUtility.HtmlEncode(sender) + " has " + WebUtility.HtmlEncode(status) + " your request for forwarding the email " + WebUtility.HtmlEncode(emailsubject) + " to following recipients:</td></tr>" +
                                    "<tr><td width=\"100%\" style=\"white-space: nowrap;\" valign=\"top\">" + WebUtility.HtmlEncode(emailreciepients) + "</td></tr>";
                // "Denied", in any letter case, replaces the whole table opening with a version
                // that adds a reason row. Every other status keeps the first version. A null
                // status throws here and the method returns false.
                if (status.Equals("Denied", StringComparison.OrdinalIgnoreCase))
                {
                    strHtmlMessage = "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><tbody>" +
                                     "<tr><td width=\"100%\" style=\"white-space: nowrap;\" valign=\"top\">" + WebUtility.HtmlEncode(sender) + " has " + WebUtility.HtmlEncode(status) + " your request for forwarding the email " + WebUtility.HtmlEncode(emailsubject) + " to following recipients:</td></tr>" +
                                     "<tr><td width=\"100%\" style=\"white-space: nowrap;\" valign=\"top\">" + WebUtility.HtmlEncode(emailreciepients) + "</td></tr>" +
                                     "<tr><td width=\"100%\" style=\"white-space: nowrap;\" valign=\"top\"> for the reason: " + WebUtility.HtmlEncode(reasonfordeny) + "</td></tr>";
                }
                // Closes the table for whichever branch ran. Both versions leave the table open
                // for this line.
                strHtmlMessage += "</tbody></table>";
                KHelper.fnCaptureInfoToLogs("strHtmlMessage: " + strHtmlMessage, false);
                // The subject carries the status verbatim, for example "Authorised Data
                // Distribution Request Granted.".
                String strEmailSubject = "Authorised Data Distribution Request " + status + ".";
                bResult = KMailer.fnSendEmail(requester, strEmailSubject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
            }
            catch (Exception) { }
            return bResult;
        }
        #endregion

        #region GDPR FILE STATUS
        /// <summary>
        /// Lists whichever of file name and file status are non-empty, each HTML-encoded, and sends
        /// only when both strEmail and subject are present. Otherwise it returns false without
        /// trying to send. With both detail fields empty the body is just the trailing break.
        /// </summary>
        public static bool sendMail_GDPRFile(string strEmail, string subject, string file_Name, string file_Status, string who_did_this)
        {
            bool bResult = false;
            string strHtmlMessage = string.Empty;
            try
            {

                if (!string.IsNullOrEmpty(file_Name))
                {
                    // This first field uses assignment rather than +=, which is equivalent only
                    // because the body starts empty. It must stay first if fields are reordered.
                    strHtmlMessage = "<span style=\"text-align:center;\">File Name: " + WebUtility.HtmlEncode(file_Name) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(file_Status))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">File Status: " + WebUtility.HtmlEncode(file_Status) + "</span><br/>";
                }
                strHtmlMessage += "<br/>";

                // Trim removes surrounding whitespace only; the trailing break tag is part of the
                // text and stays.
                strHtmlMessage = strHtmlMessage.Trim();

                if (!string.IsNullOrEmpty(strEmail) && !string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(strHtmlMessage))
                {
                    bResult = KMailer.fnSendEmail(strEmail, subject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
                }
            }
            catch (Exception) { }
            return bResult;
        }
        #endregion

        #region GDPR REQUEST STATUS
        /// <summary>
        /// Adds one encoded line for each non-empty field, in a fixed order: subject, status, type,
        /// request text, requester, then rejection reason. reason defaults to empty, so callers
        /// outside the rejection case can leave it out and no rejection line appears.
        /// </summary>
        public static bool sendMail_GDPRRequest(string strEmail, string subject, string Request_sub, string requestStatus, string type, string requesttext, string requester, string reason = "")
        {
            bool bResult = false;
            string strHtmlMessage = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(Request_sub))
                {
                    strHtmlMessage = "<span style=\"text-align:center;\">Request Subject: " + WebUtility.HtmlEncode(Request_sub) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(requestStatus))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Request Status: " + WebUtility.HtmlEncode(requestStatus) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(type))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Request Type: " + WebUtility.HtmlEncode(type) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(requesttext))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Request: " + WebUtility.HtmlEncode(requesttext) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(requester))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Requester: " + WebUtility.HtmlEncode(requester) + "</span><br/>";
                }       
                if (!string.IsNullOrEmpty(reason))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Reason for Rejection: " + WebUtility.HtmlEncode(reason) + "</span><br/>";
                }

                strHtmlMessage += "<br/>";
                strHtmlMessage = strHtmlMessage.Trim();

                // Sending needs a non-empty address and subject. If either is missing, bResult
                // stays false and no send is attempted.
                if (!string.IsNullOrEmpty(strEmail) && !string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(strHtmlMessage))
                {
                    bResult = KMailer.fnSendEmail(strEmail, subject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
                }
            }
            catch (Exception) { }
            return bResult;
        }
        #endregion

        #region GDPR Notes
        /// <summary>
        /// Sends the reference number and status of a request note, each HTML-encoded and each
        /// shown only when non-empty. As in the other data-request builders, an empty address or
        /// subject skips the send and returns false.
        /// </summary>
        public static bool sendMail_GDPRNote(string strEmail, string subject, string note_RefNo, string noteStatus)
        {
            bool bResult = false;
            string strHtmlMessage = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(note_RefNo))
                {
                    strHtmlMessage = "<span style=\"text-align:center;\">Request Reference No: " + WebUtility.HtmlEncode(note_RefNo) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(noteStatus))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Request Status: " + WebUtility.HtmlEncode(noteStatus) + "</span><br/>";
                }
                strHtmlMessage += "<br/>";

                strHtmlMessage = strHtmlMessage.Trim();

                if (!string.IsNullOrEmpty(strEmail) && !string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(strHtmlMessage))
                {
                    bResult = KMailer.fnSendEmail(strEmail, subject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
                }
            }
            catch (Exception) { }
            return bResult;
        }
        #endregion

        /// <summary>
        /// Sends user name, email and status lines, each encoded and included only when non-empty.
        /// The first line assigns rather than appends, so it must stay first. Sending needs an
        /// address and a subject.
        /// </summary>
        public static bool sendMail_GDPRUser(string strEmail, string subject, string userName, string userEmail, string userStatus)
        {
            bool bResult = false;
            string strHtmlMessage = string.Empty;
            try
            {

                if (!string.IsNullOrEmpty(userName))
                {
                    strHtmlMessage = "<span style=\"text-align:center;\">User Name: " + WebUtility.HtmlEncode(userName) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(userEmail))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Email: " + WebUtility.HtmlEncode(userEmail) + "</span><br/>";
                }
                if (!string.IsNullOrEmpty(userStatus))
                {
                    strHtmlMessage += "<span style=\"text-align:center;\">Status: " + WebUtility.HtmlEncode(userStatus) + "</span><br/>";
                }
                strHtmlMessage += "<br/>";

                strHtmlMessage = strHtmlMessage.Trim();

                if (!string.IsNullOrEmpty(strEmail) && !string.IsNullOrEmpty(subject) && !string.IsNullOrEmpty(strHtmlMessage))
                {
                    bResult = KMailer.fnSendEmail(strEmail, subject, strHtmlMessage, "", "", "", "", "", false, "", "", false, false, "", "", false);
                }
            }
            catch (Exception) { }
            return bResult;
        }
    }
}
