/*
 * Sends one email through Exchange Web Services using the server URL, credentials, subject, body,
 * recipient lists and attachments set on the instance. SendMail checks the required settings and
 * installs a process-wide certificate check. It then tries the send with the Exchange2007_SP1
 * schema, and if anything in that attempt throws, it rebuilds the service and message with
 * Exchange2010_SP1 and tries once more. fnSetCredentialsAndProxy points the first attempt's
 * service at the system proxy when one applies. SendMail returns 0 on success and a non-zero code
 * otherwise, leaving the reason in Error.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Data;

namespace KHelperFunctions
{
    public class MailClient
    {
        private string strServerUrl = "";
        private string strUsername = "";
        private string strPassword = "";
        private string strBody = "";
        private string strSubject = "";
        /// <summary>
        /// These lists are untyped, and SendMail casts every element to string. Each element must
        /// therefore be an address, or a file path for attachments, given as a string.
        /// </summary>
        private ArrayList arrRecipients = new ArrayList();
        private ArrayList arrCCRecipients = new ArrayList();
        private ArrayList arrBccRecipients = new ArrayList();
        private ArrayList arrAttachments = new ArrayList();
        private string strError = "";
        private BodyType enumBodyType;
        private Boolean bSaveInSentItems;

        // constructs a new mail client with the default values
        public MailClient()
        {
            strServerUrl = "";
            strUsername = "";
            strPassword = "";
            strBody = "";
            strSubject = "";
            arrRecipients.Clear();
            arrCCRecipients.Clear();
            arrBccRecipients.Clear();
            arrAttachments.Clear();
            strError = "";
            bSaveInSentItems = true;
            enumBodyType = BodyType.Text;
        }

        public string ServerUrl
        {
            get { return strServerUrl; }
            set { strServerUrl = value; }
        }
        public string Username
        {
            get { return strUsername; }
            set { strUsername = value; }
        }
        public string Password
        {
            get { return strPassword; }
            set { strPassword = value; }
        }
        public string Body
        {
            get { return strBody; }
            set { strBody = value; }
        }
        public string Subject
        {
            get { return strSubject; }
            set { strSubject = value; }
        }
        /// <summary>
        /// A setter replaces the whole list. Assigning null makes both send attempts throw on
        /// Count, which ends in a -1 return.
        /// </summary>
        public ArrayList Recipients
        {
            get { return arrRecipients; }
            set { arrRecipients = value; }
        }
        public ArrayList CcRecipients
        {
            get { return arrCCRecipients; }
            set { arrCCRecipients = value; }
        }
        public ArrayList BccRecipients
        {
            get { return arrBccRecipients; }
            set { arrBccRecipients = value; }
        }
        public ArrayList Attachments
        {
            get { return arrAttachments; }
            set { arrAttachments = value; }
        }
        public BodyType BodyType
        {
            get { return enumBodyType; }
            set { enumBodyType = value; }
        }
        public bool SaveInSentItems
        {
            get { return bSaveInSentItems; }
            set { bSaveInSentItems = value; }
        }
        public string Error
        {
            get { return strError; }
            set { strError = value; }
        }

        /// <summary>
        /// A string that is not a valid absolute URI makes new Uri throw instead of returning
        /// false.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Only chain errors get a second look here. Each chain status is walked, an UntrustedRoot
        /// status on a self-signed certificate is passed over, and the first other status that is
        /// not NoError rejects. A name mismatch or missing certificate without chain errors is
        /// rejected by the final else.
        /// </summary>
        private static bool CertificateValidationCallBack(
                                object sender,
                                System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                System.Security.Cryptography.X509Certificates.X509Chain chain,
                                System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            KHelper.fnCaptureInfoToLogs("Checking for SSL Policy errors");
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                KHelper.fnCaptureInfoToLogs("No SSL Policy Errors");
                return true;
            }
            else
            {
                if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                {
                    KHelper.fnCaptureInfoToLogs("Found SSL Policy Errors. Now evaluating all the errors in the chain");
                    if (chain != null && chain.ChainStatus != null)
                    {
                        int i = 1;
                        foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                        {
                            KHelper.fnCaptureInfoToLogs("SSL Policy Error #" + i.ToString() + ": " + status.StatusInformation);
                            // Example: a certificate whose Subject and Issuer strings are equal
                            // and whose only status is UntrustedRoot is skipped and then accepted.
                            // The same status on a certificate from a different issuer falls to
                            // the else and rejects.
                            if ((certificate.Subject == certificate.Issuer) &&
                               (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                            {
                                // Self-signed certificates with an untrusted root are valid. 
                                KHelper.fnCaptureInfoToLogs("The certificate is self signed, so we will ignore this and continue");
                                continue;
                            }
                            else
                            {
                                if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                                {
                                    // If there are any other errors in the certificate chain, the certificate is invalid,
                                    // so the method returns false.
                                    KHelper.fnCaptureInfoToLogs("Since we have found a error, we will fail the SSL Policy acceptance");
                                    return false;
                                }
                            }
                        }
                    }

                    // When processing reaches this line, the only errors in the certificate chain are 
                    // untrusted root errors for self-signed certificates. These certificates are valid
                    // for default Exchange server installations, so return true.
                    KHelper.fnCaptureInfoToLogs("The SSL Policy is acceptable, so we can proceed with trying to send the email");
                    return true;
                }
                else
                {
                    // In all other cases, return false.
                    KHelper.fnCaptureInfoToLogs("There is some SSL policy error, but not able to capture it. Hence returning false");
                    return false;
                }
            }
        }

        // sends the mail
        public int SendMail()
        {
            // These are declared outside the try so the finally can clear them. iRC stays 0 unless
            // the outer catch sets it.
            ExchangeService exchService = null;
            EmailMessage emailMsg = null;
            int iRC = 0;

            // Error is cleared first so it reports only this call's outcome.
            strError = "";

            // The callback assigned inside this try is process-wide. It replaces any earlier
            // callback and stays in force for every later HTTPS request in the process, not just
            // this send.
            try
            {
                // This is needed as the Geotrust cert even though valid might fail the chain test due to the file missing, and fails the SSL test that kills the application.
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                // Username and password are checked before any service is built. A missing
                // password returns 550 rather than -1, so callers can tell the two cases apart.
                if (strUsername.Length == 0)
                {
                    strError = "No username supplied";
                    return -1;
                }
                if (strPassword.Length == 0)
                {
                    strError = "No password supplied";
                    return 550;
                }

                // setup
                Boolean bIsEmailSent = false;
                // Any exception in this first attempt, whether from building the message or from
                // sending it, is logged and swallowed so the 2010 attempt runs. The early returns
                // for a missing URL or missing recipients are not exceptions and leave SendMail at
                // once.
                try
                {
                    KHelper.fnCaptureInfoToLogs("Attempt sending the email using the Exchange2007 Protocol");
                    exchService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                    exchService.Credentials = new WebCredentials(strUsername, strPassword);
                    // The URL is checked before new Uri is called, so an empty URL returns -1
                    // instead of throwing.
                    if (strServerUrl.Length == 0)
                    {
                        strError = "No server url supplied";
                        return -1;
                    }
                    exchService.Url = new Uri(strServerUrl);
                    // The return code is ignored, so a failed proxy lookup does not stop the send.
                    fnSetCredentialsAndProxy(exchService);
                    // At least one address is needed across To, Cc and Bcc.
                    if ((arrRecipients.Count == 0) && (arrBccRecipients.Count == 0) && (arrCCRecipients.Count == 0))
                    {
                        strError = "No recipients supplied";
                        return -1;
                    }
                    emailMsg = new EmailMessage(exchService);
                    for (int i = 0; i < arrRecipients.Count; i++)
                    {
                        string strRecipient = (string)arrRecipients[i];
                        emailMsg.ToRecipients.Add(strRecipient);
                    }
                    for (int i = 0; i < arrCCRecipients.Count; i++)
                    {
                        string strRecipient = (string)arrCCRecipients[i];
                        emailMsg.CcRecipients.Add(strRecipient);
                    }
                    for (int i = 0; i < arrBccRecipients.Count; i++)
                    {
                        string strRecipient = (string)arrBccRecipients[i];
                        emailMsg.BccRecipients.Add(strRecipient);
                    }
                    emailMsg.Subject = strSubject;
                    for (int i = 0; i < arrAttachments.Count; i++)
                    {
                        string strAttachment = (string)arrAttachments[i];
                        emailMsg.Attachments.AddFileAttachment(strAttachment);
                    }
                    emailMsg.Body = new MessageBody(enumBodyType, strBody);
                    // SendAndSaveCopy sends the message and stores a copy in the sender's Sent
                    // Items. Send only sends it.
                    if (bSaveInSentItems) emailMsg.SendAndSaveCopy();
                    else emailMsg.Send();

                    // This is set only after the send call returns, so an exception from the send
                    // itself also triggers the retry.
                    bIsEmailSent = true;
                }
                catch (Exception obj)
                {
                    KHelper.fnCaptureInfoToLogs("Unable to send the email using Exchange Protocol 2007 will attempt with 2010");
                }

                // The retry repeats the first attempt with a fresh service and message but does
                // not call fnSetCredentialsAndProxy. Its exceptions are not caught locally and
                // reach the outer catch.
                if (!bIsEmailSent)
                {
                    KHelper.fnCaptureInfoToLogs("Attempt sending the email using the Exchange2010 Protocol");
                    exchService = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
                    exchService.Credentials = new WebCredentials(strUsername, strPassword);
                    if (strServerUrl.Length == 0)
                    {
                        strError = "No server url supplied";
                        return -1;
                    }
                    exchService.Url = new Uri(strServerUrl);

                    if ((arrRecipients.Count == 0) && (arrBccRecipients.Count == 0) && (arrCCRecipients.Count == 0))
                    {
                        strError = "No recipients supplied";
                        return -1;
                    }
                    emailMsg = new EmailMessage(exchService);
                    for (int i = 0; i < arrRecipients.Count; i++)
                    {
                        string strRecipient = (string)arrRecipients[i];
                        emailMsg.ToRecipients.Add(strRecipient);
                    }
                    for (int i = 0; i < arrCCRecipients.Count; i++)
                    {
                        string strRecipient = (string)arrCCRecipients[i];
                        emailMsg.CcRecipients.Add(strRecipient);
                    }
                    for (int i = 0; i < arrBccRecipients.Count; i++)
                    {
                        string strRecipient = (string)arrBccRecipients[i];
                        emailMsg.BccRecipients.Add(strRecipient);
                    }
                    emailMsg.Subject = strSubject;
                    for (int i = 0; i < arrAttachments.Count; i++)
                    {
                        string strAttachment = (string)arrAttachments[i];
                        emailMsg.Attachments.AddFileAttachment(strAttachment);
                    }
                    emailMsg.Body = new MessageBody(enumBodyType, strBody);
                    if (bSaveInSentItems) emailMsg.SendAndSaveCopy();
                    else emailMsg.Send();
                }
            }
            catch (Exception ex)
            {
                // When both attempts fail, Error holds the 2010 attempt's message, since the 2007
                // one was only logged.
                KHelper.fnCaptureInfoToLogs("Failed sending email: " + ex.Message);
                strError = ex.Message;
                iRC = -1;
            }
            finally
            {
                exchService = null;
                emailMsg = null;
            }

            // 0 means one of the two attempts finished its send call without throwing.
            return iRC;
        }

        /// <summary>
        /// This function takes the desired service and the parent function should dispose off this function
        /// once the invoking function is done retreiving / performing any operations on Exchange.
        /// </summary>
        /// <param name="objService"></param>
        /// <returns></returns>
        public int fnSetCredentialsAndProxy(ExchangeService objService)
        {
            // objService.Url must be set before this call. GetProxy returns the request URI itself
            // when the address bypasses the system proxy, and the comparison below uses that to
            // tell the two cases apart. Returns 0, or -1 if anything throws.
            int iRC = 0;
            try
            {
                // Reference: https://blogs.msdn.microsoft.com/exchangedev/2012/02/22/configuring-exchange-web-services-clients-for-proxy-use/
                IWebProxy wp = WebRequest.GetSystemWebProxy();
                Uri requestUri = objService.Url;
                Uri proxyUri = wp.GetProxy(requestUri);
                // Example: when the system routes the server URL through a proxy, GetProxy returns
                // the proxy's URI. That differs from the request URI, so the service gets that
                // proxy with the logged-on user's default network credentials.
                if (requestUri != proxyUri)
                {
                    // - Set the appropriate default credentials policy
                    //   The proxy uses the current user's default network credentials.
                    wp.Credentials = CredentialCache.DefaultNetworkCredentials;

                    // - Apply the Proxy to the ExchangeService
                    objService.WebProxy = wp;

                    // - Do not use the Expect-100 behavior of WebRequest
                    // Expect-100 handshake issue when communicating to Exchange Server 
                    // when going through a web proxy.
                    ServicePointManager.Expect100Continue = false;
                }
                else  // No proxy is used for this address, so connect directly.
                {
                    try
                    {
                    }
                    finally
                    {
                        objService.WebProxy = null;
                    }
                }
                // Expect100Continue is a static ServicePointManager setting. Turning it off here
                // affects every later request in the process, whichever branch ran.
                ServicePointManager.Expect100Continue = false;
            }
            catch
            {
                iRC = -1;
            }
            return iRC;
        }
    }
}
