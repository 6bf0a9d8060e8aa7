/*
 * Keeps an XML settings file and uses it to store per-user encrypted files under a shared folder.
 * KConfigMgr loads the settings document and looks values up by a two- or three-level key path.
 * When a key is missing, it writes an empty or "false" default back to disk, and every save also
 * regenerates a log4net syslog file beside the settings file. PM opens QuatefenConfig.xml from the
 * folder named by the appliancefolder web-config entry and reads the GSS folder path and the
 * decrypted keys from it. It then stores, reads, checks or deletes files under "pm\<user>", after
 * confirming that each built path stays inside its parent folder. Reading settings through PM can
 * therefore change the settings file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ConfigReader;
using KHelperFunctions;

namespace PMManager
{
 /// <summary>
 /// Wraps a settings file whose root is quatefen_config; values are addressed by up to three
 /// element names and located with descendant XPath, so the first match anywhere in the document
 /// wins.
 /// </summary>
 internal class KConfigMgr
        {
            /// <summary>
            /// The loaded settings document. It stays null when the constructor gets empty or null
            /// text, and fnReload replaces it as a whole.
            /// </summary>
            XmlDocument m_objXML;
            /// <summary>
            /// The file used for saves and reloads. It stays empty when the manager was built from
            /// XML text, which turns fnReload into a no-op.
            /// </summary>
            string m_strPath = "";

            /// <summary>
            /// With bPath true, strPath is a file name, and a missing file gives an in-memory
            /// document holding just the quatefen_config root; nothing is written until fnUpdate.
            /// With bPath false, strPath is the XML text itself.
            /// </summary>
            public KConfigMgr(String strPath, bool bPath = true)
            {
                // Read and parse failures are swallowed here, so construction never throws. The
                // getters then fall back to their defaults.
                try
                {
                    string temp = "";
                    if (bPath)
                    {
                        m_strPath = strPath;
                        if (File.Exists(strPath))
                        {
                            temp = File.ReadAllText(strPath);
                        }
                        else
                        {
                            temp = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                   "<quatefen_config>" +
                                   "</quatefen_config>";
                        }
                    }
                    else
                    {
                        temp = strPath;
                    }
                    // Empty text leaves m_objXML null, so every getter returns its default: "" for
                    // strings, -1 for ints and false for booleans.
                    if (temp.Length > 0)
                    {
                        // The document is assigned before LoadXml runs. If parsing throws, the
                        // swallowed exception leaves an empty XmlDocument in place rather than
                        // null.
                        m_objXML = new XmlDocument();
                        // With no resolver, external DTDs and entities referenced by the text are
                        // not fetched during loading.
                        m_objXML.XmlResolver = null;
                        m_objXML.LoadXml(temp);
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Re-reads the file into a fresh document and discards in-memory edits that were not
            /// saved. Unlike the constructor it has no try/catch, so read or parse errors reach the
            /// caller.
            /// </summary>
            public void fnReload()
            {
                // A manager built from XML text has no file behind it; the loaded document stays.
                if (string.IsNullOrEmpty(m_strPath))
                {
                    return;
                }
                string temp = "";
                if (File.Exists(m_strPath))
                {
                    temp = File.ReadAllText(m_strPath);
                }
                else
                {
                    temp = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                           "<quatefen_config>" +
                           "</quatefen_config>";
                }
                // This check skips only a file that is empty on disk; in that case the previously
                // loaded document stays in place.
                if (!string.IsNullOrEmpty(temp))
                {
                    m_objXML = new XmlDocument();
                    m_objXML.XmlResolver = null;
                    m_objXML.LoadXml(temp);
                }
            }

            /// <summary>
            /// Returns -1 both for a missing or empty value and for text that Convert.ToInt32
            /// cannot parse: "42" gives 42, "4x" gives -1. A missing key is also written back to
            /// the file as empty, through fnGetStringValue.
            /// </summary>
            public int fnGetIntValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
            {
                int iSetting = -1;
                string strSetting = fnGetStringValue(strTopLevelKey, strFirstLevelKey, strSecondLevelKey);
                if (!string.IsNullOrEmpty(strSetting))
                {
                    try
                    {
                        iSetting = Convert.ToInt32(strSetting);
                    }
                    catch (Exception)
                    {
                    }
                }
                return iSetting;
            }

            /// <summary>
            /// Builds a descendant XPath and returns the first match's InnerText, so the text of
            /// nested children is joined together. For example, ("gss", "gssfolderpath") gives
            /// "//gss//gssfolderpath". A null or empty third key is left out of the path.
            /// </summary>
            public string fnGetStringValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
            {
                string strSetting = "";
                try
                {
                    // With no document, every lookup returns "" and nothing is written.
                    if (m_objXML != null)
                    {
                        string strPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                        if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                        {
                            strPath = strPath + "//" + strSecondLevelKey;
                        }
                        // SelectSingleNode returns the first match in document order, so a key
                        // that appears twice is only ever read from its first occurrence.
                        XmlNode docNode = m_objXML.SelectSingleNode(strPath);
                        if (docNode != null)
                        {
                            strSetting = docNode.InnerText;
                        }
                        else
                        {
                            // On a miss the key is created empty, saved and reloaded so later
                            // reads find it, but this call still returns "". For the syslog keys
                            // this path re-enters fnUpdate, because fnUpdate reads them through
                            // this method.
                            fnSetValue("", strTopLevelKey, strFirstLevelKey, strSecondLevelKey);
                            fnUpdate();
                            fnReload();
                        }
                    }
                }
                catch (Exception objEx)
                {
                    // Failures, including a reload error raised from the miss path, are logged and
                    // "" is returned.
                    KHelper.fnCaptureExceptionToLogs("HybridTools", "Application", "fnGetStringValue", objEx, strTopLevelKey);
                }
                return strSetting;
            }

            /// <summary>
            /// Overwrites the first match of the key path, or builds the missing levels one at a
            /// time, reusing any level that already exists. Returns false only when an exception
            /// occurs.
            /// </summary>
            public bool fnSetValue(string strValue, String strTopLevelKey, String strFirstLevelKey, string strSecondLevelKey = "")
            {
                bool bSet = true;
                try
                {
                    if (m_objXML != null)
                    {
                        // New top-level elements are always appended under quatefen_config; if the
                        // file's root has another name this node is null and creating a top-level
                        // key fails, returning false.
                        XmlNode docNode = m_objXML.SelectSingleNode("//quatefen_config");
                        string strPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                        if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                        {
                            strPath = strPath + "//" + strSecondLevelKey;
                        }
                        // The lookup uses the same descendant path as fnGetStringValue, so a value
                        // written here is the one that getter reads back.
                        XmlNode SettingNode = m_objXML.SelectSingleNode(strPath);
                        if (SettingNode != null)
                        {
                            SettingNode.InnerText = strValue;
                        }
                        else
                        {
                            strPath = "//" + strTopLevelKey;
                            XmlNode TopLevelSettingNode = null,
                                FirstLevelSettingNode = null,
                                ValueSettingNode = null;
                            // Each level is searched anywhere in the document, so an existing
                            // top-level element at any depth is reused rather than a new one being
                            // created under the root.
                            TopLevelSettingNode = m_objXML.SelectSingleNode(strPath);
                            if (TopLevelSettingNode == null)
                            {
                                TopLevelSettingNode = m_objXML.CreateNode(XmlNodeType.Element, strTopLevelKey, null);
                                docNode.AppendChild(TopLevelSettingNode);
                            }
                            strPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                            FirstLevelSettingNode = m_objXML.SelectSingleNode(strPath);

                            if (FirstLevelSettingNode == null)
                            {
                                FirstLevelSettingNode = m_objXML.CreateNode(XmlNodeType.Element, strFirstLevelKey, null);
                                // A new first level goes under the first top-level match. For
                                // example, ("gss", "gssdomain") on an empty root yields
                                // <quatefen_config><gss><gssdomain>value</gssdomain></gss></quatefen_config>.
                                TopLevelSettingNode.AppendChild(FirstLevelSettingNode);
                            }
                            // The second level is added under the first-level node just found or
                            // created, so a call creates at most three new elements.
                            if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                            {
                                strPath = strPath + "//" + strSecondLevelKey;
                                XmlNode SecondLevelSettingNode = m_objXML.SelectSingleNode(strPath);
                                if (SecondLevelSettingNode == null)
                                {
                                    SecondLevelSettingNode = m_objXML.CreateNode(XmlNodeType.Element, strSecondLevelKey, null);
                                    FirstLevelSettingNode.AppendChild(SecondLevelSettingNode);
                                }
                                ValueSettingNode = SecondLevelSettingNode;
                            }
                            else
                            {
                                ValueSettingNode = FirstLevelSettingNode;
                            }
                            // Setting InnerText replaces any child elements of the target with a
                            // single text node.
                            ValueSettingNode.InnerText = strValue;
                            TopLevelSettingNode = null;
                            FirstLevelSettingNode = null;
                            ValueSettingNode = null;
                        }
                    }
                }
                catch (Exception)
                {
                    bSet = false;
                }
                return bSet;
            }

            /// <summary>
            /// Saves the document to m_strPath. It then writes Log4Net.config.xml in the same
            /// folder, with a RemoteSyslogAppender aimed at the syslog/syslogserver and
            /// syslog/syslogserverport values. Errors are swallowed, so the caller is not told when
            /// the save fails.
            /// </summary>
            public void fnUpdate()
            {
                try
                {
                    if (m_objXML != null)
                    {
                        m_objXML.Save(m_strPath);
                        // These values are read after the save, so missing syslog keys are created
                        // and saved before the log4net text is built. An absent value ends up as
                        // an empty attribute.
                        string syslogserver = fnGetStringValue("syslog", "syslogserver");
                        string syslogserverport = fnGetStringValue("syslog", "syslogserverport");
                        var temp = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
                        temp += "<log4net><appender name=\"QuatefenSyslogAppender\" type=\"log4net.Appender.RemoteSyslogAppender\"><facility value=\"Local7\" />";
                        temp += "<identity value=\"Quatefen\" />";
                        temp += "<layout type=\"log4net.Layout.PatternLayout\" value=\"%level %message%newline\" />" +
                                "<remoteAddress value=\"" + syslogserver + "\" />" +
                                "<remotePort value=\"" + syslogserverport + "\" />";
                        temp += "</appender>" +
                                "<root>" +
                                "<priority value=\"DEBUG\" />" +
                                "<appender-ref ref=\"QuatefenSyslogAppender\" />" +
                                "</root>" +
                                "</log4net>";
                        // Keeps everything before the last backslash: "C:\app\QuatefenConfig.xml"
                        // gives "C:\app\Log4Net.config.xml". A path without a backslash makes
                        // Substring throw after the settings were already saved, and then no
                        // log4net file is written.
                        string quatefen_config_path = m_strPath.Substring(0, m_strPath.LastIndexOf("\\"));
                        quatefen_config_path += "\\Log4Net.config.xml";
                        // WriteAllText replaces the whole log4net file each time.
                        File.WriteAllText(quatefen_config_path, temp);
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Parses with Convert.ToBoolean, which accepts only "true" or "false" in any case,
            /// with surrounding whitespace ignored. Any other text throws and is swallowed, giving
            /// false. A missing key is written back as "false" and the file is saved and reloaded.
            /// </summary>
            internal bool fnGetBooleanValue(string strTopLevelKey, string strFirstLevelKey, string strSecondLevelKey = "")
            {
                var setting = false;
                try
                {
                    if (m_objXML != null)
                    {
                        string strPath = "//" + strTopLevelKey + "//" + strFirstLevelKey;
                        if (strSecondLevelKey != null && strSecondLevelKey.Length > 0)
                        {
                            strPath = strPath + "//" + strSecondLevelKey;
                        }
                        XmlNode bNode = m_objXML.SelectSingleNode(strPath);
                        if (bNode != null)
                        {
                            setting = Convert.ToBoolean(bNode.InnerText);
                        }
                        else
                        {
                            fnSetValue("false", strTopLevelKey, strFirstLevelKey, strSecondLevelKey);
                            fnUpdate();
                            fnReload();
                        }
                    }
                }
                catch (Exception)
                {
                }
                return setting;
            }
        }
    /// <summary>
    /// Per-user data lives under "&lt;gssfolderpath&gt;\pm\&lt;normalised user name&gt;", with
    /// settings taken from QuatefenConfig.xml in the configured appliance folder.
    /// </summary>
    public class PM
    {
        /// <summary>
        /// Reads the configuration from appliance configuration.
        /// </summary>
        /// <param name="strGSSFolderPath">The strong GSS folder path.</param>
        /// <param name="bGSSEnableAuthentication">if set to <c>true</c> [b GSS enable authentication].</param>
        /// <param name="strGSSDomain">The strong GSS domain.</param>
        /// <param name="strGSSUsername">The strong GSS username.</param>
        /// <param name="strGSSPassword">The strong GSS password.</param>
        /// <returns></returns>
        static bool fnReadConfigurationFromApplianceConfig(out string strGSSFolderPath, out bool bGSSEnableAuthentication, out string strGSSDomain,
              out string strGSSUsername, out string strGSSPassword, out string privategss_key, out string privategss_value, out string pmkey)
        {
            // Returns true only when QuatefenConfig.xml exists and every read completes. When the
            // file is absent, all outputs stay empty and false is returned.
            bool bRet = false;
            strGSSFolderPath = "";
            bGSSEnableAuthentication = false;
            strGSSDomain = "";
            strGSSUsername = "";
            strGSSPassword = "";
            privategss_key = "";
            privategss_value = "";
            pmkey = "";

            try
            {
                // The appliance folder comes from the web configuration and gets a trailing
                // backslash added, so "D:\appliance" leads to "D:\appliance\QuatefenConfig.xml".
                var appliancefolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");
                if (!appliancefolder.EndsWith("\\"))
                {
                    appliancefolder += "\\";
                }
                string strQuatefenConfigPath = appliancefolder + "QuatefenConfig.xml";
                if (System.IO.File.Exists(strQuatefenConfigPath))
                {
                    // Each getter below writes a default into the file when its key is missing.
                    // This read can therefore change QuatefenConfig.xml and rewrite the log4net
                    // file.
                    var obj = new KConfigMgr(strQuatefenConfigPath);
                    // An absent gssfolderpath comes back as "" and is created empty in the file.
                    // Path.Combine in the callers then builds a relative "pm" folder.
                    strGSSFolderPath = obj.fnGetStringValue("gss", "gssfolderpath");
                    string gss_key = (obj.fnGetStringValue("gss", "privategss_key"));
                    if (!string.IsNullOrEmpty(gss_key))
                    {
                        // Each encrypted value is decrypted only when it is present; an empty
                        // stored value leaves its output empty.
                        KSecure.SymmIOS.Decrypt(gss_key, KSecure.Constants.IOSEXCHANGE, ref privategss_key);
                    }
                    string gss_val = (obj.fnGetStringValue("gss", "privategss_value"));
                    if (!string.IsNullOrEmpty(gss_val))
                    {
                        KSecure.SymmIOS.Decrypt(gss_val, KSecure.Constants.IOSEXCHANGE, ref privategss_value);
                    }
                    
                    string pm_key = obj.fnGetStringValue("pm", "key");
                    if (!string.IsNullOrEmpty(pm_key))
                    {
                        // The pm key is decrypted with a different constant from the gss values.
                        // fnStore and fnGetData append the result to the caller's key.
                        KSecure.SymmIOS.Decrypt(pm_key, KSecure.Constants.PMAPPLIANCEKEY, ref pmkey);
                    }

                    // Domain, user name and password are read only when gssfolderauthentication is
                    // true; otherwise they stay empty.
                    bGSSEnableAuthentication = obj.fnGetBooleanValue("gss", "gssfolderauthentication");
                    if (bGSSEnableAuthentication)
                    {
                        strGSSDomain = obj.fnGetStringValue("gss", "gssdomain");
                        strGSSUsername = obj.fnGetStringValue("gss", "gssusername");
                        strGSSPassword = obj.fnGetStringValue("gss", "gsspassword");
                        if (!string.IsNullOrEmpty(strGSSPassword))
                        {
                            var strTemp = "";
                            // The password is replaced by its decrypted form only when Decrypt
                            // reports success; otherwise the stored text is returned as it is.
                            if (KSecure.SymmIOS.Decrypt(strGSSPassword, KSecure.Constants.IOSEXCHANGE, ref strTemp))
                            {
                                strGSSPassword = strTemp;
                            }
                        }
                    }
                    bRet = true;
                }
            }
            catch (Exception)
            {
                // Rethrows, so config and decryption errors reach the public methods, each of
                // which either rethrows or swallows them.
                throw;
            }
            return bRet;
        }

        /// <summary>
        /// True means the settings file was found, not that AD is enabled. With adenabled false or
        /// missing, the outputs stay empty and true is still returned. Exceptions are swallowed and
        /// give false.
        /// </summary>
        public static bool fnReadADConfiguration(out string strADLDAPURL, out string strEmailAttribute, out string strADPrompt)
        {
            bool bRet = false;
            strADLDAPURL = "";
            strEmailAttribute = "";
            strADPrompt = "";

            try
            {
                var appliancefolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");
                if (!appliancefolder.EndsWith("\\"))
                {
                    appliancefolder += "\\";
                }
                string strQuatefenConfigPath = appliancefolder + "QuatefenConfig.xml";
                if (System.IO.File.Exists(strQuatefenConfigPath))
                {
                    var obj = new KConfigMgr(strQuatefenConfigPath);
                    // A missing adenabled key is written back to the file as "false".
                    var bEnableAD = obj.fnGetBooleanValue("ad", "adenabled");
                    if (bEnableAD)
                    {
                        strADLDAPURL = obj.fnGetStringValue("ad", "adurl");
                        strEmailAttribute = obj.fnGetStringValue("ad", "ademail");
                        strADPrompt = obj.fnGetStringValue("ad", "adprompt");
                    }
                    bRet = true;
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Uses the same file lookup as the AD reader. Both values are returned as stored, and
        /// missing keys are created empty in the file.
        /// </summary>
        public static bool fnReadOktaConfiguration(out string strOktaJsonURL, out string strOktaJsonURLAPITOken)
        {
            bool bRet = false;
            strOktaJsonURL = "";
            strOktaJsonURLAPITOken = "";
            try
            {
                var appliancefolder = ConfigReader.ConfigReader.fnReadWebConfigData("appliancefolder");
                if (!appliancefolder.EndsWith("\\"))
                {
                    appliancefolder += "\\";
                }
                string strQuatefenConfigPath = appliancefolder + "QuatefenConfig.xml";
                if (System.IO.File.Exists(strQuatefenConfigPath))
                {
                    var obj = new KConfigMgr(strQuatefenConfigPath);
                    strOktaJsonURL = obj.fnGetStringValue("okta", "jsonurl");
                    strOktaJsonURLAPITOken = obj.fnGetStringValue("okta", "strOKTAJSONAPITOken");
                    bRet = true;
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Stores the specified strings.
        /// </summary>
        /// <param name="strUserName">Name of the string user.</param>
        /// <param name="strPassword">The string password.</param>
        /// <param name="strKey">The string key.</param>
        /// <param name="strFileName">Name of the string file.</param>
        /// <param name="strError">The string error.</param>
        /// <returns></returns>
        public static bool fnStore(string strUserName, string strPassword, string strKey, string strFileName, out string strError)
        {
            // Writes one encrypted file named strFileName into the user's folder, replacing any
            // existing content.
            bool bRet = false;
            strError = "";
            try
            {
                // Normalising first turns separators and other reserved characters into
                // underscores, so a user name cannot add path levels. A null name throws, and the
                // exception is rethrown.
                strUserName = fnNormalise(strUserName);
                string strGSSFolderPath = "";
                bool bGSSEnableAuthentication = false;
                string strGSSDomain = "";
                string strGSSUsername = "";
                string strGSSPassword = "";
                string privategss_key = "";
                string privategss_value = "";
                string pmkey = "";

                if (fnReadConfigurationFromApplianceConfig(out strGSSFolderPath, out bGSSEnableAuthentication, out strGSSDomain,
                                 out strGSSUsername, out strGSSPassword, out privategss_key, out privategss_value, out pmkey))
                {
                    // For example, gssfolderpath "D:\g", user "a b" and file "gp.txt" give
                    // "D:\g\pm\a_b\gp.txt".
                    string strPrimaryFolder = Path.Combine(strGSSFolderPath, "pm");
                    string strSecondaryFolder = Path.Combine(strPrimaryFolder, strUserName);
                    string strFile = Path.Combine(strSecondaryFolder, strFileName);

                    // Both checks are needed. The first rejects a user name such as "..", which
                    // normalising leaves intact. The second rejects a file name containing ".." or
                    // a rooted path, since Path.Combine returns a rooted second argument as it
                    // stands.
                    if (!fnIsInsideFolder(strPrimaryFolder, strSecondaryFolder) || !fnIsInsideFolder(strSecondaryFolder, strFile))
                    {
                        strError = "Invalid file name";
                        return false;
                    }

                    if (!Directory.Exists(strPrimaryFolder))
                    {
                        Directory.CreateDirectory(strPrimaryFolder);
                    }
                    if (!Directory.Exists(strUserName))
                    {
                        Directory.CreateDirectory(strSecondaryFolder);
                    }

                    // The key is the caller's key followed by the decrypted pm key. fnGetData must
                    // be given the same strKey to decrypt the file.
                    string strData = KSecure.SymmIOS.Encrypt(strPassword, strKey + pmkey);
                    // StreamWriter replaces the content of an existing file, and bRet is set only
                    // after the write.
                    using (var sw = new StreamWriter(strFile))
                    {
                        sw.Write(strData);
                        bRet = true;
                    }
                }
                else
                {
                    strError = "Unable to get hybrid configudations";
                }
            }
            catch (Exception)
            {
                // Rethrows, so configuration, path and write errors reach the caller instead of
                // turning into false.
                throw;
            }
            return bRet;
        }

        /// <summary>
        /// Determines whether [is pm present for user] [the specified string user name].
        /// </summary>
        /// <param name="strUserName">Name of the string user.</param>
        /// <returns>true/false</returns>
        public static bool fnIsPMPresentForUser(string strUserName)
        {
            // Checks only that the user's folder exists; it does not look for any file in it. Any
            // exception, including a config read failure rethrown by the reader, gives false.
            bool bRet = false;
            try
            {
                strUserName = fnNormalise(strUserName);
                string strGSSFolderPath = "";
                bool bGSSEnableAuthentication = false;
                string strGSSDomain = "";
                string strGSSUsername = "";
                string strGSSPassword = "";
                string privategss_key = "";
                string privategss_value = "";
                string pmkey = "";
                if (fnReadConfigurationFromApplianceConfig(out strGSSFolderPath, out bGSSEnableAuthentication, out strGSSDomain,
                                 out strGSSUsername, out strGSSPassword, out privategss_key, out privategss_value, out pmkey))
                {
                    string strPrimaryFolder = Path.Combine(strGSSFolderPath, "pm");
                    string strSecondaryFolder = Path.Combine(strPrimaryFolder, strUserName);
                    // A normalised name of "." or ".." resolves to pm itself or to a folder above
                    // it, and is rejected.
                    if (!fnIsInsideFolder(strPrimaryFolder, strSecondaryFolder))
                    {
                        return false;
                    }
                    if (Directory.Exists(strPrimaryFolder))
                    {
                        bRet = Directory.Exists(strSecondaryFolder);
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Removes the pm for user.
        /// </summary>
        /// <param name="strUserName">Name of the string user.</param>
        /// <returns></returns>
        public static bool fnRemovePMForUser(string strUserName)
        {
            // Deletes only gp.txt in the user's folder and keeps the folder, so
            // fnIsPMPresentForUser still returns true afterwards.
            bool bRet = false;
            try
            {
                strUserName = fnNormalise(strUserName);
                string strGSSFolderPath = "";
                bool bGSSEnableAuthentication = false;
                string strGSSDomain = "";
                string strGSSUsername = "";
                string strGSSPassword = "";
                string privategss_key = "";
                string privategss_value = "";
                string pmkey = "";
                if (fnReadConfigurationFromApplianceConfig(out strGSSFolderPath, out bGSSEnableAuthentication, out strGSSDomain,
                                 out strGSSUsername, out strGSSPassword, out privategss_key, out privategss_value, out pmkey))
                {
                    string strPrimaryFolder = Path.Combine(strGSSFolderPath, "pm");
                    string strSecondaryFolder = Path.Combine(strPrimaryFolder, strUserName);
                    if (!fnIsInsideFolder(strPrimaryFolder, strSecondaryFolder))
                    {
                        return false;
                    }
                    if (Directory.Exists(strPrimaryFolder) && Directory.Exists(strSecondaryFolder))
                    {
                        string strFile = Path.Combine(strSecondaryFolder, "gp.txt");
                        // File.Delete does not throw for a file that does not exist, so true is
                        // returned whenever both folders exist.
                        File.Delete(strFile);
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Retrieves the specified strings.
        /// </summary>
        /// <param name="strUserName">Name of the string user.</param>
        /// <param name="strKey">The string key.</param>
        /// <param name="strFileName">Name of the string file.</param>
        /// <param name="strData">The string data.</param>
        /// <param name="strError">The string error.</param>
        /// <returns></returns>
        public static bool fnGetData(string strUserName, string strKey, string strFileName, out string strData, out string strError)
        {
            // Reverse of fnStore: reads strFileName from the user's folder and decrypts it with
            // strKey plus the pm key. Returns false with strError set for a bad path, a missing
            // file or a failed decryption; other exceptions propagate.
            bool bRet = false;
            strError = "";
            strData = "";
            try
            {
                strUserName = fnNormalise(strUserName);
                string strGSSFolderPath = "";
                bool bGSSEnableAuthentication = false;
                string strGSSDomain = "";
                string strGSSUsername = "";
                string strGSSPassword = "";
                string privategss_key = "";
                string privategss_value = "";
                string pmkey = "";
                if (fnReadConfigurationFromApplianceConfig(out strGSSFolderPath, out bGSSEnableAuthentication, out strGSSDomain,
                                 out strGSSUsername, out strGSSPassword, out privategss_key, out privategss_value, out pmkey))
                {
                    string strPrimaryFolder = Path.Combine(strGSSFolderPath, "pm");
                    string strSecondaryFolder = Path.Combine(strPrimaryFolder, strUserName);
                    string strFile = Path.Combine(strSecondaryFolder, strFileName);

                    if (!fnIsInsideFolder(strPrimaryFolder, strSecondaryFolder) || !fnIsInsideFolder(strSecondaryFolder, strFile))
                    {
                        strError = "Invalid file name";
                        return false;
                    }

                    // Folders are created even on a read, so looking up an unknown user can leave
                    // an empty user folder behind. fnIsPMPresentForUser then counts that user as
                    // present.
                    if (!Directory.Exists(strPrimaryFolder))
                    {
                        Directory.CreateDirectory(strPrimaryFolder);
                    }
                    if (!Directory.Exists(strUserName))
                    {
                        Directory.CreateDirectory(strSecondaryFolder);
                    }

                    KHelper.fnCaptureInfoToLogs("Checking if the GP file exists:" + strFile, false);
                    if (File.Exists(strFile))
                    {
                        var temp = "";
                        using (var sw = new StreamReader(strFile))
                        {
                            temp = sw.ReadToEnd();
                        }
                        // The result comes straight from Decrypt, so a wrong strKey or pm key
                        // gives false with the decryption error message.
                        bRet = KSecure.SymmIOS.Decrypt(temp, strKey + pmkey, ref strData);
                        if (!bRet)
                        {
                            strError = "Unable to decrypt the data";
                        }
                    }
                    else
                    {
                        strError = "File not present!";
                    }
                }
                else
                {
                    strError = "Unable to get hybrid configudations";
                }
            }
            catch (Exception)
            {
                throw;
            }
            return bRet;
        }

        /// <summary>
        /// Normalises the specified string folder.
        /// </summary>
        /// <param name="strFolder">The string folder.</param>
        /// <returns></returns>
        public static string fnNormalise(string strFolder)
        {
            // Replaces each space, both slashes, both quote kinds, the colon, question mark, angle
            // brackets and pipe with an underscore, so "a b/c:d" becomes "a_b_c_d". Dots and all
            // other characters are kept, which is why callers still check the built paths with
            // fnIsInsideFolder.
            return strFolder
            .Replace(" ", "_")
            .Replace("\\", "_")
            .Replace("/", "_")
            .Replace("'", "_")
            .Replace("\"", "_")
            .Replace(":", "_")
            .Replace("?", "_")
            .Replace("<", "_")
            .Replace(">", "_")
            .Replace("|", "_");
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks, ignoring case, that strPath begins with
        /// strFolder plus one separator. The added separator stops a sibling such as "C:\g\pm2"
        /// from passing for "C:\g\pm". The folder itself, "C:\g\pm", also fails because it lacks
        /// the trailing separator.
        /// </summary>
        private static bool fnIsInsideFolder(string strFolder, string strPath)
        {
            string strBase = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string strFull = Path.GetFullPath(strPath);
            return strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the secondary password data.
        /// </summary>
        /// <param name="strUserNameMultiple">The user name multiple.</param>
        /// <param name="strKey">The key.</param>
        /// <param name="strData">The data.</param>
        /// <param name="bRegenerate">if set to <c>true</c> [regenerate].</param>
        /// <param name="strError">The error.</param>
        /// <returns>Generate if not present else give away</returns>
        public static bool fnGetSecondaryPasswordData(string strUserNameMultiple, string strKey, out string strData, bool bRegenerate, out string strError)
        {
            // Builds an XML string of the form
            // <data><email><address>name</address>…</email>…</data> for one or more user names,
            // and creates or extends each user's encrypted sp.txt. Unlike fnStore, it encrypts
            // with strKey alone and leaves out the pm key.
            bool bRet = false;
            strError = "";
            try
            {
                strData = "<data>";
                string strGSSFolderPath = "";
                bool bGSSEnableAuthentication = false;
                string strGSSDomain = "";
                string strGSSUsername = "";
                string strGSSPassword = "";
                string privategss_key = "";
                string privategss_value = "";
                string pmkey = "";
                if (fnReadConfigurationFromApplianceConfig(out strGSSFolderPath, out bGSSEnableAuthentication, out strGSSDomain,
                                 out strGSSUsername, out strGSSPassword, out privategss_key, out privategss_value, out pmkey))
                {
                    // Names may be separated by commas, semicolons or pipes, and empty entries are
                    // dropped, so "u1;;u2|" gives two names. An input with no names still returns
                    // true with "<data></data>".
                    var arrUserName = strUserNameMultiple.Split(new[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (arrUserName.Length > 0)
                    {
                        for (var i = 0; i < arrUserName.Length; i++)
                        {
                            string strUserName = arrUserName[i];
                            strUserName = fnNormalise(strUserName);
                            strData += "<email>";
                            // The address written out is the normalised name, not the caller's
                            // original text.
                            strData += "<address>" + strUserName + "</address>";
                            string strPrimaryFolder = Path.Combine(strGSSFolderPath, "pm");
                            string strSecondaryFolder = Path.Combine(strPrimaryFolder, strUserName);
                            string strFile = Path.Combine(strSecondaryFolder, "sp.txt");

                            // One bad name ends the whole call and returns false. Entries already
                            // added stay in strData without their closing tags.
                            if (!fnIsInsideFolder(strPrimaryFolder, strSecondaryFolder) || !fnIsInsideFolder(strSecondaryFolder, strFile))
                            {
                                strError = "Invalid file name";
                                return false;
                            }

                            if (!Directory.Exists(strPrimaryFolder))
                            {
                                Directory.CreateDirectory(strPrimaryFolder);
                            }
                            if (!Directory.Exists(strUserName))
                            {
                                Directory.CreateDirectory(strSecondaryFolder);
                            }

                            // When the file already exists, the stored XML is returned as it is;
                            // with bRegenerate, a new password entry is appended first.
                            if (File.Exists(strFile))
                            {
                                string strFileData = "";
                                using (var sw = new StreamReader(strFile))
                                {
                                    strFileData = sw.ReadToEnd();
                                }
                                string strIOSDataData = "";
                                KSecure.SymmIOS.Decrypt(strFileData, strKey, ref strIOSDataData);
                                // If decryption yields nothing, the file is left untouched and
                                // this user's entry holds only the address.
                                if (!string.IsNullOrEmpty(strIOSDataData))
                                {
                                    if (bRegenerate)
                                    {
                                        var readXML = new XmlDocument();
                                        readXML.XmlResolver = null;
                                        readXML.LoadXml(strIOSDataData);
                                        // New entries go under the root element named secondary,
                                        // so earlier passwords are kept and the returned data
                                        // lists all of them, oldest first.
                                        XmlNode xNode = readXML.SelectSingleNode("/secondary");
                                        XmlElement newElement = readXML.CreateElement("password");
                                        // The new entry is an 8-character random token with a UTC
                                        // timestamp in yyyy-MM-dd HH:mm:ss form, the same shape
                                        // used when the file is first created.
                                        string token = KHelper.fnRandomString(8, false);
                                        string newInner = "<token>" + token + "</token><date>" +
                                                          DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") +
                                                          "</date>";
                                        newElement.InnerXml = newInner;

                                        xNode.AppendChild(newElement);
                                        strIOSDataData = readXML.OuterXml;
                                        // The whole updated document is re-encrypted and replaces
                                        // the file's previous content.
                                        var strEncrypted = KSecure.SymmIOS.Encrypt(strIOSDataData, strKey);
                                        using (var sw = new StreamWriter(strFile))
                                        {
                                            sw.Write(strEncrypted);
                                        }
                                    }
                                }

                                strData += strIOSDataData;
                            }
                            else
                            {
                                // When there is no file yet, a secondary document with one
                                // password entry is created and saved, whatever the value of
                                // bRegenerate.
                                string token = KHelper.fnRandomString(8, false);
                                string Data = "<secondary>" +
                                        "<password><token>" + token + "</token>" +
                                        "<date>" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + "</date>" +
                                        "</password>" +
                                        "</secondary>";
                                // The file is encrypted with strKey alone, so later calls must
                                // pass the same key to read it.
                                string strEncrypted = KSecure.SymmIOS.Encrypt(Data, strKey);
                                using (var sw = new StreamWriter(strFile))
                                {
                                    sw.Write(strEncrypted);
                                }
                                strData += Data;
                            }
                            strData += "</email>";
                        }
                    }
                    bRet = true;
                }
                else
                {
                    strError = "Unable to get hybrid configurations";
                    KHelper.fnCaptureInfoToLogs(strError, false);
                }
                // The closing tag is added even when configuration could not be read, giving
                // "<data></data>" with strError set and false returned.
                strData += "</data>";
            }
            catch (Exception)
            {
                throw;
            }
            return bRet;
        }
    }
}
