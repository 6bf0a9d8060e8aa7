/*
 * Holds one user's account, key, storage and option settings, and converts them to and from an
 * email XML element. fnGetData writes the fields as child elements, running the password through
 * Symm.Encrypt with fixed KSecure constants. fnSetData reads them back by element name and passes
 * the config element's markup to fnSetConfig, which derives five option flags from it through
 * KConfigMgr. Key material is held as given and passed through Symm.Decrypt with UserPass only
 * when read through Keys or fnGetOldKeyAt, so those return usable values only after UserPass is
 * set. fnSetData adds to existing state instead of replacing it.
 */
using System;
using System.Xml;
using System.Collections;
using KSecure;
using System.Globalization;

namespace DaldeRen
{
    public class QuatefenSettings
    {
        #region Member Variables
        private string          m_strEmailID;
        private string          m_strUsername;
        private string          m_strPassword;
        /// <summary>
        /// Stored exactly as set or parsed. The Keys getter passes it through Symm.Decrypt with
        /// UserPass on each read.
        /// </summary>
        private string          m_strPrivatePublicKey;
        private string          m_strValidFrom;
        private string          m_strValidTo;
        private string          m_strMode;
        private string          m_strStatus;
        private string          m_strCreatedOn;
        /// <summary>
        /// Old keys in the order added, stored in the same form as the key, and written back as one
        /// old_key element each.
        /// </summary>
        private ArrayList       m_arrOldKeys;
        /// <summary>
        /// Holds the UserPass value after Symm.Encrypt with the dynamic password. fnGetData never
        /// writes it.
        /// </summary>
        private string          m_strRawPass;
        /// <summary>
        /// Markup of the config element, kept as read so that fnGetData can write it back
        /// unchanged.
        /// </summary>
        private string          m_strConfigXML;
        private bool            m_bAuthenticated;
        private string          m_strPublicKey;
        private bool            m_bAuthenticatedForCurrentList;
        private bool            m_bAllowNotifications;
        private DateTime        m_lastLoginTime;
        private int             m_nKeyType;
        /// <summary>
        /// A public field that is 720 after construction. It is written as cache_valid_for and
        /// parsed back leniently by fnSetData.
        /// </summary>
        public int              cache_valid_for;

        private bool            m_bEnabled = true;
        private bool            m_bShowSecureConfirmDialog = true;
        private bool            m_bSaveAuthenticationForSession = true;
        private bool            m_bAddQuatefenText = true;
        private bool            m_bInviteChecked = true;
        /// <summary>
        /// The reseller id starts at 1 and is replaced by fnSetData only when reseller_id has text.
        /// </summary>
        private int             m_iResellerId = 1;
        private string          m_strResellerImage = "";
        private string          m_strAccountName = "";
        /// <summary>
        /// -1 at construction. Nothing in this class changes it except its setter.
        /// </summary>
        private int             m_nReasonForNotRegistered = -1;
        private int             m_nTimeoutInMins = 10;

        public string           authUsername = "";
        /// <summary>
        /// Set to the current UTC time at construction, so fnGetData writes last_refresh unless
        /// this is set to DateTime.MinValue.
        /// </summary>
        public DateTime         id_refreshed_on = DateTime.UtcNow;

        #endregion

        #region Class Constructor
        /// <summary>
        /// Starts every string field and the old key list empty. region, bucket, awslid and awsp
        /// stay null and are written as empty elements.
        /// </summary>
        public QuatefenSettings()
        {
            m_strEmailID                    = "";
            m_strUsername                   = "";
            m_strPassword                   = "";
            m_strPrivatePublicKey           = "";
            m_strValidFrom                  = "";
            m_strValidTo                    = "";
            m_strMode                       = "";
            m_strStatus                     = "";
            m_strCreatedOn                  = "";
            m_arrOldKeys                    = new ArrayList();
            m_strPublicKey                  = "";
            m_strConfigXML                  = "";
            m_bAddQuatefenText              = true;
            m_bAuthenticated                = false;
            m_bShowSecureConfirmDialog      = true;
            m_bAuthenticatedForCurrentList  = false;
            // This overrides the field initializer, so a new instance starts with
            // SaveAuthenticationForSession off. m_bInviteChecked, the reason code and the timeout
            // keep their initializer values.
            m_bSaveAuthenticationForSession = false;
            m_bEnabled                      = true;
            m_iResellerId                   = 1;
            m_strResellerImage              = "";
            m_bAllowNotifications           = false;
            m_strAccountName                = "";
            // These auto-properties have no initializers, so the constructor gives them their
            // starting values: auto update and sync on, and auth_mode -1.
            autoUpdate                      = true;
            gssSyncEnabled                  = true;
            auth_mode                       = -1;
            cache_valid_for                 = 720;
        }

        #endregion

        #region Quatefen User properties
        /// <summary>
        /// Written escaped as the id element and read back with InnerText, which undoes the
        /// escaping.
        /// </summary>
        public string EmailId
        {
            get { return m_strEmailID; }
            set { m_strEmailID = value; }
        }
        public string Username
        {
            get { return m_strUsername; }
            set { m_strUsername = value; }
        }
        /// <summary>
        /// Held as set. fnGetData encrypts it for the password element, and fnSetData decrypts it
        /// back.
        /// </summary>
        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }
        /// <summary>
        /// Reading returns an empty string while UserPass is empty. Setting stores the value
        /// unchanged, so callers pass the form that Symm.Decrypt expects.
        /// </summary>
        public string Keys
        {
            get
            {
                string strValue = "";
                string strPass = this.UserPass;
                if (strPass.Length > 0)
                {
                    Symm.Decrypt(m_strPrivatePublicKey, strPass, ref strValue);
                }

                return strValue;
            }

            set
            {
                m_strPrivatePublicKey = value;
            }
        }

        /// <summary>
        /// ValidFrom, ValidTo, Mode, Status and CreatedOn are written unescaped under validfrom,
        /// validto, mode, status and keydate, and are read back as text.
        /// </summary>
        public string ValidFrom
        {
            get { return m_strValidFrom; }
            set { m_strValidFrom = value; }
        }
        public string ValidTo
        {
            get { return m_strValidTo; }
            set { m_strValidTo = value; }
        }

        public string Mode
        {
            get { return m_strMode; }
            set { m_strMode = value; }
        }
        public string Status
        {
            get { return m_strStatus; }
            set { m_strStatus = value; }
        }
        public string CreatedOn
        {
            get { return m_strCreatedOn; }
            set { m_strCreatedOn = value; }
        }

        /// <summary>
        /// The key is appended as given, with no encryption, and fnGetOldKeyAt reads it back
        /// decrypted.
        /// </summary>
        public void fnAddOldKey(string strKey)
        {
            if(m_arrOldKeys == null)
            {
                m_arrOldKeys = new ArrayList();
            }

            m_arrOldKeys.Add(strKey);
        }
        /// <summary>
        /// Enabled, ShowSecureConfirmDialog, SaveAuthenticationForSession, AddQuatefenText and
        /// InviteChecked are not written by fnGetData. fnSetData recomputes them from the config
        /// element through fnSetConfig, so changes made through these setters do not survive a
        /// round trip unless ConfigXML carries them.
        /// </summary>
        public bool Enabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }
        public bool ShowSecureConfirmDialog
        {
            get { return m_bShowSecureConfirmDialog; }
            set { m_bShowSecureConfirmDialog = value; }
        }

        public bool SaveAuthenticationForSession
        {
            get { return m_bSaveAuthenticationForSession; }
            set { m_bSaveAuthenticationForSession = value; }
        }

        public bool AddQuatefenText
        {
            get { return m_bAddQuatefenText; }
            set { m_bAddQuatefenText = value; }
        }

        /// <summary>
        /// Setting this stores the markup only. The flags change only through fnSetConfig.
        /// </summary>
        public string ConfigXML
        {
            get { return m_strConfigXML; }
            set { m_strConfigXML = value; }
        }

        public bool InviteChecked
        {
            get { return m_bInviteChecked; }
            set { m_bInviteChecked = value; }
        }
        /// <summary>
        /// The getter calls Symm.fnGetDynamicPassword again to decrypt, so the round trip depends
        /// on it returning the same value as when the password was set. With nothing stored, the
        /// getter returns an empty string.
        /// </summary>
        public string UserPass
        {
            get
            {
                string strPass = "";
                string strEDPass = "";
                if (!string.IsNullOrEmpty(m_strRawPass))
                {
                    strEDPass = Symm.fnGetDynamicPassword();
                    Symm.Decrypt(m_strRawPass, strEDPass, ref strPass);
                }

                return strPass;
            }

            set
            {
                // An empty value leaves the stored password unchanged, so UserPass cannot be
                // cleared through this setter. A null value throws on Length.
                if(value.Length > 0)
                {
                    string strDPass = Symm.fnGetDynamicPassword();
                    m_strRawPass = Symm.Encrypt(value, strDPass);
                    value = m_strRawPass;
                }
            }
        }

        /// <summary>
        /// Authenticated, AuthenticatedForCurrentList, LastLoginTime and ReasonForNotRegistered are
        /// held only in memory; fnGetData does not write them.
        /// </summary>
        public bool Authenticated
        {
            get { return m_bAuthenticated; }
            set { m_bAuthenticated = value; }
        }

        public string fnGetOldKeyAt(int iIndex)
        {
            string strOldKey = "";

            // An index outside 0 to count-1 returns an empty string. With index 2 and two keys
            // held, nothing is read.
            if (m_arrOldKeys != null && iIndex < m_arrOldKeys.Count && iIndex >= 0)
            {
                strOldKey = (string)m_arrOldKeys[iIndex];
                string strDecPass = "";

                string strPass = this.UserPass;
                // Without UserPass, the stored form is returned undecrypted.
                if (strPass.Length > 0)
                {
                    Symm.Decrypt(strOldKey, strPass, ref strDecPass);
                    strOldKey = strDecPass;
                }
            }

            return strOldKey;
        }

        /// <summary>
        /// Use with fnGetOldKeyAt to read old keys by index, from 0 up to this count minus 1.
        /// </summary>
        public int fnGetOldKeyCount()
        {
            int iCount = 0;

            if(m_arrOldKeys != null)
            {
                iCount = m_arrOldKeys.Count;
            }

            return iCount;
        }

        /// <summary>
        /// Written raw and read back with InnerXml, so it round-trips markup as well as text.
        /// </summary>
        public string PublicKey
        {
            get { return m_strPublicKey; }
            set { m_strPublicKey = value; }
        }

        public bool AuthenticatedForCurrentList
        {
            get { return m_bAuthenticatedForCurrentList; }
            set { m_bAuthenticatedForCurrentList = value; }
        }

        public int ResellerId
        {
            get { return m_iResellerId; }
            set { m_iResellerId = value; }
        }

        public string ResellerImage
        {
            get { return m_strResellerImage; }
            set { m_strResellerImage = value; }
        }

        public bool AllowNotifications
        {
            get { return m_bAllowNotifications; }
            set { m_bAllowNotifications = value; }
        }

        public string AccountName
        {
            get { return m_strAccountName; }
            set { m_strAccountName = value; }
        }

        public int ReasonForNotRegistered
        {
            get { return m_nReasonForNotRegistered; }
            set { m_nReasonForNotRegistered = value; }
        }

        /// <summary>
        /// 10 by default. It is written as timeout and replaced by fnSetData only when that element
        /// has text.
        /// </summary>
        public int TimeoutInMins
        {
            get { return m_nTimeoutInMins; }
            set { m_nTimeoutInMins = value; }
        }

        public DateTime LastLoginTime
        {
            get { return m_lastLoginTime; }
            set { m_lastLoginTime = value; }
        }
        public bool autoUpdate
        {
            get;
            set;
        }

        public bool gssSyncEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Written as key_type. An empty key_type element leaves the current value.
        /// </summary>
        public int KeyType
        {
            get { return m_nKeyType; }
            set { m_nKeyType = value; }
        }

        public int auth_mode
        {
            get;
            set;
        }
        #endregion
        #region Functions

        /// <summary>
        /// These storage values are written without escaping and read back as text, except
        /// total_space, which is parsed as a long.
        /// </summary>
        public long total_space
        {
            get;
            set;
        }
        public string region
        {
            get;
            set;
        }

        public string bucket
        {
            get;
            set;
        }

        public string awslid 
        {
            get;
            set;
        }

        public string awsp
        {
            get;
            set;
        }
        /// <summary>
        /// Returns XML data
        /// </summary>
        /// <returns></returns>
        public string fnGetData()
        {
            string strData  = "";

            // fnSetData decrypts this element with the same constants and the arguments 2 and 256.
            // Both calls must change together, or stored passwords stop reading back.
            string strPass = Symm.Encrypt(this.m_strPassword, KSecure.Constants.PASS, KSecure.Constants.SALT, KSecure.Constants.ALGO, 2, KSecure.Constants.OTHER, 256);
            // Only the email id, username and account name are escaped. Key, publickey and config
            // are inserted raw and read back with InnerXml, so markup inside them stays markup.
            strData = strData + "<email><id>" + System.Security.SecurityElement.Escape(this.m_strEmailID) + "</id><username>" + System.Security.SecurityElement.Escape(this.m_strUsername) + "</username><password>" + strPass + "</password>";
            strData = strData + "<key>" + this.m_strPrivatePublicKey + "</key><publickey>" + m_strPublicKey + "</publickey><validfrom>" + this.m_strValidFrom + "</validfrom><validto>" + m_strValidTo + "</validto>";
            strData = strData + "<mode>" + this.m_strMode + "</mode><status>" + this.m_strStatus + "</status><keydate>" + this.m_strCreatedOn + "</keydate><config>" + m_strConfigXML + "</config><reseller_id>" + m_iResellerId.ToString() + "</reseller_id>";
            strData = strData + "<reseller_image_name>" + m_strResellerImage + "</reseller_image_name>";
            // Booleans are written as lower-case true or false, which the case-insensitive checks
            // in fnSetData accept.
            string strAllowNotifications = this.m_bAllowNotifications ? "true" : "false";
            strData = strData + "<addons_allow_notifications>" + strAllowNotifications + "</addons_allow_notifications>";
            strData = strData + "<account_name>" + System.Security.SecurityElement.Escape(m_strAccountName) + "</account_name>";
            strData = strData + "<timeout>" + m_nTimeoutInMins.ToString() + "</timeout>";
            string strKeyType = m_nKeyType.ToString();
            strData = strData + "<key_type>" + strKeyType + "</key_type>";
            
            // The numbers use ToString with no format, giving plain digits that fnSetData converts
            // back with Convert.
            strData = strData + "<total_space>" + total_space.ToString() + "</total_space>";
            strData = strData + "<region>" + region + "</region>";
            strData = strData + "<bucket>" + bucket + "</bucket>";
            strData = strData + "<awslid>" + awslid + "</awslid>";
            strData = strData + "<awsp>" + awsp + "</awsp>";

            string strAutoUpdate = this.autoUpdate ? "true" : "false";
            strData = strData + "<auto_update>" + strAutoUpdate + "</auto_update>";

            string gssSync = this.gssSyncEnabled ? "true" : "false";
            strData = strData + "<gss_sync_enabled>" + gssSync + "</gss_sync_enabled>";

            string strAuthMode = this.auth_mode.ToString();
            strData = strData + "<auth_mode>" + strAuthMode + "</auth_mode>";

            strData = strData + "<cache_valid_for>" + cache_valid_for.ToString() + "</cache_valid_for>";
            

            // dd-MM-yyyy HH:mm is the format fnSetData parses. Seconds are dropped, so a time of
            // 14:05:37 is written as 14:05.
            if (id_refreshed_on != DateTime.MinValue)
            {
                strData = strData + "<last_refresh>" + id_refreshed_on.ToString("dd-MM-yyyy HH:mm") + "</last_refresh>";
            }

            // Old keys are written in list order, each in its own element, in their stored form.
            for (Int32 iIndex = 0; iIndex < m_arrOldKeys.Count; iIndex++)
            {
                string strKey = (string)m_arrOldKeys[iIndex];
                strData = strData + "<old_key>" + strKey + "</old_key>";
            }

            strData = strData + "</email>";

            return strData;
        }

        /// <summary>
        /// Sets XML data
        /// </summary>
        /// <param name="strDataXML"></param>
        public bool fnSetData(string strDataXML)
        {
            bool bSuccess = true;
            XmlDocument objXML = null;
            try
            {
                objXML = new XmlDocument();
                // External DTDs and entities in the input are not resolved.
                objXML.XmlResolver = null;
                objXML.LoadXml(strDataXML);
                // The root element's name is not checked. Each direct child is matched by name,
                // and unknown names are ignored. A repeated scalar element overwrites the earlier
                // value, while each old_key element is appended to the keys already held.
                XmlNodeList dataNodes = objXML.DocumentElement.ChildNodes;

                if (dataNodes != null)
                {
                    foreach (XmlNode node in dataNodes)
                    {
                        string strElementName = node.Name;
                        switch (strElementName)
                        {
                            case "id":
                                this.m_strEmailID = node.InnerText;
                                break;
                            case "username":
                                this.m_strUsername = node.InnerText;
                                break;
                            case "password":
                                this.m_strPassword = Symm.Decrypt(node.InnerText, KSecure.Constants.PASS, KSecure.Constants.SALT, KSecure.Constants.ALGO, 2, KSecure.Constants.OTHER, 256);
                                break;
                            case "key":
                                // InnerXml keeps any markup inside key, publickey and config. The
                                // other text fields use InnerText.
                                this.m_strPrivatePublicKey = node.InnerXml;
                                break;
                            case "publickey":
                                this.m_strPublicKey = node.InnerXml;
                                break;
                            case "validfrom":
                                this.m_strValidFrom = node.InnerText;
                                break;
                            case "validto":
                                this.m_strValidTo = node.InnerText;
                                break;
                            case "mode":
                                this.m_strMode = node.InnerText;
                                break;
                            case "status":
                                this.m_strStatus = node.InnerText;
                                break;
                            case "keydate":
                                this.m_strCreatedOn = node.InnerText;
                                break;
                            case "old_key":
                                // Old keys are stored as read, undecrypted, in the same form
                                // fnGetData writes.
                                m_arrOldKeys.Add(node.InnerText);
                                break;
                            case "config":
                                this.m_strConfigXML = node.InnerXml;
                                // fnSetConfig stores the same markup again and recomputes the five
                                // flags. Without a config element, the flags keep their current
                                // values.
                                this.fnSetConfig(this.m_strConfigXML);


                                break;
                            case "reseller_id":
                                // Convert.ToInt32 has no inner try here, and neither do timeout,
                                // total_space and key_type. Text like "abc" ends the whole parse,
                                // skips the later elements, and makes the method return false.
                                if (node.InnerText.Length > 0)
                                {
                                    m_iResellerId = Convert.ToInt32(node.InnerText);
                                }
                                break;

                            case "reseller_image_name":
                                m_strResellerImage = node.InnerText;
                                break;
                            case "addons_allow_notifications":
                                string strAllowNotifications = node.InnerText;
                                // Only TRUE in any letter case turns notifications on. Empty or
                                // other text turns them off.
                                if (strAllowNotifications.Length <= 0)
                                {
                                    m_bAllowNotifications = false;
                                }
                                else if (strAllowNotifications.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    m_bAllowNotifications = true;
                                }
                                else
                                {
                                    m_bAllowNotifications = false;
                                }
                                break;
                            case "account_name":
                                m_strAccountName = node.InnerText;
                                break;
                            case "timeout":
                                if (node.InnerText.Length > 0)
                                {
                                    m_nTimeoutInMins = Convert.ToInt32(node.InnerText);
                                }
                                break;
                            case "total_space":
                                if (string.IsNullOrEmpty(node.InnerText))
                                {
                                    // continue moves to the next element, which has the same
                                    // effect as break here.
                                    continue;
                                }
                                total_space = Convert.ToInt64(node.InnerText);
                                break;
                            case "region":
                                region = node.InnerText;
                                break;
                            case "bucket":
                                bucket = node.InnerText;
                                break;
                            case "awslid":
                                awslid = node.InnerText;
                                break;
                            case "awsp":
                                awsp = node.InnerText;
                                break;

                            case "auto_update":
                                string strAutoUpdate          = node.InnerText;
                                // Here the rule is inverted: only false in any letter case turns
                                // the option off, and empty or other text, such as "no", leaves it
                                // on. gss_sync_enabled works the same way.
                                this.autoUpdate             = true;
                                if (strAutoUpdate.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    this.autoUpdate      = false;
                                }

                                break;

                            case "gss_sync_enabled":
                                string gssSync = node.InnerText;
                                gssSyncEnabled = true;
                                if (gssSync.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    gssSyncEnabled = false;
                                }
                                break;

                            case "key_type":
                                string strKeyType = node.InnerText;
                                if (string.IsNullOrEmpty(strKeyType))
                                {
                                    continue;
                                }
                                m_nKeyType = Convert.ToInt32(strKeyType);
                                break;
                            case "auth_mode":
                                string authmode  = node.InnerText;
                                if (string.IsNullOrEmpty(node.InnerText))
                                {
                                    continue;
                                }
                                // This element and cache_valid_for catch conversion errors
                                // themselves. A non-numeric value keeps the previous setting, and
                                // parsing continues.
                                try
                                {
                                    this.auth_mode = Convert.ToInt32(authmode);
                                    
                                }
                                catch (Exception)
                                {

                                    continue;
                                }
                                
                                break;

                            case "cache_valid_for":
                                string cachevalidfor = node.InnerText;
                                if (string.IsNullOrEmpty(node.InnerText))
                                {
                                    continue;
                                }
                                try
                                {
                                    this.cache_valid_for = Convert.ToInt32(cachevalidfor);

                                }
                                catch (Exception)
                                {

                                    continue;
                                }
                                break;


                            case "last_refresh":
                                // The initial value only fills the out argument; TryParseExact
                                // overwrites it.
                                DateTime time = DateTime.Now;
                                string str = node.InnerText;
                                // The text must match the format exactly and is parsed with the
                                // current culture. A value that does not parse leaves
                                // id_refreshed_on unchanged.
                                if (DateTime.TryParseExact(str,
                                "dd-MM-yyyy HH:mm",
                                 null,
                                  DateTimeStyles.None,
                                  out time))
                                {
                                   // The parsed time is marked UTC, matching the UtcNow value the
                                   // field starts with.
                                   time = DateTime.SpecifyKind(time, DateTimeKind.Utc);

                                    this.id_refreshed_on = time;
                                }

                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                // Values parsed before the failing element stay set. The error goes to the event
                // log, and false is returned.
                KEventLogger.LogEventStatic("Exception in fnSetData, exception = " + ex.Message, KEventLogger.ERROR);
            }
            finally
            {
                objXML = null;
            }

            return bSuccess;
        }

        /// <summary>
        /// Stores the config XML and derives five flags from the quatefen config section. An empty
        /// value or missing element gives the defaults: SaveAuthenticationForSession off, the other
        /// four on. KConfigMgr logs rather than throws on bad XML, so malformed config also yields
        /// the defaults.
        /// </summary>
        public void fnSetConfig(string strConfigXML)
        {
            KConfigMgr objConfig = null;
            try
            {
                // The markup is stored before parsing, so it is kept even if it cannot be loaded.
                m_strConfigXML = strConfigXML;
                // false selects string mode, so strConfigXML is parsed directly as XML rather than
                // treated as a file path.
                objConfig = new KConfigMgr(strConfigXML, false);

                string strValue = "FALSE";
                // Lookups use the descendant search of fnGetStringValue, keyed by names from
                // Constants. Only TRUE in any letter case turns saving on; any other text turns it
                // off.
                strValue = objConfig.fnGetStringValue(Constants.QUATEFEN_CONFIG, Constants.SAVE_CREDENTIALS, "");
                if (strValue.Length <= 0)
                {
                    this.m_bSaveAuthenticationForSession = false;
                }
                else if (strValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.m_bSaveAuthenticationForSession = true;
                }
                else
                {
                    this.m_bSaveAuthenticationForSession = false;
                }

                strValue = "TRUE";
                // For this flag and the next three, any text other than TRUE, such as "yes" or
                // "1", turns the flag off.
                strValue = objConfig.fnGetStringValue(Constants.QUATEFEN_CONFIG, Constants.SHOW_SECURE_DIALOG, "");
                if (strValue.Length <= 0)
                {
                    this.m_bShowSecureConfirmDialog = true;
                }
                else if (strValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.m_bShowSecureConfirmDialog = true;
                }
                else
                {
                    this.m_bShowSecureConfirmDialog = false;
                }

                strValue = "TRUE";
                strValue = objConfig.fnGetStringValue(Constants.QUATEFEN_CONFIG, Constants.SEND_QUATEFEN_TEXT, "");
                if (strValue.Length <= 0)
                {
                    this.m_bAddQuatefenText = true;
                }
                else if(strValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.m_bAddQuatefenText = true;
                }
                else
                {
                    this.m_bAddQuatefenText = false;
                }

                strValue = "TRUE";
                strValue = objConfig.fnGetStringValue(Constants.QUATEFEN_CONFIG, Constants.ENABLED, "");
                if (strValue.Length <= 0)
                {
                    this.m_bEnabled = true;
                }
                else if (strValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.m_bEnabled = true;
                }
                else
                {
                    this.m_bEnabled = false;
                }

                strValue = "TRUE";
                strValue = objConfig.fnGetStringValue(Constants.QUATEFEN_CONFIG, Constants.INVITE_CHECKED, "");
                if (strValue.Length <= 0)
                {
                    this.m_bInviteChecked = true;
                }
                else if (strValue.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.m_bInviteChecked = true;
                }
                else
                {
                    this.m_bInviteChecked = false;
                }
            }
            catch (Exception ex)
            {
                KEventLogger.LogEventStatic("Exception in fnSetConfig, exception = " + ex.Message, KEventLogger.ERROR);
            }
            finally
            {
                objConfig = null;
            }
        }
        #endregion
    }
}
