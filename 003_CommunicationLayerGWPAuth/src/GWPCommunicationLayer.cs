/*
 * Sends a command, made of an object name, a command name and an XML parameter string, to one of
 * three SOAP services (secure, GWP or GMS) and turns the XML string each returns into a
 * KCommEventArgs. KCommunicationsLayer picks the endpoint, sets up proxy and credentials, forces
 * TLS 1.2, and makes the call either on the caller's thread or on one BackgroundWorker. Async
 * calls share one worker and one KCommEventArgs instance and report through a callback, while each
 * sync call returns its own new instance. The GWP sync path also registers MyPolicy so a rejected
 * server certificate can be reported as CertData. Several settings written here live on the static
 * ServicePointManager and so apply to the whole process: SecurityProtocol, Expect100Continue and
 * CertificatePolicy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Net;
using System.Net.Security;

using System.Xml;
using System.Xml.Serialization;

namespace CommunicationLayer_GWPAuth
{
    /// <summary>
    /// Holds one command's outcome: a success flag, the text from the server or the exception, and
    /// the payload. Every fnParse method first sets m_bResult to false, so a reply that cannot be
    /// parsed reads as a failure.
    /// </summary>
    public class KCommEventArgs : EventArgs
    {
        /// <summary>
        /// A fresh instance reads as success with an empty message and data; every caller in this
        /// file resets these three fields before the call anyway.
        /// </summary>
        public string m_strResultData = "";
        public bool m_bResult = true;
        public string m_strMessage = "";

        public void fnParseResult(string strResult)
        {
            // This is cleared first so that any exception below marks the command failed while
            // m_strMessage and m_strResultData keep the values the caller set. Such an exception
            // can come from malformed XML, or from a missing result, message or data element,
            // where SelectSingleNode returns null and InnerText throws.
            m_bResult = false;

            try
            {
                //Parse the xml result
                XmlDocument objxmlResultDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the
                // reply refers to.
                objxmlResultDoc.XmlResolver = null;
                objxmlResultDoc.LoadXml(strResult);
                string strResultCode = objxmlResultDoc.SelectSingleNode("/gwp/result").InnerText;
                string strMessage = objxmlResultDoc.SelectSingleNode("/gwp/message").InnerText;
                
                // Changed code cause on DOM the innerText was showing as blank when passing Symmetric_Encrypt encrypted string as the result.
                string strResultData = objxmlResultDoc.SelectSingleNode("/gwp/data").InnerXml.ToString();

                // InnerXml keeps a CDATA section with its markers: <data><![CDATA[abc]]></data>
                // gives "<![CDATA[abc]]>", and reading InnerText instead gives "abc". Child
                // elements in data are kept as markup.
                if (strResultData.StartsWith("<![CDATA[", StringComparison.OrdinalIgnoreCase))
                {
                    strResultData = objxmlResultDoc.SelectSingleNode("/gwp/data").InnerText;
                }

                //Check the result stoken
                if (strResultCode.ToLower() == "false")
                {
                    // Only the text false, in any letter case, marks failure. "FALSE" fails, while
                    // "true", "1" or an empty result element all count as success.
                    m_bResult = false;
                }
                else
                {
                    m_bResult = true;
                }

                // These are stored only after all three lookups have worked, so a reply missing
                // any of them changes neither field.
                m_strMessage = strMessage;
                m_strResultData = strResultData;

            }
            catch
            {
            }
        }

        //In the case of iOS, the request to the server is formatted a little different.
		//The actual response will be <response> and it will have all the resulting data encrypted with Exchange Password.
		//This handles such responses
        public void fnParseResultIOS(string strResult)
        {
            // Cleared first for the same reason as in fnParseResult; the message and result code
            // are read the same way, but the payload comes from a nested document.
            m_bResult = false;

            try
            {
                XmlDocument objxmlResultDoc = new XmlDocument();
                objxmlResultDoc.XmlResolver = null;
                objxmlResultDoc.LoadXml(strResult);
                string strResultCode = objxmlResultDoc.SelectSingleNode("/gwp/result").InnerText;
                string strMessage = objxmlResultDoc.SelectSingleNode("/gwp/message").InnerText;
                string strResultData = "";

                // The path is relative to the document node, so it matches the same element as
                // /gwp/data/gwp/response, which is a gwp element nested inside data. When it is
                // missing, nothing is decrypted and m_strResultData is set to an empty string.
                if ( objxmlResultDoc.SelectSingleNode("gwp/data/gwp/response") != null)
                {
                    strResultData = objxmlResultDoc.SelectSingleNode("gwp/data/gwp/response").InnerXml.ToString();
                }
                
                //Check the result stoken
                if (strResultCode.ToLower() == "false")
                {
                    m_bResult = false;
                }
                else
                {
                    m_bResult = true;
                }

                m_strMessage = strMessage;
                string strUnencryptedData = "";

                // The decrypted text is read back from the ref argument. m_bResult has already
                // been set from the result code, so it does not show whether decryption produced
                // anything. If Decrypt throws, the catch leaves m_strResultData at its earlier
                // value.
                if (!String.IsNullOrEmpty(strResultData))
                {
                    KSecure.SymmIOS.Decrypt(strResultData, KSecure.Constants.IOSEXCHANGE, ref strUnencryptedData);
                }

               
                m_strResultData = strUnencryptedData;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns its own flag. That flag is true only when the server reported success and the
        /// payload decrypted to non-empty text, whereas m_bResult reflects only the server's result
        /// code. m_strResultData is written only on full success. A caller that reads just the
        /// fields therefore sees m_bResult true with data left at its earlier value when decryption
        /// fails.
        /// </summary>
        public bool fnParseResultForClients(string strResult)
        {
            bool retVal=false;
            m_bResult = false;

            try
            {
                //Parse the xml result
                XmlDocument objxmlResultDoc = new XmlDocument();
                objxmlResultDoc.XmlResolver = null;
                objxmlResultDoc.LoadXml(strResult);
                string strResultCode = objxmlResultDoc.SelectSingleNode("/gwp/result").InnerText;
                string strMessage = objxmlResultDoc.SelectSingleNode("/gwp/message").InnerText;
                string strResultData = objxmlResultDoc.SelectSingleNode("/gwp/data").InnerXml.ToString();

                //Check the result stoken
                if (strResultCode.ToLower() == "false")
                {
                    m_bResult = false;
                }
                else
                {
                    m_bResult = true;
                }

                m_strMessage = strMessage;

                // Only a successful reply is decoded. The /gwp/data content must itself be a gwp
                // document with name, token and response children; plain text there makes LoadXml
                // throw, and the catch returns false.
                if (m_bResult)
                {
                    //Parse the data for the sender and decrypt it
                    XmlDocument objResultDataXMLDoc = new XmlDocument();
                    objResultDataXMLDoc.XmlResolver = null;
                    objResultDataXMLDoc.LoadXml(strResultData);
                    
                    XmlNode xn=objResultDataXMLDoc.SelectSingleNode("/gwp/name");
                    string strSenderPublicKey="";
                    if (xn != null)
                    {
                        strSenderPublicKey = xn.InnerText.ToString();
                    }

                    string strEncryptedResponseTokenData = "";
                    XmlNode xnToken = objResultDataXMLDoc.SelectSingleNode("/gwp/token");
                    
                    if (xnToken != null)
                    {
                        strEncryptedResponseTokenData = xnToken.InnerText.ToString();
                    }

                    string strEncryptedReponseData = "";
                    XmlNode xnResponse = objResultDataXMLDoc.SelectSingleNode("/gwp/response");
                    if (xnResponse != null)
                    {
                        strEncryptedReponseData = xnResponse.InnerText.ToString();
                    }

                    string unEncryptedResponseToken = "";

                    // Decoding takes two steps. The token text is decrypted using the name text as
                    // the key, and the result is the key for decrypting the response. If any of
                    // the three texts is empty, this returns false.
                    if (!String.IsNullOrEmpty(strSenderPublicKey) && 
                        !String.IsNullOrEmpty(strEncryptedReponseData) &&
                        !String.IsNullOrEmpty(strEncryptedResponseTokenData))
                    {
                        //Decrypt to get the response token
                        KSecure.SymmIOS.Decrypt(strEncryptedResponseTokenData, strSenderPublicKey, ref unEncryptedResponseToken);

                        if (unEncryptedResponseToken != null && unEncryptedResponseToken.Length > 0)
                        {
                            //decrypt the response data
                            string strUnEncryptedData = "";
                            KSecure.SymmIOS.Decrypt(strEncryptedReponseData, unEncryptedResponseToken, ref strUnEncryptedData);

                            if (strUnEncryptedData != null && strUnEncryptedData.Length > 0)
                            {
                                m_strResultData = strUnEncryptedData;
                                retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                    else
                    {
                        retVal = false;
                    }
                    
                }
            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Follows the same steps as fnParseResult for replies whose root is gms instead of gwp. A
        /// reply with a gwp root fails the first lookup and leaves m_bResult false.
        /// </summary>
        public void fnParseResultGMS(string strResult)
        {
            m_bResult = false;

            try
            {
                //Parse the xml result
                XmlDocument objxmlResultDoc = new XmlDocument();
                objxmlResultDoc.XmlResolver = null;
                objxmlResultDoc.LoadXml(strResult);
                string strResultCode = objxmlResultDoc.SelectSingleNode("/gms/result").InnerText;
                string strMessage = objxmlResultDoc.SelectSingleNode("/gms/message").InnerText;

                // Changed code cause on DOM the innerText was showing as blank when passing Symmetric_Encrypt encrypted string as the result.
                string strResultData = objxmlResultDoc.SelectSingleNode("/gms/data").InnerXml.ToString();
                if (strResultData.StartsWith("<![CDATA[", StringComparison.OrdinalIgnoreCase))
                {
                    strResultData = objxmlResultDoc.SelectSingleNode("/gms/data").InnerText;
                }

                //Check the result stoken
                if (strResultCode.ToLower() == "false")
                {
                    m_bResult = false;
                }
                else
                {
                    m_bResult = true;
                }

                m_strMessage = strMessage;
                m_strResultData = strResultData;

            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Each Sync method builds a new SOAP client and a new KCommEventArgs for its call. The async
    /// methods instead store their arguments in fields that the single BackgroundWorker reads, and
    /// report through the shared m_objEventArgs. URL, timeout and proxy properties are read when a
    /// call is made, so changing them affects only later calls.
    /// </summary>
    public class KCommunicationsLayer
    {
        public string GWPWebServiceURL
        {
            set { m_strGWPWebServiceURL = value; }
            get { return m_strGWPWebServiceURL; }
        }
        public string GWPSecureWebServiceURL
        {
            set { m_strSecureWebServiceURL = value; }
            get { return m_strSecureWebServiceURL; }
        }
        /// <summary>
        /// Invoked with this instance and the shared KCommEventArgs when an async command finishes
        /// without being cancelled. It must be set before starting an async command because it is
        /// invoked without a null check, and the handler casts the EventArgs back to
        /// KCommEventArgs.
        /// </summary>
        public EventHandler CommunicationCompletionCallbackFunctionName
        {
            set { m_CallbackFunction = value; }
            get { return m_CallbackFunction; }
        }

        /// <summary>
        /// Given in milliseconds and copied to the SOAP client's Timeout; the default of 30000 is
        /// 30 seconds.
        /// </summary>
        public int NTimeOut
        {
            set { m_nTimeOut = value; }
            get { return m_nTimeOut; }
        }

        /// <summary>
        /// One worker per instance, so only one async command can run at a time: RunWorkerAsync
        /// throws InvalidOperationException while the worker IsBusy.
        /// </summary>
        private BackgroundWorker m_objBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Written by the async entry points on the caller's thread and read by DoWork on the
        /// worker thread. m_strServiceURL decides which client DoWork uses.
        /// </summary>
        private string m_strObjectName = "";
        private string m_strCommand = "";
        private string m_strXMLParameters = "";
        private string m_strSecureWebServiceURL = "https://secure.securemail.example/GWPSecureService.asmx";
        private string m_strGWPWebServiceURL = "https://gwp.securemail.example/GWPService.asmx";
        /// <summary>
        /// No property exposes this field, so every GMS call goes to this URL.
        /// </summary>
        private string m_strGMSWebServiceURL = "https://gms.securemail.example/GMService.asmx";
        private string m_strServiceURL = "";
        private int m_nTimeOut = 30000;
        /// <summary>
        /// The same instance is reused by every async command. DoWork resets it at its start, so a
        /// callback that keeps a reference will see it overwritten by the next async command.
        /// </summary>
        private KCommEventArgs m_objEventArgs = new KCommEventArgs();

        private EventHandler m_CallbackFunction;

        /// <summary>
        /// Used only by fnExecuteCommand_Sync_GWP, where a non-empty ProxyUrl replaces detection of
        /// the system proxy.
        /// </summary>
        public string ProxyUrl
        {
            set { m_strProxyUrl = value; }
            get { return m_strProxyUrl; }
        }

        public string ProxyUsername
        {
            set { m_strProxyUsername = value; }
            get { return m_strProxyUsername; }
        }

        public string ProxyPassword
        {
            set { m_strProxyPassword = value; }
            get { return m_strProxyPassword; }
        }

        public string ProxyDomain
        {
            set { m_strProxyDomain = value; }
            get { return m_strProxyDomain; }
        }

        private string m_strProxyUrl="";
        private string m_strProxyUsername = "";
        private string m_strProxyPassword = "";
        private string m_strProxyDomain = "";

        /// <summary>
        /// Set by fnExecuteCommand_Sync_GWP from the policy after an SSL/TLS failure and never
        /// cleared by later calls, so read it together with CertificateError.
        /// </summary>
        public CertData ErrorCertificate
        {
            set { errorCert = value; }
            get { return errorCert; }
        }

        public List<CertData> AllowedCertificates
        {
            set { lstAllowedCertificates = value; }
            get { return lstAllowedCertificates; }
        }
        CertData errorCert;
        List<CertData> lstAllowedCertificates;


        /// <summary>
        /// fnExecuteCommand_Sync_GWP resets this to false at the start of each call and sets it to
        /// true only in its SSL/TLS branch.
        /// </summary>
        public bool CertificateError
        {
            set { m_bCertificateError = value; }
            get { return m_bCertificateError; }
        }
        bool m_bCertificateError;
        public KCommunicationsLayer()
        {

            // WorkerSupportsCancellation must stay true for fnCancelCurrentCommand, because
            // BackgroundWorker.CancelAsync throws InvalidOperationException otherwise.
            m_objBackgroundWorker.WorkerReportsProgress = true;
            m_objBackgroundWorker.WorkerSupportsCancellation = true;
            m_objBackgroundWorker.DoWork += new DoWorkEventHandler(m_objBackgroundWorker_DoWork);
            m_objBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(m_objBackgroundWorker_ProgressChanged);
            m_objBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_objBackgroundWorker_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on a thread-pool thread. The secure client is created and given proxy settings
        /// whatever the target. When the stored URL is the GWP one, a separate GWP client is built
        /// and used in its place.
        /// </summary>
        private void m_objBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GWPSecureService.GWPSecureService objGWPSecureService = new GWPSecureService.GWPSecureService();
            objGWPSecureService.Url = m_strServiceURL;
            fnSetCredentialsAndProxy(objGWPSecureService);

            // Reset before the call so the shared args do not carry the previous command's
            // outcome.
            m_objEventArgs.m_bResult = true;
            m_objEventArgs.m_strMessage = "";
            m_objEventArgs.m_strResultData = "";

            try
            {
                // ServicePointManager is static, so this forces TLS 1.2 for every later connection
                // in the process, not only for this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                objGWPSecureService.Timeout = m_nTimeOut;
                string strXMLResult;
                // The GWP service answers in its own SOAP namespace, so the async GWP command uses its client.
                if (m_strServiceURL == m_strGWPWebServiceURL)
                {
                    // The branch is picked by string equality. fnExecuteCommand_Async_GWP copies
                    // m_strGWPWebServiceURL into m_strServiceURL, so the match holds for it. If
                    // GWPSecureWebServiceURL were set to the same string, the secure async path
                    // would land here as well.
                    GWPService.GWPService objGWPService = new GWPService.GWPService { Url = m_strServiceURL, Timeout = m_nTimeOut };
                    fnSetCredentialsAndProxyGWP(objGWPService);
                    strXMLResult = objGWPService.fnExecuteCommand(m_strObjectName, m_strCommand, m_strXMLParameters);
                }
                else
                    strXMLResult = objGWPSecureService.fnExecuteCommand(m_strObjectName, m_strCommand, m_strXMLParameters);

                // fnParseResult swallows its own parsing errors, so only transport and SOAP faults
                // reach the catch below, which keeps just ex.Message.
                m_objEventArgs.fnParseResult(strXMLResult);
            }
            catch (Exception ex)
            {
                m_objEventArgs.m_strMessage = ex.Message;
                m_objEventArgs.m_strResultData = "";
                m_objEventArgs.m_bResult = false;
            }
            // Cancellation is checked only here, after the call and the parse are done. For a
            // cancelled run, m_objEventArgs is already filled; only the callback is skipped.
            e.Cancel = m_objBackgroundWorker.CancellationPending;
        }

        private void m_objBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        private void m_objBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // CancelAsync only sets the pending flag and does not stop the web call that is
            // already running. Cancelling just stops the callback from being raised; the flag is
            // cleared before this event, so DoWork hands it on as e.Cancel.
            if (!e.Cancelled)
            {
                // When the thread that started the worker has a synchronization context, such as a
                // UI thread, this event runs on that thread; otherwise it runs on a thread-pool
                // thread.
                m_CallbackFunction(this, m_objEventArgs);
            }

        }

        /// <summary>
        /// Stores the arguments for DoWork, starts the worker and returns at once. Calling it again
        /// while a command is running throws InvalidOperationException, which reaches the caller
        /// unchanged.
        /// </summary>
        public void fnExecuteCommand_Async_Secure(string strObjectName, string strCommand, string strXMLParameters)
        {
            try
            {
                m_strObjectName = strObjectName;
                m_strCommand = strCommand;
                m_strXMLParameters = strXMLParameters;
                m_strServiceURL = m_strSecureWebServiceURL;

                m_objBackgroundWorker.RunWorkerAsync();
            }
            catch
            {
                throw;
            }
        }

        public void fnExecuteCommand_Async_GWP(string strObjectName, string strCommand, string strXMLParameters)
        {
            try
            {
                // This also sets TLS 1.2 on the calling thread before the worker starts; DoWork
                // sets it again before it calls the service.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                m_strObjectName = strObjectName;
                m_strCommand = strCommand;
                m_strXMLParameters = strXMLParameters;
                m_strServiceURL = m_strGWPWebServiceURL;

                m_objBackgroundWorker.RunWorkerAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A blocking call to the secure service on the caller's thread. It uses its own
        /// KCommEventArgs, separate from the shared async one, and on a transport error the message
        /// holds only ex.Message.
        /// </summary>
        public KCommEventArgs fnExecuteCommand_Sync_Secure(string strObjectName, string strCommand, string strXMLParameters)
        {
            KCommEventArgs objEventArgs = new KCommEventArgs();

            GWPSecureService.GWPSecureService objGWPSecureService = new GWPSecureService.GWPSecureService();
            objGWPSecureService.Url = m_strSecureWebServiceURL;
            fnSetCredentialsAndProxy(objGWPSecureService);
            objEventArgs.m_bResult = true;
            objEventArgs.m_strMessage = "";
            objEventArgs.m_strResultData = "";

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                objGWPSecureService.Timeout = m_nTimeOut;
                string strXMLResult = objGWPSecureService.fnExecuteCommand(strObjectName, strCommand, strXMLParameters);

                objEventArgs.fnParseResult(strXMLResult);
            }
            catch (Exception ex)
            {
                objEventArgs.m_strMessage = ex.Message;
                objEventArgs.m_strResultData = "";
                objEventArgs.m_bResult = false;
            }

            return objEventArgs;
        }

        /// <summary>
        /// Picks the parser as follows. If parseSecured is true, fnParseResultForClients is used
        /// whatever nParseType is. Otherwise nParseType 1 selects fnParseResultIOS and any other
        /// value selects fnParseResult. For example, (false, 1) uses fnParseResultIOS and (true, 1)
        /// uses fnParseResultForClients.
        /// </summary>
        public KCommEventArgs fnExecuteCommand_Sync_GWP(string strObjectName, string strCommand, string strXMLParameters, bool parseSecured = false, int nParseType = 0)
        {
            KCommEventArgs objEventArgs = new KCommEventArgs();

            GWPService.GWPService objGWPService = new GWPService.GWPService();
            objGWPService.Url = m_strGWPWebServiceURL;

            string proxyErrorString="";
            int nErr = 0;
            // An empty ProxyUrl means the system proxy is used; otherwise the given proxy is. A
            // non-zero result from either setup method records a message, and the request is then
            // not sent, as the branch below shows.
            if (string.IsNullOrEmpty(m_strProxyUrl))
            {
                nErr = fnSetCredentialsAndProxyGWP(objGWPService);
                if (nErr != 0)
                {
                    proxyErrorString = "Failed to set credentials and proxy for web service client";
                }
            }
            else
            {
                nErr = fnSetGivenProxy(objGWPService);
                if (nErr != 0)
                {
                    proxyErrorString = "Failed to set given proxy and credentials for web service client";
                }

            }
            objEventArgs.m_bResult = true;
            objEventArgs.m_strMessage = "";
            objEventArgs.m_strResultData = "";
            m_bCertificateError = false;
            // Assigning CertificatePolicy is process-wide and is not undone when this method
            // returns.
            MyPolicy objMyPolicy = new MyPolicy();
            // Registered for this call, so a failed certificate check leaves its data in errCert.
            ServicePointManager.CertificatePolicy = objMyPolicy;
            try
            {
                objGWPService.Timeout = m_nTimeOut;
                if (string.IsNullOrEmpty(proxyErrorString))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                  
                    string strXMLResult = objGWPService.fnExecuteCommand(strObjectName, strCommand, strXMLParameters);
                    if (parseSecured)
                    {
                        objEventArgs.fnParseResultForClients(strXMLResult);
                    }                    
                    else if (nParseType == 1)
                    {
                        objEventArgs.fnParseResultIOS(strXMLResult);
                    }
                    else
                    {
                        objEventArgs.fnParseResult(strXMLResult);
                    }
                }
                else
                {
                    objEventArgs.m_strMessage = proxyErrorString;
                    objEventArgs.m_strResultData = "";
                    objEventArgs.m_bResult = false;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other calls, this message starts with the exception type, for example
                // "System.Net.WebException" followed by a line break and the exception's own
                // message.
                objEventArgs.m_strMessage = ex.GetType().ToString()+"\r\n"+ex.Message;

                objEventArgs.m_strResultData = "";
                objEventArgs.m_bResult = false;

                // Check if the message is a error with the SSL
                if (ex.Message.Contains("SSL/TLS") && ex.InnerException != null)
                {
                    // The failure is recognised by its text: the message must contain "SSL/TLS"
                    // and the exception must have an inner exception. errCert is filled only if
                    // CheckValidationResult saw a non-zero problem; otherwise ErrorCertificate
                    // becomes null while the flag is still set to true.
                    ErrorCertificate = objMyPolicy.errCert;
                    m_bCertificateError = true;
                }
            }

            return objEventArgs;
        }

        public void fnCancelCurrentCommand()
        {
            // Has no effect when no async command is running.
            if (m_objBackgroundWorker.IsBusy)
            {
                m_objBackgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Sends the secure client through the system proxy when one applies to its Url. Returns 0,
        /// or -1 if anything throws, for example a UriFormatException for an invalid client Url.
        /// </summary>
        public int fnSetCredentialsAndProxy(GWPSecureService.GWPSecureService objService)
        {
            int nErr = 0;

            try
            {

                System.Net.IWebProxy defaultWebProxy = WebRequest.GetSystemWebProxy();
                Uri objUri = new Uri(objService.Url);
                Uri proxyUri = defaultWebProxy.GetProxy(objUri);

                // GetProxy returns the destination itself when no proxy applies or the host is
                // bypassed, and Uri equality compares values. With no proxy configured the two
                // match, Proxy becomes null and the call goes direct. With a proxy configured they
                // differ, and the system proxy is used with the logged-on user's default network
                // credentials.
                if (objUri != proxyUri)
                {
                    defaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    objService.Proxy = defaultWebProxy;
                    System.Net.ServicePointManager.Expect100Continue = false;
                }
                else
                {
                    try
                    {
                    }
                    finally
                    {
                        objService.Proxy = null;
                    }
                }

                // Process-wide setting, applied on both branches: request bodies are sent at once
                // instead of waiting for a 100-Continue reply.
                ServicePointManager.Expect100Continue = false;

            }
            catch
            {
                nErr = -1;
            }

            return nErr;
        }

        /// <summary>
        /// Same logic as fnSetCredentialsAndProxy for the GWP client type. It is used by the async
        /// GWP path and by fnExecuteCommand_Sync_GWP when ProxyUrl is empty.
        /// </summary>
        public int fnSetCredentialsAndProxyGWP(GWPService.GWPService objService)
        {
            int nErr = 0;

            try
            {

                System.Net.IWebProxy defaultWebProxy = WebRequest.GetSystemWebProxy();
                Uri objUri = new Uri(objService.Url);
                Uri proxyUri = defaultWebProxy.GetProxy(objUri);

                if (objUri != proxyUri)
                {
                    defaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    objService.Proxy = defaultWebProxy;
                    System.Net.ServicePointManager.Expect100Continue = false;
                }
                else
                {
                    try
                    {
                    }
                    finally
                    {
                        objService.Proxy = null;
                    }
                }

                ServicePointManager.Expect100Continue = false;

            }
            catch (Exception)
            {
                nErr = -1;
            }

            return nErr;
        }

        /// <summary>
        /// Builds the proxy from ProxyUrl. Explicit credentials are used only when both username
        /// and password are non-empty; a username with an empty password falls back to default
        /// network credentials. The domain is added only when it is non-empty, and an invalid
        /// ProxyUrl returns -1.
        /// </summary>
        private int fnSetGivenProxy(GWPService.GWPService objService)
        {
            int nErr = 0;

            try
            {
                System.Uri newUri = new System.Uri(m_strProxyUrl);
  
                System.Net.WebProxy myProxy = new WebProxy(newUri);

                if(!string.IsNullOrEmpty(m_strProxyUsername) && !string.IsNullOrEmpty(m_strProxyPassword))
                {
                    NetworkCredential credentials = new NetworkCredential(m_strProxyUsername, m_strProxyPassword);

                    if(!string.IsNullOrEmpty(m_strProxyDomain))
                    {
                        credentials.Domain = m_strProxyDomain;
                    }

                    myProxy.Credentials = credentials;

                }
                else
                {
                    myProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                }

                objService.Proxy = myProxy;

                ServicePointManager.Expect100Continue = false;

            }
            catch (Exception )
            {
                nErr = -1;
            }

            return nErr;
        }

        /// <summary>
        /// Always uses the system proxy and ignores ProxyUrl. Because the proxy setup result is not
        /// checked, the request is sent either way. parseSecured selects fnParseResultForClients,
        /// which expects a gwp root; otherwise fnParseResultGMS, which expects a gms root, is used.
        /// </summary>
        public KCommEventArgs fnExecuteCommand_Sync_GMS(string strObjectName, string strCommand, string strXMLParameters,bool parseSecured=false)
        {
            KCommEventArgs objEventArgs = new KCommEventArgs();

            GMSService.GMService objGMService = new GMSService.GMService();
            objGMService.Url = m_strGMSWebServiceURL;

            fnSetCredentialsAndProxyGMS(objGMService);
            objEventArgs.m_bResult = true;
            objEventArgs.m_strMessage = "";
            objEventArgs.m_strResultData = "";

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                objGMService.Timeout = m_nTimeOut;
                string strXMLResult = objGMService.fnExecuteCommand(strObjectName, strCommand, strXMLParameters);
                if (parseSecured)
                {
                    objEventArgs.fnParseResultForClients(strXMLResult);
                }
                else
                {
                    objEventArgs.fnParseResultGMS(strXMLResult);
                }
                
            }
            catch (Exception ex)
            {
                objEventArgs.m_strMessage = ex.Message;
                objEventArgs.m_strResultData = "";
                objEventArgs.m_bResult = false;
            }

            return objEventArgs;
        }

        /// <summary>
        /// Same proxy selection as fnSetCredentialsAndProxy, for the GMS client type.
        /// </summary>
        private int fnSetCredentialsAndProxyGMS(GMSService.GMService objService)
        {
            int nErr = 0;

            try
            {

                System.Net.IWebProxy defaultWebProxy = WebRequest.GetSystemWebProxy();
                Uri objUri = new Uri(objService.Url);
                Uri proxyUri = defaultWebProxy.GetProxy(objUri);

                if (objUri != proxyUri)
                {
                    defaultWebProxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    objService.Proxy = defaultWebProxy;
                    System.Net.ServicePointManager.Expect100Continue = false;
                }
                else
                {
                    try
                    {
                    }
                    finally
                    {
                        objService.Proxy = null;
                    }
                }

                ServicePointManager.Expect100Continue = false;

            }
            catch (Exception)
            {
                nErr = -1;
            }

            return nErr;
        }
    }

    /// <summary>
    /// Implements ICertificatePolicy. While registered on ServicePointManager, the framework calls
    /// CheckValidationResult for server certificate checks, and returning false rejects the
    /// connection.
    /// </summary>
    public class MyPolicy : System.Net.ICertificatePolicy
    {
        List<CertData> lstAllowedCerts;
        public List<CertData> AllowedCerts
        {
            set { lstAllowedCerts = value; }
            get { return lstAllowedCerts; }
        }

        public CertData errCert;

        public MyPolicy()
        { }

        /// <summary>
        /// Returns false whenever any SslPolicyErrors flag is reported. With no errors, it wraps
        /// the certificate as X509Certificate2 and returns the result of Verify, which builds its
        /// chain with the default policy.
        /// </summary>
        public bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool retVal = true;
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    System.Security.Cryptography.X509Certificates.X509Certificate2 cert1 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate);

                    retVal = cert1.Verify();
                }
                else
                {
                    retVal = false;
                }
            }
            catch (Exception)
            {

            }

            return retVal;
        }

        public bool CheckValidationResult(System.Net.ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Net.WebRequest request, int certificateProblem)
        {
            // A certificateProblem of 0 means the check passed. Any other value records subject,
            // issuer, serial number and expiry text, replacing any earlier capture, and the method
            // returns false.
            if (certificateProblem != 0)
            {
                errCert = new CertData();
                errCert.strSerialNumberString = certificate.GetSerialNumberString();
                errCert.strIssuedBy = certificate.Issuer;
                errCert.strName = certificate.Subject;
                errCert.strDateTime = certificate.GetExpirationDateString();
            }
            return certificateProblem == 0;
        }
    }

    /// <summary>
    /// Text fields describing one certificate; GetXML and setXML convert them to and from a cert
    /// element.
    /// </summary>
    public class CertData
    {
        public string strSerialNumberString;
        public string strIssuedBy;
        public string strName;
        public string strDateTime;

        /// <summary>
        /// Each field is wrapped in CDATA. A null field concatenates as empty, so an empty CertData
        /// gives "&lt;cert&gt;&lt;sn&gt;&lt;![CDATA[]]&gt;&lt;/sn&gt;" followed by the other three
        /// empty elements and "&lt;/cert&gt;".
        /// </summary>
        public string GetXML()
        {
            string strXML = "<cert>";

            try
            {
                strXML += "<sn><![CDATA[" + this.strSerialNumberString + "]]></sn>";
                strXML += "<issuer><![CDATA[" + this.strIssuedBy + "]]></issuer>";
                strXML += "<cn><![CDATA[" + this.strName + "]]></cn>";
                strXML += "<dt><![CDATA[" + this.strDateTime + "]]></dt>";

                strXML += "</cert>";
            }
            catch (Exception)
            {

            }

            return strXML;
        }

        /// <summary>
        /// Children of the root are matched by exact, case-sensitive names (sn, issuer, cn, dt).
        /// InnerText strips the CDATA markers, so GetXML output reads back unchanged. Children with
        /// empty text and unknown names are skipped, which leaves the current values in place.
        /// </summary>
        public bool setXML(string strXML)
        {
            bool retVal = true;
            try
            {
                System.Xml.XmlDocument objxmlResultDoc = new XmlDocument();
                objxmlResultDoc.XmlResolver = null;
                objxmlResultDoc.LoadXml(strXML);
                if (objxmlResultDoc.DocumentElement.ChildNodes != null)
                {
                    for (int i = 0; i < objxmlResultDoc.DocumentElement.ChildNodes.Count; i++)
                    {
                        XmlNode xnTemp = objxmlResultDoc.DocumentElement.ChildNodes[i];
                        string strData = xnTemp.InnerText;
                        if (!String.IsNullOrEmpty(strData))
                        {
                            switch (xnTemp.Name)
                            {
                                case "sn":
                                    this.strSerialNumberString = xnTemp.InnerText;
                                    break;
                                case "issuer":
                                    this.strIssuedBy = xnTemp.InnerText;
                                    break;
                                case "cn":
                                    this.strName = xnTemp.InnerText;
                                    break;
                                case "dt":
                                    this.strDateTime = xnTemp.InnerText;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return retVal;
        }
    }
}
