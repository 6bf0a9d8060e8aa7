/*
 * Builds and sends notification emails through one of several transports. fnSendEmail reads an
 * appliance folder from the web configuration and loads an XML configuration file from it. It then
 * wraps the caller's body in either a configured HTML template or the built-in header and footer,
 * and picks a transport from the emailservertype setting: MailClient for 0 or System.Net.Mail
 * SmtpClient for 1. fnSendEmailDirectly skips the configuration file and takes its transport from
 * a prefixed server string instead. The header builders leave HTML elements open, so each top
 * builder only forms a valid page when the body and its matching bottom builder follow it.
 */
using System;
using System.Linq;
using System.Net.Mail;
using Microsoft.Exchange.WebServices.Data;
using KConfigManager = PMManager;
using KSecure;
using AmazonMailer;
using System.Net;

namespace KHelperFunctions
{
    /// <summary>
    /// Holds only static members; callers use the class name directly.
    /// </summary>
    public class KMailer
    {
        /// <summary>
        /// The private constructor stops instances from being created, since every member is
        /// static.
        /// </summary>
        private KMailer()
        {
        }
        /// <summary>
        /// Returns true only when the chosen transport reports success. A missing configuration
        /// file, an unknown server type or a failed send gives false. Exceptions thrown outside the
        /// inner SMTP send block, such as an invalid address in MailAddress, are logged and
        /// rethrown rather than turned into false. strEmailID may carry a CC list after a '|'
        /// separator. Several optional parameters are accepted, and their values are not read
        /// anywhere in this body.
        /// </summary>
        public static bool fnSendEmail(string strEmailID, string strSubject, string strMailBody, string strResellerEmailLogoFileName, string strResellerURLSubdomainReplacementText, string strReplyTo = "", string strPreamble = "", string strHelpURL = "", bool bSendEmailDirectly = false, string strAdditionalData = "", string strAttachmentFileName = "", bool bIgnoreHeaderAndFooter=false, 
            bool bSendBCC = false, string strSendersEmailAddress = "notifications@quatefen.com", string strSendersName = "Quatefen Security", bool bSendEmailViaAmazon = false, bool bHTML=true, bool bDeleteAttachment=true)
        {
            KHelper.fnCaptureInfoToLogs("Send email Function", false);
            // Stays empty unless strEmailID splits on '|' into two or more non-empty parts; both
            // transport branches add CC recipients only when it is non-empty.
            string strCc = "";
            // Splits "to|cc" into its parts. For "a@x|b@y", strEmailID becomes "a@x" and strCc
            // becomes "b@y". For "a|b|c", the third segment is dropped. For "|a", the empty entry
            // is removed, only one part is left, and strEmailID is kept whole. The later recipient
            // split also treats '|' as a separator, so "a" still becomes a To recipient.
            if (strEmailID.Contains("|"))
            {
                try
                {
                    char[] splitter = { '|' };
                    string[] strEmailRecords = strEmailID.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    if (strEmailRecords.Length > 1)
                    {
                        strEmailID = strEmailRecords[0];
                        strCc = strEmailRecords[1];
                    }
                }
                catch (Exception)
                {
                    // If the split fails, strEmailID and strCc keep their values and the send goes
                    // ahead.
                    KHelper.fnCaptureInfoToLogs("Unable to resolve the email list sent", false);
                }
            }
            //VARIABLE DECLARATION
            KConfigManager.KConfigMgr objKCommonGlobals;

            // Transport settings are declared up front and filled only inside the branch for the
            // configured server type; the other branch's values stay at these defaults.
            string strExchangeURL = "";
            string strExchangeUser = "";
            string strSecuredExchangePassword = "";

			string strActualExchangePassword = "";

            string strSMTPServer = "";
            int intSMTPPort = 0;
            string strSMTPUsername = "";
            string strSMTPSecuredPassword = "";
            string strSMTPMailFrom = "";
			string strSMTPMailFromDisplayName = "";
            bool bSMTPIsSecured = false;
			string strSMTPDecryptedPassword = "";
			string strEmailBody = "";
			string strQuatefenConfigPath = "";

            KMailManager.fnGetManagerURL();
            // Only a transport branch sets this flag, so every early exit below (no appliance
            // folder, no file, bad server type) returns false.
            bool bSentOK = false;
            try
            {
                //START MAIL PROCESS
                if (bHTML)
                {
                    // Restyles the caller's HTML before it is placed in any template. <b> and
                    // <strong> become coloured non-bold spans, and inline style text is inserted
                    // into opening anchor tags. This runs only for HTML mail, so plain-text bodies
                    // keep their markup untouched.
                    strMailBody = strMailBody.Replace("<b>", "<span style=\"color:#4687ff;font-weight:normal;\">").Replace("</b>", "</span>").Replace("<a ", "<a style=\"color:#4687ff;font-weight:normal;\"")
                        .Replace("<strong>", "<span style=\"color:#4687ff;font-weight:normal;\">").Replace("</strong>", "</span>").Replace("<a ", "<a style=\"color:#4687ff;font-weight:normal;\"");
                }
                //READ THE CONFIGURATION FILE
                string strApplianceFolder = null;

                // The appliance folder comes from the web configuration key "appliancefolder"; the
                // mail settings file is expected inside it.
                strApplianceFolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");

                if (!string.IsNullOrEmpty(strApplianceFolder))
                {
                    // Adds a trailing backslash so the file name is joined as a child of the
                    // folder, not glued onto the folder's last segment.
                    if (!strApplianceFolder.EndsWith("\\"))
                    {
                        strApplianceFolder = strApplianceFolder + "\\";
                    }

                    strQuatefenConfigPath = strApplianceFolder = strApplianceFolder + "QuatefenConfig.xml";
                }
                else
                {
                    // strQuatefenConfigPath stays empty here, so control falls through to the
                    // "Cannot locate" log below and the method returns false.
                    KHelper.fnCaptureInfoToLogs("Error: Need to configure the appliance folder in web.config", false);
                }

                if (!string.IsNullOrEmpty(strQuatefenConfigPath))
                {
                    // A path that is set but points to no file is logged the same way as an empty
                    // path, and nothing is sent.
                    if (System.IO.File.Exists(strQuatefenConfigPath))
                    {
                        KHelper.fnCaptureInfoToLogs("Reading configuration from: " + strQuatefenConfigPath, false);
                        objKCommonGlobals = new KConfigManager.KConfigMgr(strQuatefenConfigPath, true);
                        //PROCESS EMAIL BODY
                        if (bHTML)
                        {
                            // The placeholder alone acts as the template when header and footer
                            // are ignored, so the template branch below still runs and just wraps
                            // the raw body.
                            strEmailBody = "$EMAIL_MESSAGE$";
                            if (!bIgnoreHeaderAndFooter)
                            {
                                // The template is stored encrypted under general/email_html. An
                                // empty value leads to the built-in header and footer below.
                                strEmailBody = objKCommonGlobals.fnGetStringValue("general", "email_html", "");
                                string strDataFromConfig = "";
                                if (!string.IsNullOrEmpty(strEmailBody))
                                {
                                    // Only a successful decrypt replaces strEmailBody. If Decrypt
                                    // reports failure, the stored value is kept as it is and goes
                                    // on to the whitespace test.
                                    if (KSecure.SymmIOS.Decrypt(strEmailBody, Constants.IOSEXCHANGE, ref strDataFromConfig))
                                    {
                                        strEmailBody = strDataFromConfig;
                                    }
                                }

                            }
                            // Any non-blank template, including the bare placeholder, takes this
                            // path; a blank one uses fnEmailTop and fnEmailBottom.
                            if (!string.IsNullOrWhiteSpace(strEmailBody))
                            {
                                //The email template is found in the configuration - best to use it
                                string strEmailFromTemplate = "";
                                strEmailFromTemplate = "";

                                // The page shell is written here, so the stored template only has
                                // to supply the inner markup around $EMAIL_MESSAGE$.
                                strEmailFromTemplate += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
                                strEmailFromTemplate += "<html>";
                                strEmailFromTemplate += "<head>";
                                strEmailFromTemplate += "<title>Quatefen</title>";
                                strEmailFromTemplate += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">";
                                strEmailFromTemplate += "</head>";
                                strEmailFromTemplate += "<body bgcolor=\"#ffffff\" leftmargin=\"0\" topmargin=\"0\" marginwidth=\"0\" marginheight=\"0\">";

                                // The preamble and the configured template are used only when
                                // header and footer are wanted; otherwise the raw body goes
                                // straight into the shell.
                                if (!bIgnoreHeaderAndFooter)
                                {
                                    // A preamble made only of whitespace trims to "" and adds no
                                    // preamble block.
                                    strPreamble = strPreamble.Trim();
                                    if (strPreamble != "")
                                    {
                                        strEmailFromTemplate += "    <div align=\"left\" width=\"100%\" style=\"border: none; background-color: #ffffff;text-align: left; padding: 30px;font-family: Helvetica, Arial, sans-serif;font-size: 14px; color: #333333;\" border=\"0\">";
                                        strEmailFromTemplate += "    <p>";
                                        strEmailFromTemplate += strPreamble;
                                        strEmailFromTemplate += "    </p>";
                                        strEmailFromTemplate += "    <hr/>";
                                        strEmailFromTemplate += "    </div>";
                                    }

                                    strEmailFromTemplate += strEmailBody;
                                    // Replace acts on the whole assembled string, so every
                                    // $EMAIL_MESSAGE$ is filled, including any inside the
                                    // preamble. If the template has no placeholder, the caller's
                                    // body never appears.
                                    strEmailFromTemplate = strEmailFromTemplate.Replace("$EMAIL_MESSAGE$", strMailBody);
                                }
                                else
                                {

                                    // With header and footer ignored, the body sits directly
                                    // inside <body> with no preamble.
                                    strEmailFromTemplate += strMailBody;

                                }
                                strEmailFromTemplate += "</body>";
                                strEmailFromTemplate += "</html>";

                                // strEmailBody is reused to hold the finished page that both
                                // transports send.
                                strEmailBody = strEmailFromTemplate;
                            }
                            else
                            {
                                //UNABLE TO FIND THE EMAIL TEMPLATE - USE THE OLD WAY
                                strEmailBody = fnEmailTop(strPreamble);
                                // fnEmailTop ends inside an open <p> and nested tables, and
                                // fnEmailBottom starts by closing them; the body must sit between
                                // the two calls for the HTML to balance.
                                strEmailBody += strMailBody;
                                strEmailBody += fnEmailBottom(strHelpURL, strResellerEmailLogoFileName, strResellerURLSubdomainReplacementText);
                            }
                        }
                        else
                        {
                            // Plain-text mail gets no template: the preamble, if any, is followed
                            // by a blank line and then the body.
                            strEmailBody = "";
                            if (!string.IsNullOrEmpty(strPreamble))
                            {
                                strEmailBody = strPreamble + "\r\n" + "\r\n";
                            }
                            strEmailBody += strMailBody;
                        }

                        // 0 selects the MailClient branch, 1 the SmtpClient branch; any other
                        // value is only logged, and false is returned.
                        int intMailServerTypeRead = objKCommonGlobals.fnGetIntValue("general", "emailservertype", "");

                        //START OLD EXCHANGE CODE
                        if (intMailServerTypeRead == 0)
                        {
                            //LOAD THE EMAIL SERVER CONFIGURATION
                            strExchangeURL = objKCommonGlobals.fnGetStringValue("general", "exchange_url", "");
                            // Only the URL, user and sender are logged, not the password.
                            strExchangeUser = objKCommonGlobals.fnGetStringValue("general", "exchange_user", "");
                            strSecuredExchangePassword = objKCommonGlobals.fnGetStringValue("general", "exchange_secured_password", "");
                            strActualExchangePassword = "";
                            KHelper.fnCaptureInfoToLogs("Mail server URL: " + strExchangeURL, false);
                            KHelper.fnCaptureInfoToLogs("Mail server User: " + strExchangeUser, false);
                            KHelper.fnCaptureInfoToLogs("Senders Email: " + strSendersEmailAddress, false);
                            //DECRYPT THE EXCHANGE PASSWORD
                            if (!string.IsNullOrEmpty(strSecuredExchangePassword))
                            {
                                // Whether the password loaded is judged by the decrypted value
                                // being non-empty, not by the return value of Decrypt.
                                SymmIOS.Decrypt(strSecuredExchangePassword, Constants.IOSEXCHANGE, ref strActualExchangePassword);
                            }
                            if (!string.IsNullOrEmpty(strActualExchangePassword))
                            {
                                KHelper.fnCaptureInfoToLogs("Password loaded okay", false);
                            }
                            else
                            {
                                KHelper.fnCaptureInfoToLogs("ERROR: Unable to obtain password from the configuration!", false);
                            }
                            //START PREPARING THE EMAIL TO SEND
                            MailClient objMailClient = new MailClient();
                            // The MailClient gets the server URL and credentials before
                            // recipients, subject and body are set.
                            objMailClient.ServerUrl = strExchangeURL;
                            objMailClient.Username = strExchangeUser;
                            objMailClient.Password = strActualExchangePassword;

                            //MULTIPLE RECEPIENT
                            char[] charSplitter = { ',', ';', ' ', '|' };
                            string[] ar = strEmailID.Split(charSplitter, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string necipient in ar)
                            {
                                // Addresses are passed as raw strings with no format check at this
                                // point.
                                objMailClient.Recipients.Add(necipient);
                            }
                            //ADD CC IF ANY
                            if (!string.IsNullOrEmpty(strCc))
                            {
                                string[] ar2 = strCc.Split(charSplitter, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string necipient in ar2)
                                {
                                    // The CC list uses the same separators as the To list.
                                    objMailClient.CcRecipients.Add(necipient);
                                }
                            }
                            //END MULTIPLE RECEPIENT
                            objMailClient.Subject = strSubject;
                            // The body type follows bHTML, so it matches how strEmailBody was
                            // built above.
                            if (bHTML)
                            {
                                //LOAD THE HTML CONTENTS SO THAT THE MAIL ADDS UP WITH THE Header and Footer
                                objMailClient.BodyType = BodyType.HTML;
                            }
                            else
                            {
                                objMailClient.BodyType = BodyType.Text;
                            }
                            objMailClient.Body = strEmailBody;

                            // strReplyTo is used only as a BCC address, and only when bSendBCC is
                            // true; no reply-to header is set here.
                            if (bSendBCC && !(string.IsNullOrEmpty(strReplyTo)))
                            {
                                objMailClient.BccRecipients.Add(strReplyTo);
                            }

                            if (!string.IsNullOrEmpty(strAttachmentFileName))
                            {
                                // A named attachment that does not exist is skipped silently, and
                                // the mail is sent without it.
                                if (System.IO.File.Exists(strAttachmentFileName))
                                {
                                    objMailClient.Attachments.Add(strAttachmentFileName);
                                }
                            }

                            KHelper.fnCaptureInfoToLogs("Mail body prepared and ready to send to the server", false);
                            //SEND THE MAIL TO THE SPECIFIED USER
                            int intResult = objMailClient.SendMail();

                            KHelper.fnCaptureInfoToLogs("Result from SendMail function: " + intResult.ToString(), false);
                            // A SendMail result of 0 means success; any other value is treated as
                            // failure, and objMailClient.Error is logged.
                            bSentOK = (intResult == 0 ? true : false);
                            if (!bSentOK)
                            {
                                KHelper.fnCaptureInfoToLogs("Obtained Error: " + objMailClient.Error, false);
                            }
                        }
                        //END OLD EXCHANGE CODE
                        //START SMTP CODE
                        else if (intMailServerTypeRead == 1)
                        {
                            // All SMTP settings come from the "general" section. A missing display
                            // name falls back to the from address, for example "ops@x" is shown as
                            // "ops@x".
                            strSMTPServer = objKCommonGlobals.fnGetStringValue("general", "smtpserver", "");
                            intSMTPPort = objKCommonGlobals.fnGetIntValue("general", "smtpport", "");
                            strSMTPUsername = objKCommonGlobals.fnGetStringValue("general", "smtploginid", "");
                            strSMTPSecuredPassword = objKCommonGlobals.fnGetStringValue("general", "smtp_secured_password", "");
                            strSMTPMailFrom = objKCommonGlobals.fnGetStringValue("general", "smtp_mail_from", "");
							strSMTPMailFromDisplayName = objKCommonGlobals.fnGetStringValue("general", "smtp_mail_from_displayName", "");
                            if (string.IsNullOrEmpty(strSMTPMailFromDisplayName))
                                strSMTPMailFromDisplayName = strSMTPMailFrom;
                            // This flag becomes EnableSsl on the client below.
                            bSMTPIsSecured = objKCommonGlobals.fnGetBooleanValue("general", "smtpissecured", "");
                            strSMTPDecryptedPassword = "";
                            KHelper.fnCaptureInfoToLogs("SMTP Server: " + strSMTPServer, false);
                            KHelper.fnCaptureInfoToLogs("SMTP Port: " + intSMTPPort.ToString(), false);
                            KHelper.fnCaptureInfoToLogs("SMTP Username: " + strSMTPUsername, false);
                            KHelper.fnCaptureInfoToLogs("SMTP Secured: " + bSMTPIsSecured.ToString(), false);
                            KHelper.fnCaptureInfoToLogs("Senders Email: " + strSendersEmailAddress, false);

                            // As in the MailClient branch, success is judged by the decrypted
                            // password being non-empty. An empty password later switches the
                            // client to default credentials.
                            if (!string.IsNullOrEmpty(strSMTPSecuredPassword))
                            {
                                SymmIOS.Decrypt(strSMTPSecuredPassword, Constants.IOSEXCHANGE, ref strSMTPDecryptedPassword);
                            }
                            if (!string.IsNullOrEmpty(strSMTPDecryptedPassword))
                            {
                                KHelper.fnCaptureInfoToLogs("Password loaded okay", false);
                            }
                            else
                            {
                                KHelper.fnCaptureInfoToLogs("SMTP Password: Not configured!", false);
                            }
                            //START PREPARING THE EMAIL TO SEND
                            MailMessage m_mailMessage = new MailMessage();
                            // The caller's sender overrides the configured one. Because the
                            // parameter defaults are non-empty, the configured smtp_mail_from and
                            // display name are used only when the caller passes "" explicitly.
                            if (!string.IsNullOrEmpty(strSendersEmailAddress))
                            {
                                strSMTPMailFrom = strSendersEmailAddress;
                            }
                            if (!string.IsNullOrEmpty(strSendersName))
                            {
                                strSMTPMailFromDisplayName = strSendersName;
                            }
                            // MailAddress throws FormatException on a malformed or empty address.
                            // That happens outside the inner try, so it reaches the outer catch
                            // and is rethrown.
                            m_mailMessage.From = new System.Net.Mail.MailAddress(strSMTPMailFrom, strSMTPMailFromDisplayName);


                            // The same four separators as the MailClient branch, so both
                            // transports get the same recipient list.
                            char[] splittersToUse = { ',', ';', ' ', '|' };
                            string[] ar = strEmailID.Split(splittersToUse, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string email in ar)
                            {
                                // Each address is parsed here, and one bad address aborts the
                                // whole send with an exception rather than a false result.
                                m_mailMessage.To.Add(new MailAddress(email));
                            }


                            if (!string.IsNullOrEmpty(strCc))
                            {
                                string[] ar2 = strCc.Split(splittersToUse, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string email in ar2)
                                {
                                    m_mailMessage.CC.Add(new MailAddress(email));
                                }
                            }

                            if (!string.IsNullOrEmpty(strAttachmentFileName))
                            {
                                if (System.IO.File.Exists(strAttachmentFileName))
                                {
                                    // Creating the Attachment from a path opens the file; the
                                    // handle stays open until the attachments are disposed, which
                                    // the delete below depends on.
                                    m_mailMessage.Attachments.Add(new System.Net.Mail.Attachment(strAttachmentFileName));
                                }
                            }
                            m_mailMessage.Subject = strSubject;
                            m_mailMessage.Body = strEmailBody;
                            // The body was built as HTML or plain text from the same bHTML flag,
                            // so the content type matches.
                            m_mailMessage.IsBodyHtml = bHTML;
                            if (bSendBCC && !(string.IsNullOrEmpty(strReplyTo)))
                            {
                                m_mailMessage.Bcc.Add(new MailAddress(strReplyTo));
                            }
                            //END PREPARING THE MAIL TO SEND
                            using (SmtpClient smtp = new SmtpClient(strSMTPServer, intSMTPPort))
                            {
                                // Network delivery sends straight to strSMTPServer on intSMTPPort
                                // instead of writing to a pickup directory.
                                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                                // A missing user name or password makes the client use default
                                // credentials instead of sending an empty NetworkCredential.
                                if (string.IsNullOrEmpty(strSMTPUsername) || string.IsNullOrEmpty(strSMTPDecryptedPassword))
                                {
                                    smtp.UseDefaultCredentials = true;
                                }
                                else
                                {
                                    smtp.UseDefaultCredentials = false;
                                    smtp.Credentials = new System.Net.NetworkCredential(strSMTPUsername, strSMTPDecryptedPassword);
                                }

                                // Turns on SSL/TLS for the SMTP connection only when smtpissecured
                                // is true.
                                smtp.EnableSsl = bSMTPIsSecured;

                                try
                                {
                                    // smtpmailtimeout is read on every send and is in
                                    // milliseconds, as SmtpClient.Timeout expects. A non-numeric
                                    // value makes Convert.ToInt32 throw inside this try, so the
                                    // send is skipped and false is returned.
                                    string strTimeoutFromConfig = ConfigReader.ConfigReader.fnReadWebConfigData("smtpmailtimeout");
                                    if (!string.IsNullOrEmpty(strTimeoutFromConfig))
                                    {
                                        int intTimeoutFromConfig = Convert.ToInt32(strTimeoutFromConfig);
                                        smtp.Timeout = intTimeoutFromConfig;
                                    }
                                    //SEND THE MAIL TO THE SPECIFIED USER
                                    smtp.Send(m_mailMessage);
                                    // Releases the attachment file handles as soon as the send
                                    // succeeds, so the delete below can remove the file.
                                    m_mailMessage.Attachments.Dispose();
                                    bSentOK = true;
                                    KHelper.fnCaptureInfoToLogs("Email sent successfully.", false);
                                }
                                catch (Exception exSendEmail)
                                {
                                    // The exception message is logged and the method goes on to
                                    // the attachment delete instead of rethrowing.
                                    bSentOK = false;
                                    KHelper.fnCaptureInfoToLogs("Failed to send email using the SMTP Server: " + exSendEmail.Message, false);
                                }
                                finally
                                {
                                    // Closes the attachment's file stream after a failed send too.
                                    m_mailMessage.Attachments.Dispose();
                                }
                            }

							//delete attachment
							if (bDeleteAttachment)
							{
								// The attachment is deleted after both successful and failed SMTP
								// sends when bDeleteAttachment is true, which is its default. The
								// MailClient branch has no delete step.
								try
								{
									if (!string.IsNullOrEmpty(strAttachmentFileName))
									{
										if (System.IO.File.Exists(strAttachmentFileName))
										{
											// This runs after the using block, so the client and
											// the attachment streams have already been released.
											System.IO.File.Delete(strAttachmentFileName);
										}
									}
								}
								catch (Exception ex)
								{
									// A failed delete is only logged; it does not change bSentOK.
									KHelper.fnCaptureInfoToLogs("Cannot delete the attachment file:" + strAttachmentFileName + " - " + ex.Message, false);
								}
							}
                        }
                        //END SMTP CODE
                        else
                        {
                            // The server type is neither 0 nor 1, so nothing is sent and bSentOK
                            // stays false.
                            KHelper.fnCaptureInfoToLogs("The email server type is not valid in the appliance configuration. Please check. The valid value can be only 0 (Exchange) or 1 (SMTP)", false);
                        }
                    }
                    else
                    {
                        // The path was built, but no file exists at it; the method returns false.
                        KHelper.fnCaptureInfoToLogs("Cannot locate the hybrid configuration file: " + strQuatefenConfigPath, false);
                    }
                }
                else
                {
                    // Reached when no appliance folder is configured, so strQuatefenConfigPath is
                    // still empty.
                    KHelper.fnCaptureInfoToLogs("Cannot locate the hybrid configuration file: " + strQuatefenConfigPath, false);
                }
                //END PROCESS EMAIL BODY
            }
            catch (Exception exSendEmailOld)
            {
                // Logs the message before rethrowing, so the caller gets the original exception
                // and stack trace.
                KHelper.fnCaptureInfoToLogs(exSendEmailOld.Message, false);
                throw;
            }
            // Reached only when nothing was rethrown; the value reflects whichever transport
            // branch ran.
            return bSentOK;
        }
        //START SEND EMAIL DIRECTLY METHOD
        public static bool fnSendEmailDirectly(string strEmailID, string strSubject, string strHtmlBody, string strServerUrl, string strUserName, string strPassword, int mailtype, string strSendersName, string strSendersEmailAddress)
        {
            // Any exception in the body is swallowed by the empty catch at the end, so the method
            // returns whatever bSuccess held at that moment, which is false unless a send
            // completed.
            bool bSuccess = false;
            try
            {
                // A "CUSTOM|" prefix means plain SMTP with its settings packed into the string as
                // CUSTOM|server|port|ssl|from. "CUSTOM|host|587|true|a@x" gives server "host",
                // port 587, SSL on and sender "a@x". Fewer than five parts makes the indexing
                // below throw, which is swallowed, and false is returned.
                if (strServerUrl.StartsWith("CUSTOM|") == true)
                {
                    string[] arrurl = strServerUrl.Split('|');

                    string server = arrurl[1];
                    string port = arrurl[2];
                    string ssl = arrurl[3];
                    string sMailFrom = arrurl[4];

                    // The caller passes the password in stored form; it goes through
                    // KHelper.Decrypt before it is used as the SMTP credential.
                    strPassword = KHelper.Decrypt(strPassword, "");
                    MailMessage m_Email_Message_To_Send = new MailMessage();


                    //MULTIPLE RECEPIENT
                    string sRecipients = strEmailID;
                    // Unlike the other recipient splits, '|' is not a separator here, so a "to|cc"
                    // string stays a single address and MailAddressCollection.Add rejects it with
                    // an exception.
                    char[] splitters = { ',', ';', ' ' };
                    if (!string.IsNullOrEmpty(sRecipients))
                    {
                        string[] ar = sRecipients.Split(splitters, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string necipient in ar)
                        {
                            // Trim is redundant after splitting on spaces, but it keeps tabs or
                            // line breaks out of the address.
                            m_Email_Message_To_Send.To.Add(necipient.Trim());
                        }
                    }

                    m_Email_Message_To_Send.Subject = strSubject;
                    // mailtype is compared with the integer value of the BodyType.HTML enum
                    // member; any other integer sends plain text.
                    if (mailtype == (int)BodyType.HTML)
                    {
                        m_Email_Message_To_Send.IsBodyHtml = true;
                    }
                    else
                    {
                        m_Email_Message_To_Send.IsBodyHtml = false;
                    }
                    m_Email_Message_To_Send.Body = strHtmlBody;
                    // The sender address is also its own display name and the only reply-to
                    // address, so replies go to the from address in the server string.
                    m_Email_Message_To_Send.From = new MailAddress(sMailFrom, sMailFrom);
                    m_Email_Message_To_Send.ReplyToList.Add(sMailFrom);

                    // Port and SSL are parsed from strings. A non-numeric port, or an SSL value
                    // other than "true" or "false" in any letter case, throws and results in
                    // false.
                    SmtpClient smtp = new SmtpClient(server);
                    smtp.Port = Convert.ToInt32(port);
                    smtp.EnableSsl = Convert.ToBoolean(ssl);

                    // Credentials are always set in this branch, even when the user name or
                    // password is empty.
                    smtp.Credentials = new System.Net.NetworkCredential(strUserName, strPassword);
                    // Success is assumed before sending and undone only if Send throws, so
                    // reaching the end of this block means the SMTP server accepted the message.
                    bSuccess = true;
                    try
                    {
                        smtp.Send(m_Email_Message_To_Send);
                    }
                    catch (Exception exSendEmail)
                    {
                        bSuccess = false;
                        KHelper.fnCaptureInfoToLogs(exSendEmail.Message, false);
                    }

                }
                else
                {
                    // Any server string that is neither "CUSTOM|" nor "AMAZON|" is treated as a
                    // MailClient server URL and used unchanged.
                    if (strServerUrl.StartsWith("AMAZON|") == false)
                    {
                        MailClient mc = new MailClient();
                        mc.ServerUrl = strServerUrl;
                        mc.Username = strUserName;
                        // The password is decrypted just before it is assigned, as in the CUSTOM
                        // branch.
                        strPassword = KHelper.Decrypt(strPassword, "");
                        mc.Password = strPassword;
                        //MULTIPLE RECEPIENT
                        char[] splitter3 = { ',', ';', ' ', '|' };
                        // This split includes '|', so "a@x|b@y" gives two To recipients; this
                        // method has no CC handling.
                        string[] ar = strEmailID.Split(splitter3, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string necipient in ar)
                        {
                            mc.Recipients.Add(necipient);
                        }

                        mc.Subject = strSubject;
                        if (mailtype == (int)BodyType.HTML)
                        {
                            mc.BodyType = BodyType.HTML;
                        }
                        else
                        {
                            mc.BodyType = BodyType.Text;
                        }
                        mc.Body = strHtmlBody;
                        // As in fnSendEmail, a result of 0 is success; failures here are not
                        // logged.
                        int m_iResult = mc.SendMail();
                        if (m_iResult == 0)
                        {
                            bSuccess = true;
                        }
                        else
                        {
                            bSuccess = false;
                        }
                    }
                    else
                    {
                        AmazonMailClient mc = new AmazonMailClient();
                        // The region is the second '|' segment. "AMAZON|" alone gives an empty
                        // region, because Split keeps the empty trailing entry.
                        string[] arrurl = strServerUrl.Split('|');

                        string sRegion = arrurl[1];

                        mc.AWSId = strUserName;
                        // The secret key is stored in the same form as the other passwords and is
                        // decrypted here; the access id comes from strUserName unchanged.
                        mc.AWSSecretKey = KHelper.Decrypt(strPassword, "");

                        mc.Region = sRegion;
                        


                        //MULTIPLE RECEPIENT
                        char[] splitter3 = { ',', ';', ' ', '|' };
                        string[] ar = strEmailID.Split(splitter3, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string necipient in ar)
                        {
                            mc.Recipients.Add(necipient);
                        }

                        // The from address is a fixed literal. The caller's sender name is shown
                        // as the display name, and the caller's address becomes the reply-to, so
                        // replies go to the caller.
                        mc.FromName = strSendersName;
                        mc.FromEmailID = "notifications@quatefen.com";
                        mc.ReplyTo = strSendersEmailAddress;
                        mc.Subject = strSubject;
                        mc.Body = strHtmlBody;
                        int m_iResult = 0;
                        // The same enum comparison as the other branches selects HTML or text
                        // through the flag passed to SendMail.
                        if (mailtype == (int)BodyType.HTML)
                        {
                            m_iResult = mc.SendMail(true);
                        }
                        else
                        {
                            m_iResult = mc.SendMail(false);
                        }
                        if (m_iResult == 0)
                        {
                            bSuccess = true;
                        }
                        else
                        {
                            bSuccess = false;
                            // Only this transport logs its error text on a non-zero result.
                            KHelper.fnCaptureInfoToLogs(mc.Error, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // false when any step threw, because the empty catch leaves the value it held at that
            // moment.
            return bSuccess;
        }
        //ALL LOCAL METHODS
        private static string fnEmailTop(string strPreamble = "")
        {
            // Returns only the opening half of a page. The string stops inside an open <p> within
            // several nested tables, and fnEmailBottom supplies the matching closing tags.
            string strHTML = "";
            strHTML += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
            strHTML += "<html>";
            strHTML += "<head>";
            strHTML += "<title>Quatefen</title>";
            strHTML += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">";
            strHTML += "</head>";
            strHTML += "<body bgcolor=\"#ffffff\" leftmargin=\"0\" topmargin=\"0\" marginwidth=\"0\" marginheight=\"0\">";
            // A blank preamble trims to "" and skips the preamble block, as in the template path
            // of fnSendEmail.
            strPreamble = strPreamble.Trim();
            if (strPreamble != "")
            {
                strHTML += "    <div align=\"left\" width=\"100%\" style=\"border: none; background-color: #ffffff;text-align: left; padding: 30px;font-family: Helvetica, Arial, sans-serif;font-size: 14px; color: #333333;\" border=\"0\">";
                strHTML += "    <p>";
                strHTML += strPreamble;
                strHTML += "    </p>";
                strHTML += "    <hr/>";
                strHTML += "    </div>";
            }

            // The outer tables centre the content. Each <table>, <tr> and <td> opened from here on
            // stays open for fnEmailBottom to close.
            strHTML += "    <table align=\"center\" width=\"100%\" style=\"border: none; background-color: #ffffff; text-align: center;padding: 30px;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "        <tr>";
            strHTML += "            <td>";
            strHTML += "                <table align=\"center\" style=\"border: none; text-align: left;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "                    <tr>";
            strHTML += "                        <td>";
            strHTML += "                            <table style=\"border: none;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "                                <tr>";
            strHTML += "                                    <td colspan=\"2\">";
            strHTML += "                                        <table width=\"100%\" style=\"border: none; border-collapse:collapse; font-family: Helvetica, Arial, sans-serif; font-size:18px; color: #000000;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "\t\t\t\t\t\t\t\t\t\t\t<tr>";
            strHTML += "\t\t\t\t\t\t\t\t\t\t\t\t<td>";
            // The header logo and its link are fixed literals; the reseller logo parameter only
            // affects the footer.
            strHTML += "\t\t\t\t\t\t\t\t\t\t\t\t\t<a href=\"http://www.quatefen.com\"><img alt=\"Email from Quatefen\" src=\"http://www.quatefen.com/required/smalllogo.jpg\"/></a>";
            strHTML += "\t\t\t\t\t\t\t\t\t\t\t\t</td>";
            strHTML += "\t\t\t\t\t\t\t\t\t\t\t</tr>";
            strHTML += "\t\t\t\t\t\t\t\t\t\t</table>";
            strHTML += "                                    </td>";
            strHTML += "                                </tr>";
            strHTML += "                                <tr>";
            strHTML += "                                    <td style=\"text-align:center;border-bottom: 3px solid #cf3533; border-top: 3px solid #cf3533; background-color: #ffffff;\" valign=\"top\">";
            strHTML += "                                        <table background=\"#ffffff\" style=\"background-color: #ffffff; border: none; border-collapse:collapse; font-family: Helvetica, Arial, sans-serif; font-size:14px; color: #333333;\" cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "                                            <tr>";
            strHTML += "                                                <td valign=\"top\" style=\"text-align:left;padding: 30px;\">";
            // The caller's body is appended right after this open paragraph, so it renders inside
            // the padded cell.
            strHTML += "\t\t\t\t\t\t\t\t\t\t\t\t\t<p>";
            return strHTML;
        }
        //START GLOBAL OTHER MAIL BOTTOM
        private static string fnEmailBottom(string strHelpURL = "", string strResellerEmailLogoFileName = "", string strResellerURLSubdomainReplacementText = "")
        {
            // The manager URL feeds the Downloads link, and it is resolved on every call.
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "")
            {
                // String.Replace changes every occurrence of "manager" in the URL, not just the
                // subdomain, so any path segment containing "manager" is rewritten as well.
                strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);
            }

            string StrHTML = "";
            // Starts by closing the <p>, cell, row and tables that fnEmailTop left open, so it
            // must only follow fnEmailTop.
            StrHTML += "                                                    </p>";
            StrHTML += "\t\t\t\t\t\t\t\t\t\t\t\t</td>";
            StrHTML += "                                            </tr>";
            StrHTML += "                                            <tr>";
            StrHTML += "\t                                            <td colspan=\"2\" style=\"text-align:center;\"><span style=\"color:#000000;font-size:10px\">PLEASE DO NOT REPLY TO THIS MAIL. THIS IS AN AUTO GENERATED MAIL AND REPLIES TO THIS EMAIL ID ARE NOT ATTENDED</span><br/><br/></td>";
            StrHTML += "                                            </tr>";
            StrHTML += "                                        </table>";
            StrHTML += "                                    </td>";
            StrHTML += "                                </tr>";
            StrHTML += "                                <tr>";
            StrHTML += "                                    <td colspan=\"2\" style=\"background-color:#f6f6f6; padding:0px 0 10px 0;color:rgb(187,189,191);\">";
            StrHTML += "                                        <table width=\"100%\" cellspacing=\"0\" cellpadding=\"10\" style=\"border: 0; border-collapse:collapse; border: none; border-collapse:collapse; font-family: Helvetica, Arial, sans-serif; font-size:12px; color: #333333;\">";
            StrHTML += "                                            <tr>";
            StrHTML += "                                                <td style=\"width:50%\" valign=\"top\">";
            StrHTML += "                                                    <p style=\"margin:0;padding:0;\">";

            // When a reseller logo is given, it appears before the links, separated by
            // non-breaking spaces; otherwise only the links are shown.
            if (strResellerEmailLogoFileName != "")
            {
                StrHTML += "                                                        <img src=\"" + strResellerEmailLogoFileName + "\"/>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";
            }
            if (strHelpURL != "")
            {
                // "Downloads" is appended straight after the manager URL with no separator, so
                // whether a slash appears between them depends on the URL's own trailing slash.
                StrHTML += "                                                        <a style=\"border:1;color:#cf3533;\"  href=\"" + strHelpURL + "\">Help</a> | <a style=\"border:1;color:#cf3533;\"  href=\"" + strManagerURL + "Downloads\">Downloads</a> ";
            }
            else
            {
                StrHTML += "                                                        <a style=\"border:1;color:#cf3533;\"  href=\"" + strManagerURL + "Downloads\">Downloads</a> ";
            }
            StrHTML += "                                                    </p>";
            StrHTML += "                                                </td>";
            StrHTML += "                                                <td style=\"color:rgb(0,0,0); text-align:right;\"  valign=\"top\">";
            StrHTML += "                                                    <p style=\"margin:0;padding:0\">";
            // The closing year comes from UTC time, so around midnight on 31 December it can
            // differ from the local year.
            StrHTML += "                                                        Copyright © 2010-" + DateTime.UtcNow.ToString("yyyy") + " Quatefen Limited, All rights reserved<br/><a style=\"border:1;color:#cf3533;\" href=\"www.quatefen.com\">www.quatefen.com</a>";
            StrHTML += "                                                    </p>";
            StrHTML += "                                                </td>";
            StrHTML += "                                            </tr>";
            StrHTML += "                                            ";
            StrHTML += "                                        </table>";
            StrHTML += "                                    </td>";
            StrHTML += "                                </tr>";
            StrHTML += "                            </table>";
            StrHTML += "                        </td>";
            StrHTML += "                    </tr>";
            StrHTML += "                </table>";
            StrHTML += "            </td>";
            StrHTML += "        </tr>";
            StrHTML += "    </table>";
            StrHTML += "</body>";
            StrHTML += "</html>";
            return StrHTML;
        }
        /// <summary>
        /// Another opening half of a page, with a coloured title bar. It ends inside an open
        /// &lt;td&gt;, and fnEmailBottomNew closes it starting with &lt;/td&gt;.
        /// </summary>
        private static string fnEmailTopNew(string strPreamble = "")
        {
            string strHTML = "";
            strHTML += "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
            strHTML += "<html>";
            strHTML += "<head>";
            // This variant declares us-ascii, where fnEmailTop declares iso-8859-1.
            strHTML += "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=us-ascii\" />";
            strHTML += "    <title>Quatefen Message</title>";
            strHTML += "</head>";
            // The <body> tag is split across two appends; the style attribute on the next line
            // completes it before the closing '>'.
            strHTML += "<body bgcolor=\"#ffffff\" leftmargin=\"0\" topmargin=\"0\" marginwidth=\"0\" marginheight=\"0\"";
            strHTML += "    style=\"text-align: center\">";
            strPreamble = strPreamble.Trim();
            if (strPreamble != "")
            {
                strHTML += "    <div align=\"left\" width=\"100%\" style=\"border: none; background-color: #ffffff;text-align: left; padding: 30px;font-family: Helvetica, Arial, sans-serif;font-size: 14px; color: #333333;\" border=\"0\">";
                strHTML += "    <p>";
                strHTML += strPreamble;
                strHTML += "    </p>";
                strHTML += "    <hr/>";
                // Two line breaks follow the preamble block here, which fnEmailTop does not add.
                strHTML += "    </div><br/><br/>";
            }
            // Unlike fnEmailTop, these tables carry explicit <tbody> elements, which
            // fnEmailBottomNew closes in matching order.
            strHTML += "    <table align=\"center\" style=\"border: none; background-color: #ffffff; text-align: center;";
            strHTML += "        padding: 30px;\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "        <tbody>";
            strHTML += "            <tr>";
            strHTML += "                <td>";
            strHTML += "                    <table align=\"center\" style=\"border: none; width: 100%;\" border=\"0\" cellpadding=\"0\"";
            strHTML += "                        cellspacing=\"0\">";
            strHTML += "                        <tbody>";
            strHTML += "                            <tr>";
            // Vendor-prefixed border-radius properties round the title bar's top corners; each
            // prefix targets a different engine, and the unprefixed form covers the rest.
            strHTML += "                                <td style=\"-webkit-border-top-left-radius: 10px; -moz-border-top-left-radius: 10px;";
            strHTML += "                                    -ms-border-top-left-radius: 10px; border-top-left-radius: 10px; -webkit-border-top-right-radius: 10px;";
            strHTML += "                                    -moz-border-top-right-radius: 10px; -ms-border-top-right-radius: 10px; border-top-right-radius: 10px;";
            strHTML += "                                    text-align: center; padding: 5px; background-color: #CF3533; border: none; font-family: Helvetica, Arial, sans-serif;";
            strHTML += "                                    font-size: 12px; color: #FFFFFF;\">";
            strHTML += "                                    <b>QUATEFEN MESSAGE</b>";
            strHTML += "                                </td>";
            strHTML += "                            </tr>";
            strHTML += "                            <tr>";
            strHTML += "                                <td style=\"border: 1px solid #cf3533; background-color: #ffffff;\" align=\"center\"";
            strHTML += "                                    valign=\"top\">";
            strHTML += "                                    <table background=\"#ffffff\" style=\"background-color: #ffffff; border: none; border-collapse: collapse;";
            strHTML += "                                        font-family: Helvetica, Arial, sans-serif; font-size: 12px; color: #333333;\"";
            strHTML += "                                        cellpadding=\"0\" cellspacing=\"0\">";
            strHTML += "                                        <tbody>";
            strHTML += "                                            <tr>";
            // The caller's body is appended right after this open cell; no <p> is opened, unlike
            // in fnEmailTop.
            strHTML += "                                                <td valign=\"top\" style=\"padding: 30px; text-align: left;\">";

            return strHTML;
        }
        //START GLOBAL OTHER MAIL BOTTOM
        private static string fnEmailBottomNew(string strHelpURL = "", string strResellerEmailLogoFileName = "", string strResellerURLSubdomainReplacementText = "")
        {
            string strManagerURL = KMailManager.fnGetManagerURL();
            if (strResellerURLSubdomainReplacementText != "")
            {
                strManagerURL = strManagerURL.Replace("manager", strResellerURLSubdomainReplacementText);
            }

            string StrHTML = "";
            // Closes the open body cell and the tables from fnEmailTopNew before the footer row
            // starts.
            StrHTML += "                                                </td>";
            StrHTML += "                                            </tr>";
            StrHTML += "                                        </tbody>";
            StrHTML += "                                    </table>";
            StrHTML += "                                </td>";
            StrHTML += "                            </tr>";
            StrHTML += "                            <tr>";
            StrHTML += "                                <td style=\"background-color: #f6f6f6; width: 100%; padding: 0px 0 10px 0; color: rgb(187,189,191);\">";
            StrHTML += "                                    <table width=\"100%\" cellspacing=\"0\" cellpadding=\"10\" style=\"border: 0; border-collapse: collapse;";
            StrHTML += "                                        border: none; border-collapse: collapse; font-family: Helvetica, Arial, sans-serif;";
            StrHTML += "                                        font-size: 12px; color: #333333;\">";
            StrHTML += "                                        <tbody>";
            StrHTML += "                                            <tr>";
            // A logo adds a narrow left cell and right-aligns the links. Without one, a single
            // centred cell holds the links. The help, support and download links in both layouts
            // are literal strings.
            if (strResellerEmailLogoFileName != "")
            {
                StrHTML += "                                                <td style=\"width:10%; text-align:left;\" valign=\"top\"><img src=\"" + strResellerEmailLogoFileName + "\"/></td>";
                StrHTML += "                                                <td style=\"width: 90%; text-align: right\" valign=\"top\">";
                StrHTML += "                                                    <p style=\"margin: 0; padding: 0;white-space: nowrap\">";
                StrHTML += "                                                        <a style=\"border: 1; color: #cf3533;\" href=\"https://help.quatefen.com\">Help</a>";
                StrHTML += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"http://support.quatefen.com\">Support</a>";
                StrHTML += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"https://manager.quatefen.com/Downloads\">";
                StrHTML += "                                                            Downloads</a>";
                StrHTML += "                                                    </p>";
                StrHTML += "                                                </td>";
            }
            else
            {
                StrHTML += "                                                <td style=\"width: 50%; text-align: center\" valign=\"top\">";
                StrHTML += "                                                    <p style=\"margin: 0; padding: 0;\">";
                StrHTML += "                                                        <a style=\"border: 1; color: #cf3533;\" href=\"https://help.quatefen.com\">Help</a>";
                StrHTML += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"http://support.quatefen.com\">Support</a>";
                StrHTML += "                                                        | <a style=\"border: 1; color: #cf3533;\" href=\"https://manager.quatefen.com/Downloads\">";
                StrHTML += "                                                            Downloads</a>";
                StrHTML += "                                                    </p>";
                StrHTML += "                                                </td>";
            }
            StrHTML += "                                            </tr>";
            StrHTML += "                                            <tr>";
            if (strResellerEmailLogoFileName != "")
            {
                StrHTML += "                                                <td colspan=\"2\" valign=\"top\" style=\"width: 100%; color: rgb(0,0,0); text-align: center;\">";
            }
            else
            {
                StrHTML += "                                                <td valign=\"top\" style=\"width: 100%; color: rgb(0,0,0); text-align: center;\">";
            }
            StrHTML += "                                                    <p style=\"margin: 0; padding: 0\">";
            StrHTML += "                                                        Copyright &copy; 2010-";
            // The year comes from UTC time, as in fnEmailBottom.
            StrHTML += System.DateTime.UtcNow.Year.ToString();
            StrHTML += "&nbsp;Quatefen Limited, All rights reserved<br />Quatefen&reg; is a Registered Trademark of Quatefen Limited, UK<br/>";
            StrHTML += "                                                        <a style=\"border: 1; color: #cf3533;\" href=\"www.quatefen.com\">www.quatefen.com</a>";
            StrHTML += "                                                    </p>";
            StrHTML += "                                                </td>";
            StrHTML += "                                            </tr>";
            StrHTML += "                                        </tbody>";
            StrHTML += "                                    </table>";
            StrHTML += "                                </td>";
            StrHTML += "                            </tr>";
            StrHTML += "                        </tbody>";
            StrHTML += "                    </table>";
            StrHTML += "                </td>";
            StrHTML += "            </tr>";
            StrHTML += "        </tbody>";
            // Closes the outermost table and the page that fnEmailTopNew opened.
            StrHTML += "    </table>";
            StrHTML += "</body>";
            StrHTML += "</html>";
            return StrHTML;
        }
        //END GLOBAL OTHER MAIL BOTTOM
    }
}
