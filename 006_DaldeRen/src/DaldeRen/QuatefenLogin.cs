/*
 * Keeps a user's identities, meaning keys plus per-identity settings, in a dictionary keyed by
 * lowercased email. It fills that dictionary either from an encrypted local keys file or from the
 * web service, and writes it back to the same file. Most network methods first resolve a service
 * endpoint with fnLoadEndPoints, which stores it in serviceEndPoint for later calls, and then fall
 * back to the WSURL value and in several cases to Constants.WS_URL. fnLoadIdentityDetails must
 * succeed before fnGetAWSSettings, because it stores the credentials that the later call resends.
 * Contacts' public keys are synchronised through fnUpdatePublicKeys, which both the single lookup
 * and the batched refresh use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using CommunicationLayer_GWPAuth;
using KSecure;
using GXK;
using SelsaLin;


namespace DaldeRen
{
    /// <summary>
    /// this class loads and save the Quatefen custom settings from the encrypted .DAT file in the my documents folder
    /// </summary>
    public class QuatefenLogin
    {
        #region data members
        /// <summary>
        /// Written directly by a successful fnLoadIdentityDetails and resent by fnGetAWSSettings;
        /// going through the Username property instead also rebuilds finalPath.
        /// </summary>
        private string username;
        /// <summary>
        /// Starts empty and is filled only by a successful fnLoadIdentityDetails; fnGetAWSSettings
        /// encrypts and resends whatever it holds at that moment, including the empty string.
        /// </summary>
        private string password = "";
        /// <summary>
        /// Defaults to the user profile folder in the constructor; the Username setter combines it
        /// with the user name to form finalPath.
        /// </summary>
        private string basePath;
        /// <summary>
        /// Derived from basePath and username whenever Username is set, but FinalPath can also set
        /// it on its own, so whichever of the two writes comes last wins.
        /// </summary>
        private string finalPath;

        /// <summary>
        /// Fallback web service address, exposed as WSURL. When it is null or empty, several calls
        /// use Constants.WS_URL. fnLoadEndPoints, getRevocationStatus and the batched key refresh
        /// instead leave the communication layer's own address in place.
        /// </summary>
        private string strURL;
        /// <summary>
        /// Written by fnLoadEndPoints or the ServiceEndPoint setter and reused by later calls. A
        /// failed lookup leaves it untouched, so a call can use the endpoint that was found for an
        /// earlier address.
        /// </summary>
        private string serviceEndPoint;

        /// <summary>
        /// Set to the login id passed to AuthenticateWithOkta or AuthenticateWithAD once their
        /// reply yields a non-empty id; it stays empty otherwise.
        /// </summary>
        private string strAuthUsername = "";
        /// <summary>
        /// Starts at DateTime.MinValue from the constructor; within this class only the
        /// LastSuccessfulLogin setter changes it.
        /// </summary>
        DateTime lastSuccessfulLogin;

        public List<CertData> lstErrCerts = null;
        /// <summary>
        /// Handed to the communication layer as AllowedCertificates only in fnLoadIdentityDetails
        /// and in the batched key refresh; the other calls create layers without it.
        /// </summary>
        public List<CertData> lstAllowedCerts = null;

        /// <summary>
        /// Read and written only through CertificateError; no method in this class sets it.
        /// </summary>
        bool bCertificateError = false;
        #endregion

        #region public members
        //this is the list of identities for the current user
        public Dictionary<string, QuatefenIdentityContainer> dictQuatefenIdentityContainers;

        #endregion

        #region data properties

        /// <summary>
        /// The userame for this instance of Quatefen (which is loaded)
        /// </summary>
        public string Username
        {
            get
            {
                return username;
            }
            // Setting the name also rebuilds finalPath from the current basePath; for example, a
            // base of C:\Users\me and the name bob give C:\Users\me\bob. Path.Combine throws if
            // basePath was set to null, and a rooted name replaces the base entirely.
            set
            {
                username = value;
                // on setting the value, refresh the final path as well
                finalPath = Path.Combine(basePath, username);
            }
        }

        /// <summary>
        /// The basepath, without the username and 'Quatefen'.
        /// </summary>
        public string BasePath
        {
            get
            {
                return basePath;
            }
            // Changing the base does not touch finalPath; the new base only takes effect the next
            // time Username is set.
            set
            {
                basePath = value;
            }
        }


        /// <summary>
        /// The final path of the Quatefen data file.
        /// </summary>
        public string FinalPath
        {
            get
            {
                return finalPath;
            }
            // Overrides the derived path until Username is set again, which recomputes it from
            // basePath.
            set
            {
                finalPath = value;
            }
        }

        /// <summary>
        /// Exposes strURL, the fallback address used when no service endpoint has been resolved.
        /// </summary>
        public string WSURL
        {
            get
            {
                return strURL;
            }
            set
            {
                strURL = value;
            }
        }

        /// <summary>
        /// Exposes the endpoint last resolved by fnLoadEndPoints. Setting it affects the calls that
        /// read it without a fresh lookup, such as fnGetAWSSettings, AuthenticateWithOkta and
        /// AuthenticateWithAD.
        /// </summary>
        public string ServiceEndPoint
        {
            get
            {
                return serviceEndPoint;
            }
            set
            {
                serviceEndPoint = value;
            }
        }

        public System.DateTime LastSuccessfulLogin
        {
            get
            {
                return lastSuccessfulLogin;
            }
            set
            {
                lastSuccessfulLogin = value;
            }
        }

        public bool CertificateError
        {
            get { return bCertificateError; }
            set { bCertificateError = value; }
        }

        public string AuthUsername
        {
            get { return strAuthUsername; }
            set { strAuthUsername = value; }
        }

        #endregion

        /// <summary>
        /// The dictionary compares keys ignoring case, so differently cased emails find the same
        /// entry. finalPath stays null until Username is set.
        /// </summary>
        public QuatefenLogin()
        {
            username = "";
            basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            dictQuatefenIdentityContainers = new Dictionary<string, QuatefenIdentityContainer>(StringComparer.OrdinalIgnoreCase);
            LastSuccessfulLogin = DateTime.MinValue;
        }

        /// <summary>
        /// loads the identities from the encrypted file on the local drive (in the friends folder)
        /// </summary>
        /// <returns>true if the operation competed successfully</returns>
        public bool fnLoadIdentitiesFromDatFile(string strUsername, string UserPass)
        {
            // Reads the keys file under the app base path. The file holds a length-prefixed
            // encrypted signature, an Int32 count, then that many encrypted settings strings,
            // which is the layout fnSaveIdentitiesToDatFile writes. Only records whose Username or
            // EmailId matches strUsername (ignoring case) are added, keyed by lowercased email;
            // entries already in the dictionary stay. The result starts true, so a missing file
            // returns true with nothing loaded.
            bool bResult = true;
            string strMyfiles = "";

            try
            {
                // A null dictionary is recreated here without the ignore-case comparer the
                // constructor uses. Keys are lowercased before every insert, so lookups with
                // lowercased emails still match.
                if (dictQuatefenIdentityContainers == null)
                {
                    dictQuatefenIdentityContainers = new Dictionary<string, QuatefenIdentityContainer>();
                }

                // The path is joined with a literal backslash, exactly as
                // fnSaveIdentitiesToDatFile builds it, so both methods address the same file.
                strMyfiles = Utility.fnGetAppBasePath() + "\\" + Constants.MY_KEYS_FOLDER;
                strMyfiles += "\\" + Constants.KEYS_FILE;

                CodeBehind.fnLogToFile("Loading identities from cache", CodeBehind.INFO, null);

                //check if there is the keys.gsk file on the drive
                if (File.Exists(strMyfiles))
                {
                    // If the file disappears between the Exists check and this open, the exception
                    // lands in the catch and the method returns false.
                    using (FileStream fd = new FileStream(strMyfiles, FileMode.Open))
                    {
                        using (BinaryReader reader = new BinaryReader(fd))
                        {
                            //first read the signature and see if its a valid Quatefen data file.
                            string strSignature = reader.ReadString();
                            // Decrypt writes the plain text back into strSignature through ref.
                            // Its return value goes into bResult, which each record's Decrypt then
                            // overwrites, so for a valid file the method returns the result of the
                            // last Decrypt call.
                            bResult = Symm.Decrypt(strSignature, Constants.PASS, ref strSignature);
                            // If the decrypted signature does not equal Constants.KEYS_FILE_SIGN,
                            // nothing past it is read and the method returns false.
                            if (strSignature.Equals(Constants.KEYS_FILE_SIGN))
                            {
                                //now read the number of key pairs written in the stream
                                int nKeyPairCount = reader.ReadInt32();

                                //read each key pair
                                for (int i = 0; i < nKeyPairCount; i++)
                                {
                                    //read the Quatefen settings and decrypt them.
                                    string strData = reader.ReadString();
                                    // Each record is decrypted in place before being parsed. A
                                    // truncated file throws from ReadString and ends the load with
                                    // false, keeping any entries already added.
                                    bResult = Symm.Decrypt(strData, Constants.PASS, ref strData);

                                    QuatefenSettings tmpQuatefenSettings = new QuatefenSettings();
                                    //set this data to the QuatefenSettings structure
                                    tmpQuatefenSettings.fnSetData(strData);
                                    // UserPass is assigned after fnSetData, so the caller's value
                                    // wins over anything carried in the record, and it is the same
                                    // for every record.
                                    tmpQuatefenSettings.UserPass = UserPass;
                                    QuatefenIdentityContainer quatefenIdentityContainer = new QuatefenIdentityContainer();
                                    quatefenIdentityContainer.quatefenSettings = tmpQuatefenSettings;
                                    // Groups start empty for every loaded identity because the
                                    // save writes only quatefenSettings.
                                    quatefenIdentityContainer.listGroups = new List<GroupInfo>();
                                    // The public identity is read through
                                    // Asymm.fnGetPublicIdentity directly, without the web round
                                    // trip that fnLoadPublicIdentity adds. It is built for every
                                    // record, including those the filter below then drops.
                                    Asymm asymmTest = new Asymm();
                                    quatefenIdentityContainer.publicIdentity = asymmTest.fnGetPublicIdentity(tmpQuatefenSettings.EmailId, "");

                                    //add this QuatefenSettings into the dictionary when it matches the email or username
                                    if (tmpQuatefenSettings.Username.Equals(strUsername, StringComparison.OrdinalIgnoreCase) ||
                                        tmpQuatefenSettings.EmailId.Equals(strUsername, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Matching is on either field, so a strUsername of Bob
                                        // matches a record whose Username is bob. A later record
                                        // with the same lowercased email replaces an earlier one.
                                        if (dictQuatefenIdentityContainers.ContainsKey(tmpQuatefenSettings.EmailId.ToLower()))
                                            dictQuatefenIdentityContainers.Remove(tmpQuatefenSettings.EmailId.ToLower());
                                        dictQuatefenIdentityContainers.Add(tmpQuatefenSettings.EmailId.ToLower(), quatefenIdentityContainer);
                                    }
                                }

                                //done close the file.
                                reader.Close();

                            }
                            else
                            {
                                //not a valid data file
                                CodeBehind.fnLogToFile("Not a valid quatefen data file, File: " + strMyfiles,
                                            KEventLogger.ERROR, null);
                                bResult = false;
                            }
                        }
                    }
                }
                else
                    CodeBehind.fnLogToFile("File does not exist, no cache found.", CodeBehind.INFO, null);
            }
            catch (Exception ex)
            {
                // Any exception, including a read past the end of a short file, is logged and
                // makes the result false; the dictionary keeps whatever was added before it.
                bResult = false;
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, ex);
            }

            return bResult;
        }


        /// <summary>
        /// save the identities from the main dictionary to a file on the local drive (in the friends folder)
        /// </summary>
        /// <returns>true if the operation competed successfully</returns>
        public bool fnSaveIdentitiesToDatFile()
        {
            // Writes every dictionary entry, regardless of which user loaded it, in the layout
            // fnLoadIdentitiesFromDatFile reads. Only quatefenSettings is stored; publicIdentity
            // and listGroups are rebuilt on load. Returns false after logging if anything throws.
            bool bResult = true;
            string strMyfiles = "";

            try
            {
                strMyfiles = Utility.fnGetAppBasePath() + "\\" + Constants.MY_KEYS_FOLDER;
                // The folder is checked before the file name is appended, so fnCheckDirectory
                // receives a directory path rather than the file path.
                Utility.fnCheckDirectory(strMyfiles);
                strMyfiles += "\\" + Constants.KEYS_FILE;

                // FileMode.Create replaces any existing file, so the old contents are gone as soon
                // as it opens, before anything new is written.
                using (FileStream fd = new FileStream(strMyfiles, FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(fd))
                    {
                        //first save the signature which marks a valid Quatefen data file.
                        string strSignature = Constants.KEYS_FILE_SIGN;
                        string strSignatureToBeWritten;
                        strSignatureToBeWritten = Symm.Encrypt(strSignature, Constants.PASS);
                        // BinaryWriter.Write(string) writes a length prefix before the text, which
                        // is the format reader.ReadString expects on load.
                        writer.Write(strSignatureToBeWritten);

                        //nKeyPairCount contains the total number of key pairs zaved in the data file.
                        //its required for the retrieval
                        writer.Write(dictQuatefenIdentityContainers.Count);

                        //write all the key pairs
                        foreach (KeyValuePair<string, QuatefenIdentityContainer> kvp in dictQuatefenIdentityContainers)
                        {
                            //encrypt the data and write into the stream
                            string strDataToWrite = kvp.Value.quatefenSettings.fnGetData();
                            // Each record is encrypted separately with the same key as the
                            // signature. An empty dictionary still produces a readable file: the
                            // signature followed by a count of zero.
                            strDataToWrite = Symm.Encrypt(strDataToWrite, Constants.PASS);
                            writer.Write(strDataToWrite);
                        }

                        //done close the file.
                        writer.Close();

                    }
                }

            }
            catch(Exception ex)
            {
                bResult = false;
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, ex);
            }

            return bResult;
        }

        /// <summary>
        /// loads the identity from the web service
        /// </summary>
        /// <param name="login_id"></param>
        /// <param name="password"></param>
        /// <returns>0 if the identity was loaded, otherwise an error code</returns>
        public int fnLoadIdentityDetails(string login_id, string password, out string strError, string strUserHost="")
        {
            // Returns 0 when identities were loaded. Returns -1 for a failed endpoint lookup, a
            // failed call or an empty reply, and -2 for any exception. Returns -3 when the server
            // reports an authentication failure or when any loaded identity came back without a
            // key. For a non-empty successful reply, the dictionary is rebuilt from the
            // login/emaillist/email nodes.
            int nRet = 0;
            strError = "";
            
            try
            {
                // The endpoint lookup is keyed by login_id. When it fails, nothing is sent and -1
                // is returned with a message naming the login.
                bool bEPFetched = fnLoadEndPoints(login_id);

                if (bEPFetched)
                {
                    KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();
                    parameterXmlGenerator.fnAddParameter("userid", login_id, true);

                    // Only the password goes through SymmIOS.Encrypt; the user id and ip are added
                    // as given.
                    parameterXmlGenerator.fnAddParameter("password",
                        KSecure.SymmIOS.Encrypt(password, KSecure.Constants.IOSEXCHANGE),
                        true);


                    //Testing Hosting caller for unique key generation
                    if (!string.IsNullOrEmpty(strUserHost))
                    {
                        parameterXmlGenerator.fnAddParameter("ip", strUserHost, true);
                    }
                    else
                    {
                        // An empty ip parameter is still sent when no host is given, so the
                        // parameter set has the same shape either way.
                        parameterXmlGenerator.fnAddParameter("ip", "", true);
                    }

                    // The parameter XML is built once and reused for both the first attempt and
                    // the retry below.
                    string commandParams = parameterXmlGenerator.fnGetXml("parameters");

                    KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                    // Endpoint priority is the freshly resolved service point, then WSURL, then
                    // Constants.WS_URL. A lookup whose last node said NOT_REGISTERED leaves
                    // serviceEndPoint empty and drops to the next choice.
                    if (bEPFetched && serviceEndPoint != null && serviceEndPoint.Length > 0)
                    {
                        communicationLayer.GWPWebServiceURL = serviceEndPoint;
                    }
                    else if (strURL != null && strURL.Length > 0)
                    {
                        communicationLayer.GWPWebServiceURL = strURL;
                    }
                    else
                    {
                        communicationLayer.GWPWebServiceURL = Constants.WS_URL;
                    }

                    communicationLayer.AllowedCertificates = lstAllowedCerts;

                    // The first command does not authenticate. Only if it reports failure is the
                    // same parameter set resent to the command that authenticates and also returns
                    // cloud settings, and the second result then replaces the first.
                    KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP("CLIENT",
                        "DO_NOT_AUTHENTICATE_AND_GET_DETAILS",
                        commandParams, false, 1);

                    if (e.m_bResult == false)
                    {
                        e = communicationLayer.fnExecuteCommand_Sync_GWP("CLIENT",
                                "AUTHENTICATE_AND_GET_DETAILS_WITH_CLOUD_SETTINGS",
                                commandParams, true, 0);
                    }

                    if (e.m_bResult == true)
                    {
                        // Credentials are stored only after a successful call, so fnGetAWSSettings
                        // can resend them later. The username field is written directly, so
                        // finalPath is not rebuilt as the Username setter would do.
                        this.password = password;
                        this.username = login_id;

                        string strResult = e.m_strResultData;

                        if (!string.IsNullOrEmpty(strResult))
                        {
                            //parse the result
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(strResult);
                            // Every login element anywhere in the reply is read; its id becomes
                            // the Username of each identity listed under it.
                            XmlNodeList loginNL = doc.SelectNodes("//login");
                            string strPwdFromServer = "";

                            if (loginNL != null)
                            {
                                // The dictionary is emptied only after a non-empty reply has
                                // parsed, so a failed call or malformed XML keeps the previous
                                // entries. Identities loaded from the keys file are dropped at
                                // this point.
                                dictQuatefenIdentityContainers.Clear();

                                //for each login
                                for (int i = 0; i < loginNL.Count; i++)
                                {
                                    XmlNode xmlNodeLogin = loginNL[i];

                                    if (xmlNodeLogin != null)
                                    {
                                        XmlNode idNode = xmlNodeLogin.SelectSingleNode("id");
                                        string id = "";
                                        if (idNode != null)
                                            id = idNode.InnerText;

                                        XmlNode pwdNode = xmlNodeLogin.SelectSingleNode("password");
                                        if (pwdNode != null)
                                            strPwdFromServer = pwdNode.InnerText;

                                        // Each emaillist/email child describes either one identity
                                        // or a revoked key of one. Children without an id are
                                        // skipped further down because emailid stays empty.
                                        XmlNodeList emailListnodes = xmlNodeLogin.SelectNodes("emaillist/email");

                                        //for each child email node in this login node
                                        if (emailListnodes != null)
                                        {
                                            foreach (XmlNode childnode in emailListnodes)
                                            {
                                                XmlNode emailIdNode = childnode.SelectSingleNode("id");

                                                string emailid = "";

                                                if (emailIdNode != null)
                                                {
                                                    emailid = emailIdNode.InnerText;
                                                }

                                                string strDecryptionKey = "";
                                                string status = "";
                                                string mode = "";
                                                string validfrom = "";
                                                string validto = "";
                                                string modified = "";
                                                string strQuatefenConfigXML = "";
                                                // Defaults used when the key node or a child is
                                                // missing: reseller 1, notifications off, key_type
                                                // and auth_mode -1, and cache_valid_for 720.
                                                int resller_id = 1;
                                                string resller_addin_logo = "";
                                                string addons_allow_notifications = "false";
                                                int key_type = -1;
                                                int auth_mode = -1;
                                                int cache_valid_for = 720;

                                                XmlNode quatefenKeyNode = childnode.SelectSingleNode("key");
                                                if (quatefenKeyNode != null)
                                                {
                                                    // The decryption key is taken with InnerXml, so any
                                                    // markup inside decryptionkey is kept as text; the
                                                    // other fields use InnerText.
                                                    XmlNode gKeyDNode = quatefenKeyNode.SelectSingleNode("decryptionkey");
                                                    if (gKeyDNode != null)
                                                        strDecryptionKey = gKeyDNode.InnerXml;

                                                    XmlNode gKeyStatusNode = quatefenKeyNode.SelectSingleNode("status");
                                                    if (gKeyStatusNode != null)
                                                        status = gKeyStatusNode.InnerText;

                                                    XmlNode gKeyModeNode = quatefenKeyNode.SelectSingleNode("mode");
                                                    if (gKeyModeNode != null)
                                                        mode = gKeyModeNode.InnerText;

                                                    XmlNode gKeyTypeNode = quatefenKeyNode.SelectSingleNode("key_type");
                                                    if (gKeyTypeNode != null)
                                                    {
                                                        // A non-numeric key_type is swallowed and leaves -1,
                                                        // which later means the settings' own KeyType is not
                                                        // overwritten.
                                                        try
                                                        {
                                                            key_type = Convert.ToInt32(gKeyTypeNode.InnerText);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            //do nothing
                                                        }
                                                    }

                                                    XmlNode gKeyValidFromNode = quatefenKeyNode.SelectSingleNode("validfrom");
                                                    if (gKeyValidFromNode != null)
                                                        validfrom = gKeyValidFromNode.InnerText;

                                                    XmlNode gKeyValidToNode = quatefenKeyNode.SelectSingleNode("validto");
                                                    if (gKeyValidToNode != null)
                                                        validto = gKeyValidToNode.InnerText;

                                                    XmlNode gKeyModified = quatefenKeyNode.SelectSingleNode("modified");
                                                    if (gKeyModified != null)
                                                        modified = gKeyModified.InnerText;

                                                    XmlNode gKeyResellerID = quatefenKeyNode.SelectSingleNode("reseller_id");
                                                    if (gKeyResellerID != null)
                                                    {
                                                        string strResellerID = gKeyResellerID.InnerText;

                                                        // An empty reseller_id keeps 1. Non-empty text that
                                                        // is not a number throws outside any inner try,
                                                        // which aborts the whole load with -2.
                                                        if (strResellerID.Length > 0)
                                                            resller_id = Convert.ToInt32(gKeyResellerID.InnerText);
                                                    }

                                                    XmlNode gKeyResellerImage = quatefenKeyNode.SelectSingleNode("reseller_addin_logo");
                                                    if (gKeyResellerImage != null)
                                                        resller_addin_logo = gKeyResellerImage.InnerText;

                                                    // Only the text True, ignoring case, later turns
                                                    // notifications on; any other value, or a missing
                                                    // node, leaves them off.
                                                    XmlNode gKeyNotification = quatefenKeyNode.SelectSingleNode("addons_allow_notifications");
                                                    if (gKeyNotification != null)
                                                        addons_allow_notifications = gKeyNotification.InnerText;

                                                }

                                                // The timeout defaults to 0 and both flags default
                                                // to true when quatefen_config or its children are
                                                // missing.
                                                int timeout_in_mins = 0;
                                                bool autoUpdate = true;
                                                bool gssSyncEnabled = true;

                                                // quatefen_config is kept whole as OuterXml and
                                                // later handed to fnSetConfig, in addition to the
                                                // few values picked out of it here.
                                                XmlNode quatefenConfigNode = childnode.SelectSingleNode("quatefen_config");
                                                if (quatefenConfigNode != null)
                                                {
                                                    //get the full XML into a string
                                                    strQuatefenConfigXML = quatefenConfigNode.OuterXml;

                                                    //timeout
                                                    XmlNode loginTimeoutNode = quatefenConfigNode.SelectSingleNode("login_timeout_on_clients_in_mins");
                                                    if (loginTimeoutNode != null)
                                                    {
                                                        string timeout = loginTimeoutNode.InnerText;
                                                        // As with reseller_id, a non-numeric timeout throws
                                                        // and ends the load with -2, while an empty one
                                                        // keeps 0.
                                                        if (!string.IsNullOrEmpty(timeout))
                                                            timeout_in_mins = Convert.ToInt32(timeout);
                                                    }

                                                    //autoupdate
                                                    XmlNode autoUpdateNode = quatefenConfigNode.SelectSingleNode("allow_auto_update_on_windows");
                                                    if (autoUpdateNode != null)
                                                    {
                                                        string strAutoUpdate = autoUpdateNode.InnerText;
                                                        if (!string.IsNullOrEmpty(strAutoUpdate))
                                                        {
                                                            // Only the text false, ignoring case, disables auto
                                                            // update; any other value, such as 0 or no, leaves
                                                            // it on.
                                                            if (strAutoUpdate.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                                                autoUpdate = false;
                                                        }
                                                    }

                                                    //sync enabled
                                                    XmlNode gssSyncEnabledNode = quatefenConfigNode.SelectSingleNode("gss_sync_enabled");
                                                    if (gssSyncEnabledNode != null)
                                                    {
                                                        string strGssSyncEnabled = gssSyncEnabledNode.InnerText;
                                                        if (!string.IsNullOrEmpty(strGssSyncEnabled))
                                                        {
                                                            // Same rule as auto update: only false turns sync
                                                            // off.
                                                            if (strGssSyncEnabled.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                                                gssSyncEnabled = false;
                                                        }
                                                    }

                                                    //auth_mode
                                                    XmlNode authModeNode = quatefenConfigNode.SelectSingleNode("auth_mode");
                                                    if (authModeNode != null)
                                                    {
                                                        string strAuthMode = authModeNode.InnerText;
                                                        // An unparsable auth_mode is ignored and keeps -1.
                                                        try
                                                        {
                                                            auth_mode = Convert.ToInt32(strAuthMode);
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                    //cache_valid_for
                                                    XmlNode cacheValidForNode = quatefenConfigNode.SelectSingleNode("cache_valid_for");
                                                    if (cacheValidForNode != null)
                                                    {
                                                        string strCacheValidFor = cacheValidForNode.InnerText;
                                                        // An unparsable cache_valid_for is ignored and keeps
                                                        // 720.
                                                        try
                                                        {
                                                            cache_valid_for = Convert.ToInt32(strCacheValidFor);
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                }

                                                //cloud details node
                                                //check both the nodes
                                                XmlNode cloudDetailsParentNode = childnode.SelectSingleNode("clouddetails");
                                                //check in childnode first
                                                if (cloudDetailsParentNode == null && quatefenConfigNode != null)
                                                {
                                                    // clouddetails is looked for directly under the
                                                    // email node first and, if absent, inside
                                                    // quatefen_config.
                                                    cloudDetailsParentNode = quatefenConfigNode.SelectSingleNode("clouddetails");
                                                }

                                                // Cloud defaults apply when there is no clouddetails
                                                // node or child. total_space is later parsed as a
                                                // long, so non-numeric text there throws and ends
                                                // the load with -2.
                                                string total_space = "10";
                                                string region = "EUWest1";
                                                string bucket = "quatefeneu";
                                                string awslid = "";
                                                string awspassword = "";

                                                if (cloudDetailsParentNode != null)
                                                {
                                                    // Each child is selected twice, once to test for it
                                                    // and once to read it; missing children keep the
                                                    // defaults above.
                                                    if (cloudDetailsParentNode.SelectSingleNode("total_space") != null)
                                                        total_space = cloudDetailsParentNode.SelectSingleNode("total_space").InnerText;
                                                    if (cloudDetailsParentNode.SelectSingleNode("region") != null)
                                                        region = cloudDetailsParentNode.SelectSingleNode("region").InnerText;
                                                    if (cloudDetailsParentNode.SelectSingleNode("bucket") != null)
                                                        bucket = cloudDetailsParentNode.SelectSingleNode("bucket").InnerText;
                                                    if (cloudDetailsParentNode.SelectSingleNode("awslid") != null)
                                                        awslid = cloudDetailsParentNode.SelectSingleNode("awslid").InnerText;
                                                    if (cloudDetailsParentNode.SelectSingleNode("awsp") != null)
                                                        awspassword = cloudDetailsParentNode.SelectSingleNode("awsp").InnerText;
                                                }

                                                //save the associated keypair against the local key store
                                                if (emailid.Length > 0)
                                                {
                                                    if (emailid.ToLower().Contains(".revoked."))
                                                    {

                                                        string strRevokedEmail = emailid.Substring(0, emailid.LastIndexOf(".revoked", StringComparison.OrdinalIgnoreCase));
                                                        string strRevokeIndex = emailid.Substring(emailid.LastIndexOf(".") + 1);

                                                        int iIndex = 0;
                                                        bool bSuccessfulParse = false;

                                                        try
                                                        {
                                                            bSuccessfulParse = int.TryParse(strRevokeIndex, out iIndex);

                                                        }
                                                        catch (Exception)
                                                        {
                                                            bSuccessfulParse = false;
                                                        }

                                                        if (bSuccessfulParse)
                                                        {
                                                            //revoked mail found.

                                                            string revokedKey = strDecryptionKey;

                                                            //add it into the quatefensettings
                                                            QuatefenIdentityContainer quatefenIdentityContainer = null;
                                                            // The base identity must appear earlier in the reply
                                                            // than its revoked key, because only identities
                                                            // already in the dictionary can take an old key;
                                                            // otherwise the revoked address is only logged.
                                                            if (dictQuatefenIdentityContainers.ContainsKey(strRevokedEmail.ToLower()))
                                                            {
                                                                quatefenIdentityContainer = dictQuatefenIdentityContainers[strRevokedEmail.ToLower()];
                                                                quatefenIdentityContainer.quatefenSettings.fnAddOldKey(revokedKey);
                                                            }
                                                            else
                                                            {
                                                                CodeBehind.fnLogToFile("The revoked identity: " + emailid + " cannot get a base email",
                                                                    4, null);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A regular identity: every parsed value is copied
                                                        // into a new settings object, together with the
                                                        // login's id and the password passed to this method.
                                                        QuatefenSettings quatefenSettings = new QuatefenSettings();
                                                        //this is quatefen email
                                                        quatefenSettings = new QuatefenSettings();
                                                        quatefenSettings.EmailId = emailid;
                                                        quatefenSettings.Keys = strDecryptionKey;
                                                        quatefenSettings.Username = id;
                                                        // UserPass is the password argument of this method,
                                                        // not anything read from the reply.
                                                        quatefenSettings.UserPass = password;
                                                        quatefenSettings.Status = status;
                                                        quatefenSettings.Mode = mode;
                                                        quatefenSettings.ValidFrom = validfrom;
                                                        quatefenSettings.ValidTo = validto;
                                                        quatefenSettings.CreatedOn = modified;
                                                        quatefenSettings.ResellerId = resller_id;
                                                        quatefenSettings.ResellerImage = resller_addin_logo;
                                                        quatefenSettings.fnSetConfig(strQuatefenConfigXML);
                                                        quatefenSettings.AllowNotifications = (addons_allow_notifications.Equals("True",
                                                                                        StringComparison.CurrentCultureIgnoreCase)) ? true : false;

                                                        quatefenSettings.TimeoutInMins = timeout_in_mins;

                                                        quatefenSettings.total_space = Convert.ToInt64(total_space);
                                                        quatefenSettings.region = region;
                                                        quatefenSettings.bucket = bucket;
                                                        quatefenSettings.awslid = awslid;
                                                        quatefenSettings.awsp = awspassword;
                                                        quatefenSettings.autoUpdate = autoUpdate;
                                                        quatefenSettings.gssSyncEnabled = gssSyncEnabled;

                                                        // KeyType is assigned only when the reply gave a
                                                        // parsable key_type, while auth_mode is assigned
                                                        // even when it is still -1.
                                                        if (key_type != -1)
                                                            quatefenSettings.KeyType = key_type;
                                                        quatefenSettings.auth_mode = auth_mode;
                                                        quatefenSettings.cache_valid_for = cache_valid_for;
                                                        // The refresh time is stamped in UTC at the moment
                                                        // this identity is built.
                                                        quatefenSettings.id_refreshed_on = DateTime.UtcNow;

                                                        QuatefenIdentityContainer quatefenIdentityContainer = new QuatefenIdentityContainer();
                                                        quatefenIdentityContainer.quatefenSettings = quatefenSettings;
                                                        quatefenIdentityContainer.listGroups = new List<GroupInfo>();

                                                        // Each identity triggers its own public key request
                                                        // through fnLoadPublicIdentity, so a reply with many
                                                        // emails means as many extra web calls.
                                                        quatefenIdentityContainer.publicIdentity = fnLoadPublicIdentity(emailid);

                                                        //add this QuatefenSettings into the dictionary
                                                        if (dictQuatefenIdentityContainers.ContainsKey(emailid.ToLower()))
                                                        {

                                                            // A second email entry with the same address in any
                                                            // case replaces the first.
                                                            dictQuatefenIdentityContainers[emailid.ToLower()] = quatefenIdentityContainer;
                                                        }
                                                        else
                                                        {
                                                            dictQuatefenIdentityContainers.Add(emailid.ToLower(), quatefenIdentityContainer);
                                                        }

                                                        if (string.IsNullOrEmpty(quatefenSettings.Keys))
                                                        {
                                                            // A missing key sets -3 but does not stop the loop.
                                                            // Later identities are still loaded and the -3
                                                            // remains, which is the same code used for an
                                                            // authentication failure.
                                                            nRet = -3;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A successful call with an empty reply leaves the dictionary
                            // untouched and returns -1.
                            strError = "could not load the identities for login : " + login_id + " message from server : " + e.m_strMessage;
                            nRet = -1;
                        }                      
                    }
                    else
                    {
                        //this means web service returned empty result

                        strError = e.m_strMessage;

                        //see how the message starts
                        //for authentication failure
                        if (strError.StartsWith("Authentication Failure", StringComparison.OrdinalIgnoreCase))
                        {
                            nRet = -3;
                        }
                        else
                        {
                            nRet = -1;
                        }
                    }            	
                }
                else
                {
                    //means endpoint fetching failed.
                    strError = "Failed to get end points for login id " + login_id;
                    nRet = -1;
                }
            }
            catch(Exception ex)
            {
                // Exceptions from parsing or number conversion return -2 and keep any identities
                // already rebuilt; strError stays empty in this case.
                nRet = -2;
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, ex);
            }

            return nRet;
        }

        /// <summary>
        /// Asks GET_SERVICE_POINT which endpoint serves strEmailList and stores it in
        /// serviceEndPoint. Returns true whenever the call succeeds, even if the reply is empty or
        /// has no service_point node; serviceEndPoint then keeps its previous value. Returns false
        /// on a failed call or an exception.
        /// </summary>
        public bool fnLoadEndPoints(string strEmailList)
        {
            bool bResult = true;
            
            XmlDocument doc = null;

            try
            {
                string[] sa = strEmailList.Split(',');

                KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();
                // The whole string, commas included, is sent as a single loginid parameter.
                parameterXmlGenerator.fnAddParameter("loginid", strEmailList, true);
                string commandParams = parameterXmlGenerator.fnGetXml("parameters");

                KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                // With no WSURL set, the communication layer keeps its own default address;
                // Constants.WS_URL is not used here.
                if (strURL != null && strURL.Length > 0)
                {
                    communicationLayer.GWPWebServiceURL = strURL;
                }
                
                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP("CLIENT", "GET_SERVICE_POINT", commandParams, false, 0);
                if (e.m_bResult == true)
                {
                    string strResult = e.m_strResultData;
                    if (strResult.Length > 0)
                    {
                        doc = new XmlDocument();
                        doc.LoadXml(e.m_strResultData);
                        //<service_point>
                        XmlNodeList spNL = doc.SelectNodes("//service_point");
                        if (spNL != null)
                        {
                            // Every service_point node overwrites serviceEndPoint, so when several
                            // addresses are sent only the last node's endpoint is kept.
                            for (int i = 0; i < spNL.Count; i++)
                            {
                                XmlNode xn = spNL[i];
                                XmlNode loginidNode = xn.SelectSingleNode("loginid");
                                XmlNode spNode = xn.SelectSingleNode("sp");

                                string sp = "";

                                if (spNode != null)
                                {
                                    sp = spNode.InnerText;
                                    // NOT_REGISTERED becomes an empty endpoint, which makes
                                    // callers fall back to WSURL or the default. A node without sp
                                    // also gives an empty endpoint.
                                    if (sp.Equals("NOT_REGISTERED"))
                                    {
                                        sp = "";
                                    }
                                }

                                if (loginidNode != null)
                                {
                                    string idemail = loginidNode.InnerText;
                                }

                                serviceEndPoint = sp;
                            }
                        }
                        
                    }
                }
                else
                {
                    bResult = false;
                }
            }
            catch(Exception ex)
            {
                bResult = false;
                // Only the exception message is logged; the exception object is passed as null.
                CodeBehind.fnLogToFile("Exception in fnLoadEndPoints, Exception = " + ex.Message,
                                CodeBehind.ERROR, null);
            }
            finally
            {
                doc = null;
            }
            return bResult;
        }

        /// <summary>
        /// Sends a share notification for strFiles to strRecipients, encrypting each value with
        /// SymmIOS before adding it. The endpoint is resolved for the current Username, with the
        /// same fallback order as fnLoadIdentityDetails. Returns the server's result flag, or false
        /// after logging an exception.
        /// </summary>
        public bool fnSendSharingNotification(string strFiles, string strRecipients, string strFrom, string strAction = "", string strMsg = "")
        {
            bool bResult = true;
            try
            {
                // The lookup result decides whether serviceEndPoint is used at all. A failed
                // lookup skips it, even if an older value is still stored.
                bool bEpFetched = fnLoadEndPoints(Username);

                KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();
                parameterXmlGenerator.fnAddParameter("to", KSecure.SymmIOS.Encrypt(strRecipients, KSecure.Constants.IOSEXCHANGE), true);
                parameterXmlGenerator.fnAddParameter("from", KSecure.SymmIOS.Encrypt(strFrom, KSecure.Constants.IOSEXCHANGE), true);
                parameterXmlGenerator.fnAddParameter("message", KSecure.SymmIOS.Encrypt(strMsg, KSecure.Constants.IOSEXCHANGE), true);
                parameterXmlGenerator.fnAddParameter("filenames", KSecure.SymmIOS.Encrypt(strFiles, KSecure.Constants.IOSEXCHANGE), true);
                // action is left out entirely when empty, while message is always sent, encrypted
                // even when it is empty.
                if (!string.IsNullOrEmpty(strAction))
                {
                    parameterXmlGenerator.fnAddParameter("action", KSecure.SymmIOS.Encrypt(strAction, KSecure.Constants.IOSEXCHANGE), true);
                }
                var commandParams = parameterXmlGenerator.fnGetXml("parameters");

                KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                if (bEpFetched && serviceEndPoint != null && serviceEndPoint.Length > 0)
                {
                    communicationLayer.GWPWebServiceURL = serviceEndPoint;
                }
                else if (strURL != null && strURL.Length > 0)
                {
                    communicationLayer.GWPWebServiceURL = strURL;
                }
                else
                {
                    communicationLayer.GWPWebServiceURL = Constants.WS_URL;
                }
                
                KCommEventArgs quatefenresponsecommandKCommEventArgs =
                    communicationLayer.fnExecuteCommand_Sync_GWP("CLIENT", 
                    "QUATEFEN_SHARE_NOTIFICATION_BACKEND",
                    commandParams, true, 0);

                bResult = quatefenresponsecommandKCommEventArgs.m_bResult;

            }
            catch (Exception ex)
            {
                bResult = false;
                CodeBehind.fnLogToFile("Exception in fnSendSharingNotification, Exception = " + ex.Message,
                                CodeBehind.ERROR, null);
            }

            return bResult;

        }


        /// <summary>
        /// loject the puublic key from the keystore, or if its not found in the local store, get it from the
        /// quatefen web service
        /// </summary>
        /// <param name="emailId"></param>
        /// <returns></returns>
        public PublicIdentity fnLoadPublicIdentity(string emailId)
        {
            // Builds address,timestamp pairs from the local store and asks GET_ENCRYPTION_KEYS for
            // anything newer. It applies the reply through fnUpdatePublicKeys, then reads the
            // result back from the store. The identity is created first so that every later path,
            // including the error paths, can record a status on it.
            PublicIdentity pi = null;
            //check if its there in the local store

            //if not found, call the web service and update the key
            try
            {

                if (pi == null)
                {
                    pi = new PublicIdentity();
                }

                string strEmailsWithTimestamps = "";

                // emailId may hold several addresses separated by ';'; empty pieces, such as the
                // one after a trailing ';', are skipped.
                string[] emails = emailId.Split(';');


                //lets construct the email list with the timestamps. If no key was found,
                //pass 'null' as the timestamp for that email.
                for (int i = 0; i < emails.Length; i++)
                {
                    string semail = emails[i];
                    if (!string.IsNullOrEmpty(semail))
                    {
                        // An address with no local key is sent with the literal text null as its
                        // timestamp.
                        string strTimeStamp = "null";
                        Asymm asymm = new Asymm();
                        PublicIdentity pitest = asymm.fnGetPublicIdentity(semail, "");
                        if (pitest != null)
                            strTimeStamp = pitest.m_strTimeStamp;
                        
                        // For a@x with a stored key and b@y without one, the string becomes
                        // a@x,STAMP;b@y,null; and the TrimEnd below removes the final ';'.
                        strEmailsWithTimestamps += semail + "," + strTimeStamp;

                        strEmailsWithTimestamps += ";";
                        asymm = null;
                    }
                }
                //remove the last ';' coming from the loop above
                strEmailsWithTimestamps = strEmailsWithTimestamps.TrimEnd(';');

                //call the webservice with this
                KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();
                parameterXmlGenerator.fnAddParameter("strEmailAddressDatePair", strEmailsWithTimestamps, true);
                string strError = "";
                // callWS uses WSURL or Constants.WS_URL, never the resolved service endpoint, and
                // this parameter set is wrapped in a gwp element instead of parameters.
                string rstr = callWS("KEYS", "GET_ENCRYPTION_KEYS", parameterXmlGenerator.fnGetXml("gwp"), ref strError);

                // An empty string from callWS means the call failed or returned nothing; the email
                // id is then cleared and strError becomes the status.
                if (rstr.Length > 0)
                {
                    string strRegisteredList = "";
                    string strNonRegisteredList = "";

                    // fnUpdatePublicKeys writes new and changed keys into the local store and
                    // fills the registered and unregistered address lists used below.
                    bool bResult = fnUpdatePublicKeys(rstr, ref strRegisteredList, ref strNonRegisteredList); 
                    
                    //if there is only one email, return the corresponding publicKey in the pi
                    if (emails.Length == 1)
                    {

                        Asymm asymm = new Asymm();
                        // The result is resolved only for a single address. Registered means the
                        // freshly stored key is read back; unregistered sets the address and an
                        // unregistered status. With several addresses, the returned identity is
                        // left as created.
                        if (strRegisteredList.StartsWith(emailId, StringComparison.OrdinalIgnoreCase))
                        {
                            pi = asymm.fnGetPublicIdentity(emails[0], "");
                        }
                        else if (strNonRegisteredList.StartsWith(emailId, StringComparison.OrdinalIgnoreCase))
                        {
                            pi.m_strEmailId = emailId;
                            pi.m_strKeyStatus = "unregistered";
                        }
                    }
                    
                    if (!bResult)
                    {
                        // If applying the reply failed, the raw reply text becomes the key status.
                        pi.m_strKeyStatus = rstr; //the server message is in 'rstr'
                    }
                }
                else
                {
                    pi.m_strEmailId = "";
                    pi.m_strKeyStatus = strError;
                }
            
            }
            catch (Exception ex)
            {
                // On an exception, the email id is cleared and the exception message becomes the
                // key status.
                pi.m_strEmailId = "";
                pi.m_strKeyStatus = ex.Message;
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, ex);
            }

            return pi;             
        }


        /// <summary>
        /// Parses each key node of a GET_ENCRYPTION_KEYS reply and updates the local public key
        /// store according to its status. Addresses are appended to strRegistered or
        /// strNonRegistered, with Trial mode landing in both; neither list is reset here. Returns
        /// false after logging if anything throws, and changes already made for earlier key nodes
        /// stay.
        /// </summary>
        private bool fnUpdatePublicKeys(string strKeysXML,
                                ref string strRegistered,
                                ref string strNonRegistered)
        {
            bool bResult = true;
            
            XmlDocument doc = null;
            Asymm asymm = new Asymm();

            try
            {
                doc = new XmlDocument();
                doc.LoadXml(strKeysXML);
                XmlNodeList keyNodes = doc.SelectNodes("//key");

                if (keyNodes != null)
                {
                    //for  each key node
                    for (int i = 0; i < keyNodes.Count; i++)
                    {
                        XmlNode keyNode = keyNodes[i];
                        if (keyNode != null)
                        {
                            string status = "";
                            XmlNode statusNode = keyNode.SelectSingleNode("status");
                            // A key node without a status child is skipped entirely.
                            if (statusNode != null)
                            {
                                status = statusNode.InnerText;
                                //for each email contained in this key node                                    
                                string emailCsv = "";
                                string theEmail = "";

                                XmlNodeList emailNodes = keyNode.SelectNodes("email");

                                if (emailNodes != null)
                                {
                                    for (int j = 0, nCnt = emailNodes.Count; j < nCnt; j++)
                                    {
                                        emailCsv += emailNodes[j].InnerText;
                                        //always keep the last email
                                        theEmail = emailNodes[j].InnerText;
                                        // Addresses are joined with ';'. For a registered status
                                        // every address, the last included, gets a trailing ';',
                                        // as in a@x;b@x;. For nokey the last address gets none and
                                        // its local key file is deleted instead, giving a@x;b@x
                                        // with b@x's file removed.
                                        if (j < nCnt - 1)
                                            emailCsv += ";";
                                        else if (!status.Equals("nokey", StringComparison.CurrentCultureIgnoreCase))
                                            emailCsv += ";";
                                        else
                                        {
                                            asymm.fnDeletePublicKeyFile(emailNodes[j].InnerText, "");
                                        }
                                    }


                                    //first see if its already unregistered
                                    if (status.Equals("nokey", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        strNonRegistered += emailCsv;
                                    }
                                    else
                                    {
                                        strRegistered += emailCsv;
                                        //some accounts are returned in the "trial" mode -as unregistered accounts
                                        string mode = "";
                                        XmlNode modeNode = keyNode.SelectSingleNode("mode");
                                        if (modeNode != null)
                                        {
                                            mode = modeNode.InnerXml;

                                            // mode is read as InnerXml and compared
                                            // case-sensitively, so only exactly Trial also adds
                                            // the addresses to the unregistered list.
                                            if (mode.Equals("Trial"))
                                            {
                                                strNonRegistered += emailCsv;
                                            }
                                        }

                                        //process the key
                                        XmlNode keyDataNode = keyNode.SelectSingleNode("keydata");
                                        // keydata and type are required children. A node lacking
                                        // either throws, which stops processing all remaining key
                                        // nodes and returns false.
                                        string key = keyDataNode.InnerXml;
                                        string modifiedDate = "";
                                        XmlNode modifiedDateNode = keyNode.SelectSingleNode("modifieddate");
                                        if (modifiedDateNode != null)
                                            modifiedDate = modifiedDateNode.InnerText;

                                        XmlNode keyTypeNode = keyNode.SelectSingleNode("type");
                                        string keyType = keyTypeNode.InnerText;

                                        string GWAURL = "";
                                        // The gwa/url value, or an empty string when absent, is
                                        // passed with the key to both the update and the add call.
                                        XmlNode GWAURLNode = keyNode.SelectSingleNode("gwa/url");
                                        if (GWAURLNode != null)
                                            GWAURL = GWAURLNode.InnerText;

                                        // For a domain key, the addresses are replaced by the
                                        // domain of the last address, so name@host becomes host.
                                        // An address without @ is kept whole, because IndexOf
                                        // returns -1 and the substring starts at 0.
                                        if (keyType.Equals("domain"))
                                        {
                                            emailCsv = theEmail.Substring(theEmail.IndexOf('@') + 1);
                                        }

                                        //an existing key has been changed by the user
                                        if (status.Equals("changed", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            // For changed, emailCsv is passed as built, trailing
                                            // ';' included. The new branch trims that ';' and
                                            // stamps the key with date, mode and URL before adding
                                            // it. Any other status only adds the addresses to the
                                            // registered list.
                                            asymm.fnUpdateContactKey(emailCsv, key, modifiedDate, GWAURL);
                                        }

                                        //new public key
                                        if (status.Equals("new", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            //remove any trailing ';'
                                            emailCsv = emailCsv.TrimEnd(';');
                                            //add the timestamp to the key
                                            key = asymm.fnAddTimeStamptToKeyXML(key, modifiedDate, mode, GWAURL);

                                            //call the add contact (public key) function
                                            asymm.fnAddPublicKey(emailCsv, key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, ex);
                bResult = false;
            }
            finally
            {

                doc = null;

                
            }


            return bResult;
        }

        /// <summary>
        /// Call this function to protect a file using the Admin user credentials
        /// </summary>
        /// <param name="strAdminUID"></param>
        /// <param name="strAdminPWD"></param>
        /// <param name="strEmailId"></param>
        /// <returns></returns>
        public QuatefenSettings fnGetSecureKeyUsingAdmin(string strAdminUID, 
                                                        string strAdminPWD, 
                                                        string strEmailId, 
                                                        ref string strMessage)
        {
            // Fetches an identity's keys with admin credentials and stores them in the dictionary
            // under the lowercased address, replacing any existing entry, then returns the
            // settings. Returns null on a failed call, with strMessage set to the server message,
            // or on an exception, with strMessage set to the exception text. On success strMessage
            // is left as passed in.
            QuatefenSettings retKeys = null;

            XmlDocument doc = null;
            KCommunicationsLayer communicationLayer = null;

            try
            {
                // The lookup result is ignored. If it fails, an endpoint left over from an earlier
                // lookup may still be used, or WSURL when none is stored.
                fnLoadEndPoints(strEmailId);

                //contact remote website
                if (communicationLayer == null)
                {
                    communicationLayer = new KCommunicationsLayer();
                    communicationLayer.GWPWebServiceURL = serviceEndPoint;

                    if (string.IsNullOrEmpty(serviceEndPoint))
                    {
                        // Unlike most other calls there is no Constants.WS_URL fallback here; an
                        // empty or null WSURL is assigned as is.
                        communicationLayer.GWPWebServiceURL = strURL;
                    }
                }

                KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();

                //encrypt the password
                string strHashedPwd = KSecure.SymmIOS.Encrypt(strAdminPWD, KSecure.Constants.IOSEXCHANGE);

                // Only the admin password goes through SymmIOS; the admin id and target address
                // are added as given.
                parameterXmlGenerator.fnAddParameter("admin_login_id", strAdminUID, true);
                parameterXmlGenerator.fnAddParameter("admin_login_password", strHashedPwd, true);
                parameterXmlGenerator.fnAddParameter("strEmailAddress", strEmailId, true);
                string commandParams = parameterXmlGenerator.fnGetXml("parameters");


                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP("KEYS", "GET_ADMIN_USER_DECRYPTION_KEYS", commandParams, false, 0);

                if (e.m_bResult == true)
                {
                    doc = new XmlDocument();
                    doc.LoadXml(e.m_strResultData);

                    XmlNodeList loginNL = doc.SelectNodes("//keydata");

                    //for each login
                    if (loginNL != null)
                    {
                        retKeys = new QuatefenSettings();

                        for (int i = 0; i < loginNL.Count; i++)
                        {

                            XmlNode xn = loginNL[i];

                            // The first keydata node is taken as the active key and every later
                            // one as an old key, so three nodes give one active key and two old
                            // keys.
                            if (i == 0)
                            {
                                //this is always the active key
                                retKeys.Keys = xn.InnerText;
                                retKeys.EmailId = strEmailId;
                            }
                            else
                            {
                                //all are old keys
                                string revokedKey = xn.InnerText;
                                retKeys.fnAddOldKey(revokedKey);
                            }

                        }

                    }

                   // The stored UserPass is the admin's password, not the identity owner's.
                   retKeys.UserPass = strAdminPWD;

                   Asymm asymm = new Asymm();

                   //make a new KeyContainer and add this key
                   QuatefenIdentityContainer quatefenIdentityContainer = new QuatefenIdentityContainer();

                   quatefenIdentityContainer.quatefenSettings = retKeys;

                   quatefenIdentityContainer.publicIdentity = new PublicIdentity();
                   // The public key is extracted from the active key itself, so no web call is
                   // made for it.
                   quatefenIdentityContainer.publicIdentity.m_strKey = asymm.fnExtractPublicKey(retKeys.Keys);
                   quatefenIdentityContainer.publicIdentity.m_strEmailId = retKeys.EmailId;
                   quatefenIdentityContainer.listGroups = new List<GroupInfo>();

                   //also save this locally
                   if (dictQuatefenIdentityContainers.ContainsKey(strEmailId.ToLower()))
                   {

                       dictQuatefenIdentityContainers[strEmailId.ToLower()] = quatefenIdentityContainer;
                   }
                   else
                   {
                       dictQuatefenIdentityContainers.Add(strEmailId.ToLower(), quatefenIdentityContainer);
                   }
                }
                else
                {
                    //set the error message
                    strMessage = e.m_strMessage;
                }


            }
            catch (Exception ex)
            {
                retKeys = null;
                CodeBehind.fnLogToFile("Exception in fnGetSecureKeyUsingAdmin, Exception = " + ex.Message,
                                        CodeBehind.ERROR, null);
                strMessage = ex.Message;
            }
            finally
            {
                doc = null;
                communicationLayer = null;
            }

            return retKeys;    

        }

        /// <summary>
        /// returns the least timeoiut in mins (to be used for login)
        /// </summary>
        /// <returns></returns>
        public int getLeastTimeoutforLogin()
        {
            // Returns the smallest TimeoutInMins over all identities, or 30 when there are none.
            // An identity whose config had no timeout holds 0 and therefore wins, so timeouts of
            // 15 and 0 give 0. Any exception returns 30, regardless of what was already scanned.
            int timeoutinmins = 30;
            try
            {
                int nLeastTimeout = Int32.MaxValue;
                for (int i = 0; i < dictQuatefenIdentityContainers.Count; i++)
                {
                    QuatefenIdentityContainer igc = dictQuatefenIdentityContainers.Values.ElementAt<QuatefenIdentityContainer>(i);
                    if (igc.quatefenSettings.TimeoutInMins < nLeastTimeout)
                    {
                        nLeastTimeout = igc.quatefenSettings.TimeoutInMins;
                    }
                }

                // Int32.MaxValue survives only when the dictionary is empty, which keeps the
                // default of 30.
                if (nLeastTimeout != Int32.MaxValue)
                    timeoutinmins = nLeastTimeout;
            }
            catch (Exception)
            {
            }

            return timeoutinmins;
        }

        /// <summary>
        /// Runs one synchronous command against WSURL, or Constants.WS_URL when that is empty,
        /// ignoring any resolved service endpoint. Returns the result data, or an empty string with
        /// strError set to the server or exception message. A successful call with empty data also
        /// returns an empty string but leaves strError unchanged.
        /// </summary>
        private string callWS(string destObject, string command, string commandParams, ref string strError)
        {
            string strResult = "";

            try
            {
                KCommunicationsLayer communicationLayer = new KCommunicationsLayer();
                if (string.IsNullOrEmpty(strURL))
                {
                    communicationLayer.GWPWebServiceURL = Constants.WS_URL;
                }
                else
                {
                    communicationLayer.GWPWebServiceURL = strURL;
                }

                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP(destObject, command, commandParams, false, 0);
                if (e.m_bResult == true)
                {
                    strResult = e.m_strResultData;
                }
                else
                {
                    strError = e.m_strMessage;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, null);
            }

            return strResult;
        }

        /// <summary>
        /// Returns cloud credentials for email, taken first from the caller's list. Otherwise it
        /// authenticates with the username and password stored by an earlier successful
        /// fnLoadIdentityDetails. Each list item's emailId is a ';'-terminated list of the
        /// addresses that share those credentials. New results are added to lstSettings, so the
        /// caller's list changes. Returns null when the reply has no clouddetails node or an
        /// exception occurs.
        /// </summary>
        public awsSettings fnGetAWSSettings(string email, List<awsSettings> lstSettings, string strUserHost = "")
        {
            awsSettings retVal = null;
            try
            {

                for (int i = 0; i < lstSettings.Count; i++)
                {
                    awsSettings individualAWSSettings = lstSettings[i];
                    // Splitting a@x;b@x; yields a@x, b@x and an empty piece; the lookup ignores
                    // case, so A@X finds the entry.
                    if (individualAWSSettings.emailId.Split(';').Contains(email, StringComparer.OrdinalIgnoreCase))
                    {
                        retVal = individualAWSSettings;
                        break;
                    }
                }

                if (retVal == null)
                {

                    KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();
                    // username and password are the fields set by fnLoadIdentityDetails; before
                    // that call succeeds, both are empty strings and are sent as such.
                    parameterXmlGenerator.fnAddParameter("userid", username, true);


                    parameterXmlGenerator.fnAddParameter("password",
                        KSecure.SymmIOS.Encrypt(password, KSecure.Constants.IOSEXCHANGE),
                        true);

                    //Testing Hosting caller for unique key generation
                    if (!string.IsNullOrEmpty(strUserHost))
                    {
                        parameterXmlGenerator.fnAddParameter("ip", strUserHost, true);
                    }
                    else
                    {
                        parameterXmlGenerator.fnAddParameter("ip", "", true);
                    }

                    // Unlike the login call, the email is encrypted before being sent.
                    parameterXmlGenerator.fnAddParameter("email", KSecure.SymmIOS.Encrypt(email, KSecure.Constants.IOSEXCHANGE), true);
                    string commandParams = parameterXmlGenerator.fnGetXml("parameters");

                    KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                    // serviceEndPoint is used as last resolved; no fresh lookup is made for this
                    // email.
                    if (serviceEndPoint != null && serviceEndPoint.Length > 0)
                    {
                        communicationLayer.GWPWebServiceURL = serviceEndPoint;
                    }
                    else if (strURL != null && strURL.Length > 0)
                    {
                        communicationLayer.GWPWebServiceURL = strURL;
                    }
                    else
                    {
                        communicationLayer.GWPWebServiceURL = Constants.WS_URL;
                    }

                    KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP("CLIENT",
                            "AUTHENTICATE_USER_ACCOUNT_AND_GET_AWS_DETAILS",
                            commandParams, true, 0);

                    if (e.m_bResult == true)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(e.m_strResultData);

                        XmlNode clouddetailsNode = doc.SelectSingleNode("//clouddetails");
                        if (clouddetailsNode != null)
                        {
                            awsSettings newAWSSettings = new awsSettings();

                            XmlNode regionNode = clouddetailsNode.SelectSingleNode("region");
                            if (regionNode != null)
                            {
                                newAWSSettings.region = regionNode.InnerText;
                            }

                            XmlNode bucketNode = clouddetailsNode.SelectSingleNode("bucket");
                            if (bucketNode != null)
                            {
                                newAWSSettings.bucket = bucketNode.InnerText;
                            }

                            XmlNode awsidNode = clouddetailsNode.SelectSingleNode("awslid");
                            if (awsidNode != null)
                            {
                                string data = "";
                                // The id and secret arrive encrypted and are decrypted with
                                // SymmIOS; if a node is missing, that field keeps the awsSettings
                                // default.
                                KSecure.SymmIOS.Decrypt(awsidNode.InnerText, KSecure.Constants.IOSEXCHANGE, ref data);
                                newAWSSettings.awslid = data;
                            }

                            XmlNode awspNode = clouddetailsNode.SelectSingleNode("awsp");
                            if (awspNode != null)
                            {
                                string pwd = "";
                                KSecure.SymmIOS.Decrypt(awspNode.InnerText, KSecure.Constants.IOSEXCHANGE, ref pwd);
                                newAWSSettings.awspassword = pwd;
                            }
                            //Replace retval if required
                            for (int i = 0; i < lstSettings.Count; i++)
                            {
                                awsSettings individualAWSSettings = lstSettings[i];
                                // A result with the same id, secret, bucket and region as a listed
                                // entry reuses that entry. If a@x; is listed and b@x returns the
                                // same values, the entry's emailId becomes a@x;b@x;.
                                if (individualAWSSettings.awslid.Equals(newAWSSettings.awslid)
                                    && individualAWSSettings.awspassword.Equals(newAWSSettings.awspassword)
                                    && individualAWSSettings.bucket.Equals(newAWSSettings.bucket)
                                    && individualAWSSettings.region.Equals(newAWSSettings.region))
                                {
                                    retVal = individualAWSSettings;
                                    //One more email id 
                                    retVal.emailId += email + ";";
                                    break;
                                }
                            }
                            // Only credentials not already in the list become a new entry, with
                            // the address and a ';' appended to its emailId.
                            if (retVal == null)
                            {
                                retVal = newAWSSettings;
                                //One more email id 
                                retVal.emailId += email + ";";
                                lstSettings.Add(retVal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = null;
                // This method logs through KEventLogger.LogEventStatic, while the others log
                // through CodeBehind.fnLogToFile.
                KEventLogger.LogEventStatic("Exception in fnGetAWSSettings, Exception = " + ex.Message,
                                KEventLogger.ERROR);
            }


            return retVal;
        }

        /// <summary>
        /// Registers strEmail through REGISTER_ME. Returns an empty string on success and the
        /// server or exception message otherwise, so callers test for an empty result.
        /// </summary>
        public string fnSignup(string strEmail)
        {
            string ret = "";
            try
            {
                string strCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                // The invariant culture has an empty name, in which case en_GB is sent instead.
                if (string.IsNullOrEmpty(strCulture))
                {
                    strCulture = "en_GB";
                }
                // SecurityElement.Escape replaces XML special characters such as < and & in the
                // email so they don't break the hand-built XML; the culture name is inserted
                // without escaping.
                string commandParams = "<gwp><parameters><language>" + strCulture + "</language><identity_email>" + System.Security.SecurityElement.Escape(strEmail) + "</identity_email></parameters></gwp>";
                // The whole gwp document is encrypted and the cipher text becomes the content of a
                // parameters element, instead of being built with KParameterXmlGenerator.
                commandParams = "<parameters>" + KSecure.SymmIOS.Encrypt(commandParams, KSecure.Constants.IOSEXCHANGE) + "</parameters>";
                KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                if (strURL != null && strURL.Length > 0)
                {
                    communicationLayer.GWPWebServiceURL = strURL;
                }
                else
                {
                    communicationLayer.GWPWebServiceURL = Constants.WS_URL;
                }

                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP("CLIENT",
                    "REGISTER_ME", commandParams, false, 0);

                if (e.m_bResult == false)
                {
                    ret = e.m_strMessage;
                }
            }
            catch (Exception ex)
            {
                ret = ex.Message;
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, null);
            }
            return ret;
        }

        /// <summary>
        /// Asks the GSS destination for the revocation status of strGALVOLINId for a file, sending
        /// the id and the file's Owner encrypted. Returns the raw reply data, or an empty string on
        /// failure; exceptions are swallowed without logging.
        /// </summary>
        public string getRevocationStatus(GXKFile galvolinFile, string strGALVOLINId)
        {
            string strReturn = "";
            try
            {
                string destination = "GSS";
                string command = "REVOKE_GET_STATUS";

                string commandParams = "<parameters>";
                commandParams += "<g>" + KSecure.SymmIOS.Encrypt(strGALVOLINId, KSecure.Constants.IOSEXCHANGE) + "</g>";
                commandParams += "<e>" + KSecure.SymmIOS.Encrypt(galvolinFile.Owner, KSecure.Constants.IOSEXCHANGE) + "</e>";
                commandParams += "</parameters>";

                KCommunicationsLayer communicationLayer = null;
                string ServiceEndPoint = "";
                communicationLayer = new KCommunicationsLayer();
                // The endpoint is resolved for the file's owner and used only if non-empty;
                // otherwise the layer's own address stays, and neither WSURL nor Constants.WS_URL
                // is applied. The lookup also rewrites the shared serviceEndPoint that later calls
                // on this object reuse.
                fnLoadEndPoints(galvolinFile.Owner);
                ServiceEndPoint = serviceEndPoint;
                if (!string.IsNullOrEmpty(ServiceEndPoint))
                    communicationLayer.GWPWebServiceURL = ServiceEndPoint;
   
                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP(destination, command, commandParams, false, 0);

                if (e.m_bResult == true)
                {
                    strReturn = e.m_strResultData;
                }
            }
            catch (Exception)
            {
            }
            return strReturn;
        }

        /// <summary>
        /// Authenticates strOktaLoginId against the OKTA destination and returns the id decrypted
        /// from the reply's gp node, or an empty string on failure. strError receives the server or
        /// exception message, and strEmailId the decrypted email when the reply has one. A
        /// non-empty id also sets strAuthUsername to the login id.
        /// </summary>
        public string AuthenticateWithOkta

            (
                string strUsersEmail,
                string strOktaLoginId,
                string strPassword,
                string strURL,
                ref string strEmailId,
                ref string strError
            )
        {
            string strQuatefenID = "";
            strError = "";

            try
            {

                string destination = "OKTA";
                string command = "AUTH";

                // The login id and password are encrypted twice: each one with ADPASSKEY here,
                // then the whole payload again with IOSEXCHANGE.
                string strEncryptedOktaLoginId = KSecure.SymmIOS.Encrypt(strOktaLoginId, KSecure.Constants.ADPASSKEY);
                string strEncryptedPassword = KSecure.SymmIOS.Encrypt(strPassword, KSecure.Constants.ADPASSKEY);

                //generate hash from email-id (SHA512 and first 32 characters) for encyption of the decyption key for the password manager
                //this is for the password manager to unlock
                string strEmailEncrypted = KSecure.SymmIOS.Encrypt(strOktaLoginId, KSecure.Constants.IOSEXCHANGE);
                string strHashOflogin = "";
                strHashOflogin = KSecure.SimpleHash.ComputeHash(strEmailEncrypted, "SHA512", false);
                string encryptedpmKey = KSecure.SymmIOS.Encrypt(KSecure.Constants.PMKEYKEY, strEmailEncrypted + strHashOflogin); //encrypted decryption key for pwd man

                string strPayload = "<parameters><l>" + strEncryptedOktaLoginId + "</l><p>" + strEncryptedPassword + "</p></parameters>";

                // The inner parameters element is encrypted as a whole and wrapped in an outer
                // parameters element.
                strPayload = "<parameters>" + KSecure.SymmIOS.Encrypt(strPayload, KSecure.Constants.IOSEXCHANGE) + "</parameters>";
                KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                // The strURL parameter shadows the field. An endpoint already loaded is reused
                // without a new lookup; with no service point for the address, strURL is used.
                if (!string.IsNullOrEmpty(serviceEndPoint))
                {
                    communicationLayer.GWPWebServiceURL = serviceEndPoint;
                }
                else
                {
                    // The lookup uses strUsersEmail, not the login id, and also stores the
                    // endpoint for later calls on this object.
                    fnLoadEndPoints(strUsersEmail);

                    communicationLayer.GWPWebServiceURL = string.IsNullOrEmpty(serviceEndPoint) ? strURL : serviceEndPoint;
                }

                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP(destination,
                                                                                command,
                                                                                strPayload,
                                                                                false, 0);
                if (e.m_bResult == true)
                {

                    CodeBehind.fnLogToFile("Got sucess from Okta Auth.", CodeBehind.INFO, null);

                    // Assigning an empty string clears only this method's copy of the password;
                    // the caller's variable is unaffected.
                    strPassword = "";

                    string strResult = e.m_strResultData;

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strResult);
                    // Only direct children of the reply's root element are read, matched by name
                    // ignoring case.
                    XmlNode doc_init_node = doc.DocumentElement;

                    string firstname = "";
                    string lastname = "";

                    string email = "";

                    if (doc_init_node.ChildNodes != null && doc_init_node.ChildNodes.Count > 0)
                    {
                        for (int i = 0; i < doc_init_node.ChildNodes.Count; i++)
                        {
                            XmlNode node = doc_init_node.ChildNodes[i];
                            if (node != null)
                            {
                                string sNodeName = node.Name;
                                string sNodeValue = node.InnerText;

                                if (sNodeName.Equals("email", StringComparison.OrdinalIgnoreCase))
                                {
                                    KSecure.SymmIOS.Decrypt(sNodeValue, KSecure.Constants.IOSEXCHANGE, ref email);
                                    // strEmailId is overwritten only when an email node is present
                                    // in the reply.
                                    strEmailId = email;
                                    CodeBehind.fnLogToFile("Got email from Okta Auth : " + strEmailId, CodeBehind.INFO, null);

                                }
                                if (sNodeName.Equals("firstname", StringComparison.OrdinalIgnoreCase))
                                {
                                    KSecure.SymmIOS.Decrypt(sNodeValue, KSecure.Constants.IOSEXCHANGE, ref firstname);

                                }
                                if (sNodeName.Equals("lastname", StringComparison.OrdinalIgnoreCase))
                                {
                                    KSecure.SymmIOS.Decrypt(sNodeValue, KSecure.Constants.IOSEXCHANGE, ref lastname);
                                }
                                if (sNodeName.Equals("gp", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The gp key is the IOSEXCHANGE encryption of strEmailId
                                    // followed by the SHA512 hash of that cipher text. strEmailId
                                    // holds what an earlier email node set, or else the caller's
                                    // value, so the order of nodes in the reply matters.
                                    strEmailEncrypted = KSecure.SymmIOS.Encrypt(strEmailId, KSecure.Constants.IOSEXCHANGE);
                                    strHashOflogin = "";
                                    strHashOflogin = KSecure.SimpleHash.ComputeHash(strEmailEncrypted, "SHA512", false);
                                    // Decrypt writes into strQuatefenID, the return value; an
                                    // empty result is logged as a failure but still returned.
                                    KSecure.SymmIOS.Decrypt(sNodeValue, strEmailEncrypted + strHashOflogin, ref strQuatefenID);

                                    if (!string.IsNullOrEmpty(strQuatefenID))
                                    {
                                        strAuthUsername = strOktaLoginId;
                                        CodeBehind.fnLogToFile("Got Quatefen Info from Okta Auth.", CodeBehind.INFO, null);
                                    }
                                    else
                                    {
                                        CodeBehind.fnLogToFile("Failed to get Quatefen Info from Okta Auth.", CodeBehind.ERROR, null);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //failed gives error
                    strError = e.m_strMessage;
                }
            }
            catch(Exception ex)
            {
                // An exception, for example from malformed reply XML, clears the id and returns
                // the message in strError.
                strError = ex.Message;

                strQuatefenID = "";

                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, null);
            }

            return strQuatefenID;
        }

        /// <summary>
        /// Runs the same exchange as AuthenticateWithOkta against the AD destination, with the same
        /// double encryption, reply parsing and gp key derivation. It differs in endpoint choice:
        /// no lookup is made; a loaded serviceEndPoint comes first, then the strURL argument; with
        /// both empty, the layer's own address is used.
        /// </summary>
        public string AuthenticateWithAD(string strOktaLoginId,
            string strPassword,
            string strURL,
            ref string strEmailId,
            ref string strError)
        {
            string strQuatefenID = "";
            strError = "";

            try
            {
                string destination = "AD";
                string command = "AUTH";

                string strEncryptedOktaLoginId = KSecure.SymmIOS.Encrypt(strOktaLoginId, KSecure.Constants.ADPASSKEY);
                string strEncryptedPassword = KSecure.SymmIOS.Encrypt(strPassword, KSecure.Constants.ADPASSKEY);

                //generate hash from email-id (SHA512 and first 32 characters) for encyption of the decyption key for the password manager
                //this is for the password manager to unlock
                string strEmailEncrypted = KSecure.SymmIOS.Encrypt(strOktaLoginId, KSecure.Constants.IOSEXCHANGE);
                string strHashOflogin = "";
                strHashOflogin = KSecure.SimpleHash.ComputeHash(strEmailEncrypted, "SHA512", false);
                string encryptedpmKey = KSecure.SymmIOS.Encrypt(KSecure.Constants.PMKEYKEY, strEmailEncrypted + strHashOflogin); //encrypted decryption key for pwd man

                string strPayload = "<parameters><l>" + strEncryptedOktaLoginId + "</l><p>" + strEncryptedPassword + "</p></parameters>";

                strPayload = "<parameters>" + KSecure.SymmIOS.Encrypt(strPayload, KSecure.Constants.IOSEXCHANGE) + "</parameters>";
                KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                // strURL here is the parameter, which hides the field. A null value with no
                // endpoint loaded throws on Length, and the catch returns that message through
                // strError.
                if (serviceEndPoint != null && serviceEndPoint.Length > 0)
                {
                    communicationLayer.GWPWebServiceURL = serviceEndPoint;
                }
                else if (strURL.Length > 0)
                {
                    communicationLayer.GWPWebServiceURL = strURL;
                }

                KCommEventArgs e = communicationLayer.fnExecuteCommand_Sync_GWP(destination,
                                                                                command,
                                                                                strPayload,
                                                                                false, 0);
                if (e.m_bResult == true)
                {

                    CodeBehind.fnLogToFile("Got sucess from AD Auth.", CodeBehind.INFO, null);

                    // Clears only the local copy, as in AuthenticateWithOkta.
                    strPassword = "";

                    string strResult = e.m_strResultData;

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(strResult);
                    XmlNode doc_init_node = doc.DocumentElement;

                    string firstname = "";
                    string lastname = "";

                    string email = "";

                    if (doc_init_node.ChildNodes != null && doc_init_node.ChildNodes.Count > 0)
                    {
                        for (int i = 0; i < doc_init_node.ChildNodes.Count; i++)
                        {
                            XmlNode node = doc_init_node.ChildNodes[i];
                            if (node != null)
                            {
                                string sNodeName = node.Name;
                                string sNodeValue = node.InnerText;

                                if (sNodeName.Equals("email", StringComparison.OrdinalIgnoreCase))
                                {
                                    KSecure.SymmIOS.Decrypt(sNodeValue, KSecure.Constants.IOSEXCHANGE, ref email);
                                    strEmailId = email;
                                    CodeBehind.fnLogToFile("Got email from AD Auth : " + strEmailId, CodeBehind.INFO, null);

                                }
                                if (sNodeName.Equals("firstname", StringComparison.OrdinalIgnoreCase))
                                {
                                    KSecure.SymmIOS.Decrypt(sNodeValue, KSecure.Constants.IOSEXCHANGE, ref firstname);

                                }
                                if (sNodeName.Equals("lastname", StringComparison.OrdinalIgnoreCase))
                                {
                                    KSecure.SymmIOS.Decrypt(sNodeValue, KSecure.Constants.IOSEXCHANGE, ref lastname);
                                }
                                if (sNodeName.Equals("gp", StringComparison.OrdinalIgnoreCase))
                                {
                                    // Key derivation and the dependence on node order are the same
                                    // as for the OKTA reply: strEmailId must come from an earlier
                                    // email node or from the caller.
                                    strEmailEncrypted = KSecure.SymmIOS.Encrypt(strEmailId, KSecure.Constants.IOSEXCHANGE);
                                    strHashOflogin = "";
                                    strHashOflogin = KSecure.SimpleHash.ComputeHash(strEmailEncrypted, "SHA512", false);
                                    KSecure.SymmIOS.Decrypt(sNodeValue, strEmailEncrypted + strHashOflogin, ref strQuatefenID);

                                    if (!string.IsNullOrEmpty(strQuatefenID))
                                    {
                                        strAuthUsername = strOktaLoginId;
                                        CodeBehind.fnLogToFile("Got Quatefen Info from AD Auth.", CodeBehind.INFO, null);
                                    }
                                    else
                                    {
                                        CodeBehind.fnLogToFile("Failed to get Quatefen Info from AD Auth.", CodeBehind.ERROR, null);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //failed gives error
                    strError = e.m_strMessage;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;

                strQuatefenID = "";

                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR, null);
            }

            return strQuatefenID;
        }

        /// <summary>
        /// this thread runs the worth of updating the public keys from the quatefen web service and updating the local caches
        /// </summary>
        public void fnUpdatePublicKeysFromThread()
        {
            // Refreshes every contact key file (*.gpk) in the contacts folder by sending
            // address,timestamp pairs to GET_ENCRYPTION_KEYS in batches of at most 100. Each reply
            // is applied with fnUpdatePublicKeys. Every batch is a blocking call, and a failed
            // batch is logged while the next one still runs. Without the contacts folder nothing
            // happens.
            string strMyfiles = Utility.fnGetAppBasePath() + "\\" + Constants.CONTACTS;

            if (Directory.Exists(strMyfiles))
            {
                //construct the email-date pair
                string strEmails = "";
                string[] strIDs = Directory.GetFiles(strMyfiles, "*.gpk");

                int nMaxQueries = 100;   // maximum contacts to update that will be sent in a single web service call
                int nBatchSize = nMaxQueries;
                int length = strIDs.Length;  // total number of queries
                int queriesRequired = length / nMaxQueries; // total number of web service calls to be made
                int queryRemains = length % nMaxQueries; // some might remai6n

                // The batch count is rounded up. 250 files give 250 / 100 = 2 plus one for the
                // remainder 50, so 3 batches; 200 files give exactly 2; no files give 0, and the
                // loop never runs.
                if (queryRemains > 0)
                    queriesRequired++;

                Asymm asymm = new Asymm();
                for (int j = 0; j < queriesRequired; j++)
                {
                    strEmails = "";

                    // Only the last batch shrinks to the remainder, such as 50 for 250 files; with
                    // an exact multiple of 100 it stays 100.
                    if (j == queriesRequired - 1)
                    {
                        if (queryRemains > 0)
                            nMaxQueries = queryRemains;
                    }

                    for (int i = 0; i < nMaxQueries; i++)
                    {

                        //strip the filepath name from it.
                        int index = j * nBatchSize + i;

                        // index maps a batch slot to the file array, so batch 2, slot 5 is
                        // strIDs[205]; the array entry is replaced by its bare file name.
                        strIDs[index] = Path.GetFileName(strIDs[index]);

                        string id = strIDs[index].Substring(0, strIDs[index].Length - 4);

                        string timestamp = "null";
                        bool bDomainError = false;
                        string strEmailRemoveComments = "";
                        string possibleDomain = "";

                        // fnGetPublicKey fills the stored timestamp; after a domain error the pair
                        // is sent with null instead, as for an address with no key.
                        asymm.fnGetPublicKey(id, ref timestamp, ref bDomainError, ref strEmailRemoveComments, ref possibleDomain);

                        strEmails += id;

                        if (bDomainError == true)
                            timestamp = "null";

                        strEmails += "," + timestamp;
                        // A ';' is added after every pair except the very last file overall. The
                        // trailing one left at the end of each earlier batch is trimmed before
                        // sending.
                        if (index < length - 1)
                        {
                            strEmails += ";";
                        }
                    }

                    if (strEmails.Length > 0)
                    {
                        string strRegisteredList = "";
                        string strNonRegisteredList = "";

                         // remove trailing ';'
                        strEmails = strEmails.TrimEnd(';');

                        CodeBehind.fnLogToFile("Calling web service from update public key thread.", KEventLogger.INFORMATION, null);

                        KHelperFunctions.KParameterXmlGenerator parameterXmlGenerator = new KHelperFunctions.KParameterXmlGenerator();
                        parameterXmlGenerator.fnAddParameter("strEmailAddressDatePair", strEmails, true);

                        KCommunicationsLayer communicationLayer = new KCommunicationsLayer();

                        // Only WSURL is applied. With it empty, the layer's own address is used,
                        // and no service endpoint lookup is made.
                        if (strURL != null && strURL.Length > 0)
                        {
                            communicationLayer.GWPWebServiceURL = strURL;
                        }

                        // This is one of the two places where the allowed certificate list reaches
                        // the communication layer.
                        communicationLayer.AllowedCertificates = lstAllowedCerts;

                        KCommEventArgs quatefenCommand = communicationLayer.fnExecuteCommand_Sync_GWP("KEYS", "GET_ENCRYPTION_KEYS", parameterXmlGenerator.fnGetXml("gwp"), false, 0);

                        if (quatefenCommand.m_bResult == true)
                        {
                            string strResult = quatefenCommand.m_strResultData;

                            if (strResult.Length > 0)
                            {
                                // Keys are written to the local store inside fnUpdatePublicKeys;
                                // the address lists it fills are local to this batch.
                                fnUpdatePublicKeys(strResult, ref strRegisteredList, ref strNonRegisteredList); 
                            }
                        }
                        else
                        {
                            CodeBehind.fnLogToFile("Failed to get encryption key for query:" + strEmails, KEventLogger.ERROR, null);
                            CodeBehind.fnLogToFile("Error:" + quatefenCommand.m_strMessage, KEventLogger.ERROR, null);
                        }
                    }
                }

                asymm = null;
            }
        }
        
    }

}
