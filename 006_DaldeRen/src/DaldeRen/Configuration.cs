/*
 * Loads settings from an XML file into a ConfigurationDetails object and saves them back, with
 * fnIsQuatefenConfigured as a yes-or-no check built on the reader. The reader insists on three
 * required elements and fills the optional ones only when they carry text, otherwise leaving the
 * ConfigurationDetails defaults. The password is the only value encrypted on disk: the writer
 * encrypts it with SymmIOS under Constants.IOSEXCHANGE, and the reader decrypts it with the same
 * constant. Additional vaults are stored as numbered sibling elements. Each method rethrows any
 * exception, so file, XML and boolean format errors reach the caller instead of becoming false or
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using KSecure;

namespace DaldeRen
{
    /// <summary>
    /// Reads and writes the XML settings file whose root element is quatefenconfig.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Returns true only when the file exists and fnReadConfigurationDetails produces an
        /// object; the out value is null on every false result. A malformed file or an unreadable
        /// boolean setting throws rather than returning false.
        /// </summary>
        public static bool fnIsQuatefenConfigured(out ConfigurationDetails configurationDetails, string strConfigurationFileName)
        {
            bool bIsConfigured = false;
            configurationDetails = null;
            try
            {
                if (File.Exists(strConfigurationFileName) == true)
                {
                    configurationDetails = Configuration.fnReadConfigurationDetails(strConfigurationFileName);
                    if (configurationDetails != null)
                    {
                        bIsConfigured = true;
                    }
                    else
                    {
                        bIsConfigured = false;
                    }
                }
                else
                {
                    bIsConfigured = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return bIsConfigured;
        }


        /// <summary>
        /// Returns null when the file is missing or empty, or when any of the three required
        /// elements is absent or has empty text; otherwise returns a filled object.
        /// </summary>
        public static ConfigurationDetails fnReadConfigurationDetails(string strConfigurationFileName)
        {
            ConfigurationDetails configurationDetails = null;
            try
            {
                if (File.Exists(strConfigurationFileName) == true)
                {
                    string strConfigValue = "";

                    // StreamReader picks the encoding from a byte order mark and falls back to
                    // UTF-8.
                    using (StreamReader sr = new StreamReader(strConfigurationFileName))
                    {
                        strConfigValue = sr.ReadToEnd();
                    }

                    if (string.IsNullOrEmpty(strConfigValue) == false)
                    {
                        XmlDocument xDoc = new XmlDocument();
                        // Clearing the resolver stops LoadXml from fetching external resources
                        // such as a referenced DTD.
                        xDoc.XmlResolver = null;
                        xDoc.LoadXml(strConfigValue);

                        // The absolute paths also require the root to be named quatefenconfig; a
                        // file with any other root yields null.
                        if (xDoc.SelectSingleNode("/quatefenconfig/quatefenloginid") != null && xDoc.SelectSingleNode("/quatefenconfig/quatefenpassword") != null && xDoc.SelectSingleNode("/quatefenconfig/quatefensharefolderroot") != null)
                        {
                            string strQuateFenloginid = xDoc.SelectSingleNode("/quatefenconfig/quatefenloginid").InnerText;
                            string strQuateFenpassword = xDoc.SelectSingleNode("/quatefenconfig/quatefenpassword").InnerText;
                            string strQuateFensharefolderroot = xDoc.SelectSingleNode("/quatefenconfig/quatefensharefolderroot").InnerText;

                            // Optional settings start empty, so an absent element and an empty one
                            // are treated alike below.
                            string strDefaultIdentity = "";
                            string strDeleteOriginalOnSecure = "";
                            string strDeleteSecuredOnRestore = "";
                            string strShowBaloonTips = "";
                            string strQuateFenVault = "";
                            string strRememberMe = "";
                            string strEditFolder = "";
                            string strPurgeOnLogout = "";
                            string strAuthLogin = "";

                            if (xDoc.SelectSingleNode("/quatefenconfig/defaultidentity") != null)
                            {
                                strDefaultIdentity = xDoc.SelectSingleNode("/quatefenconfig/defaultidentity").InnerText;
                            }

                            if (xDoc.SelectSingleNode("/quatefenconfig/deleteoriginalonsecure") != null)
                            {
                                strDeleteOriginalOnSecure = xDoc.SelectSingleNode("/quatefenconfig/deleteoriginalonsecure").InnerText;
                            }

                            if (xDoc.SelectSingleNode("/quatefenconfig/deletesecuredonrestore") != null)
                            {
                                strDeleteSecuredOnRestore = xDoc.SelectSingleNode("/quatefenconfig/deletesecuredonrestore").InnerText;
                            }

                            if (xDoc.SelectSingleNode("/quatefenconfig/showbaloontips") != null)
                            {
                                strShowBaloonTips = xDoc.SelectSingleNode("/quatefenconfig/showbaloontips").InnerText;
                            }

                            if (xDoc.SelectSingleNode("/quatefenconfig/quatefenvault") != null)
                            {
                                strQuateFenVault = xDoc.SelectSingleNode("/quatefenconfig/quatefenvault").InnerText;
                            }

                            if (xDoc.SelectSingleNode("/quatefenconfig/rememberme") != null)
                            {
                                strRememberMe = xDoc.SelectSingleNode("/quatefenconfig/rememberme").InnerText;
                            }

                            if (xDoc.SelectSingleNode("/quatefenconfig/editfolder") != null)
                            {
                                strEditFolder = xDoc.SelectSingleNode("/quatefenconfig/editfolder").InnerText;
                            }
                            if (xDoc.SelectSingleNode("/quatefenconfig/purgeonlogout") != null)
                            {
                                strPurgeOnLogout = xDoc.SelectSingleNode("/quatefenconfig/purgeonlogout").InnerText;
                            }
                            if (xDoc.SelectSingleNode("/quatefenconfig/auth_login") != null)
                            {
                                strAuthLogin = xDoc.SelectSingleNode("/quatefenconfig/auth_login").InnerText;
                            }
                         
                            //Now additional vaults
                            List<string> listVaults = new List<string>();
                            // Collects every direct child whose name starts with
                            // additional_vault_, in document order. The numeric suffix is not
                            // parsed, so additional_vault_2 placed before additional_vault_1 in
                            // the file comes first in the list, and an empty vault element adds an
                            // empty string.
                            XmlNode _rootNode = xDoc.DocumentElement;
                            for (int i = 0; i < _rootNode.ChildNodes.Count; i++)
                            {
                                XmlNode childNode = _rootNode.ChildNodes[i];
                                if (childNode.Name.StartsWith("additional_vault_"))
                                {
                                    listVaults.Add(childNode.InnerText);
                                }
                            }

                            // Presence alone is not enough: an empty quatefenloginid,
                            // quatefenpassword or quatefensharefolderroot element makes the method
                            // return null.
                            if (string.IsNullOrEmpty(strQuateFenloginid) == false &&
                                string.IsNullOrEmpty(strQuateFenpassword) == false &&
                                string.IsNullOrEmpty(strQuateFensharefolderroot) == false)
                            {
                                configurationDetails = new ConfigurationDetails();
                                configurationDetails.quatefenloginid = strQuateFenloginid;

                                string strDecrypted = "";
                                // The stored text is decrypted with the same constant that
                                // fnWriteConfigurationDetails encrypts with.
                                bool bRes = SymmIOS.Decrypt(strQuateFenpassword, Constants.IOSEXCHANGE, ref strDecrypted);
                                configurationDetails.quatefenpassword = strDecrypted;

                                configurationDetails.quatefensharefolderroot = strQuateFensharefolderroot;

                                // Each optional value replaces the constructor default only when
                                // non-empty, so missing flags stay true for the delete, tips and
                                // purge settings and false for rememberMe.
                                if (string.IsNullOrEmpty(strDefaultIdentity) == false)
                                {
                                    configurationDetails.defaultidentity = strDefaultIdentity;
                                }

                                if (string.IsNullOrEmpty(strDeleteOriginalOnSecure) == false)
                                {
                                    // Convert.ToBoolean accepts True or False in any case. A value
                                    // such as yes or 1 throws a FormatException, which the rethrow
                                    // below passes to the caller instead of returning null.
                                    configurationDetails.deleteOriginalOnSecure = Convert.ToBoolean(strDeleteOriginalOnSecure);
                                }

                                if (string.IsNullOrEmpty(strDeleteSecuredOnRestore) == false)
                                {
                                    configurationDetails.deleteSecuredOnRestore = Convert.ToBoolean(strDeleteSecuredOnRestore);
                                }

                                if (string.IsNullOrEmpty(strShowBaloonTips) == false)
                                {
                                    configurationDetails.showBaloonTips = Convert.ToBoolean(strShowBaloonTips);
                                }

                                if (string.IsNullOrEmpty(strQuateFenVault) == false)
                                {
                                    configurationDetails.quatefenvault = strQuateFenVault;
                                }

                                if (string.IsNullOrEmpty(strRememberMe) == false)
                                {
                                    configurationDetails.rememberMe = Convert.ToBoolean(strRememberMe);
                                }

                                if (string.IsNullOrEmpty(strEditFolder) == false)
                                {
                                    configurationDetails.editFolder = strEditFolder;
                                }
                                else
                                {
                                    // A missing or empty edit folder falls back to an Edit folder
                                    // under the application base path, so editFolder is never
                                    // empty in a loaded object.
                                    strEditFolder = Utility.fnGetAppBasePath() + "\\Edit";
                                    configurationDetails.editFolder = strEditFolder;
                                }
                                if (string.IsNullOrEmpty(strPurgeOnLogout) == false)
                                {
                                    configurationDetails.purgeOnLogout = Convert.ToBoolean(strPurgeOnLogout);
                                }
                                if (string.IsNullOrEmpty(strAuthLogin) == false)
                                {
                                    configurationDetails.authLoginID = strAuthLogin;
                                }
                                
                                if (listVaults.Count > 0)
            {
                // The list is replaced only when at least one vault element was found; otherwise
                // it keeps the empty list from the constructor.
                configurationDetails.lstAdditionalVaults.Clear();
                configurationDetails.lstAdditionalVaults.AddRange(listVaults);
            }
            }
        }
    }
}
            }
            catch (Exception)
            {
                throw;
            }
            return configurationDetails;
        }

        /// <summary>
        /// Returns false without touching the file when configuration is null; otherwise it
        /// replaces the whole file and returns true. Write and encryption errors propagate to the
        /// caller.
        /// </summary>
        public static bool fnWriteConfigurationDetails(ConfigurationDetails configuration, string strConfigurationFileName)
        {
            bool bRet = false;
            try
            {
                if (configuration != null)
                {


                    // No XML declaration is created, so the saved text starts directly with the
                    // quatefenconfig element.
                    XmlDocument xDoc = new XmlDocument();
                    
                    XmlElement xElement = xDoc.CreateElement("quatefenconfig");

                    string strQuateFenloginid = "";
                    // Null and empty both become an empty element, which the reader treats as
                    // missing; for the login and share root, that means the saved file would later
                    // read as unconfigured.
                    if (string.IsNullOrEmpty(configuration.quatefenloginid) == false)
                    {
                        strQuateFenloginid = configuration.quatefenloginid;
                    }
                    XmlElement xQuateFenloginidElement = xDoc.CreateElement("quatefenloginid");
                    xQuateFenloginidElement.InnerText = strQuateFenloginid;
                    xElement.AppendChild(xQuateFenloginidElement);

                    string strQuateFenpassword = "";
                    if (string.IsNullOrEmpty(configuration.quatefenpassword) == false)
                    {
                        strQuateFenpassword = configuration.quatefenpassword;
                    }
                    XmlElement xQuateFenpasswordElement = xDoc.CreateElement("quatefenpassword");
                    // The password is encrypted even when empty, and it is the only value stored
                    // encrypted.
                    string strEncrypted = SymmIOS.Encrypt(strQuateFenpassword, Constants.IOSEXCHANGE);
                    xQuateFenpasswordElement.InnerText = strEncrypted;
                    xElement.AppendChild(xQuateFenpasswordElement);

                    string strQuateFensharefolderroot = "";
                    if (string.IsNullOrEmpty(configuration.quatefensharefolderroot) == false)
                    {
                        strQuateFensharefolderroot = configuration.quatefensharefolderroot;
                    }
                    XmlElement xQuateFensharefolderrootElement = xDoc.CreateElement("quatefensharefolderroot");
                    xQuateFensharefolderrootElement.InnerText = strQuateFensharefolderroot;
                    xElement.AppendChild(xQuateFensharefolderrootElement);

                    string strDefaultIdentity = "";
                    if (string.IsNullOrEmpty(configuration.defaultidentity) == false)
                    {
                        strDefaultIdentity = configuration.defaultidentity;
                    }
                    XmlElement xDefaultidentityElement = xDoc.CreateElement("defaultidentity");
                    xDefaultidentityElement.InnerText = strDefaultIdentity;
                    xElement.AppendChild(xDefaultidentityElement);

                    XmlElement xDeleteOriginalOnSecureElement = xDoc.CreateElement("deleteoriginalonsecure");
                    // bool.ToString writes True or False, the forms that the reader's
                    // Convert.ToBoolean parses back.
                    xDeleteOriginalOnSecureElement.InnerText = configuration.deleteOriginalOnSecure.ToString();
                    xElement.AppendChild(xDeleteOriginalOnSecureElement);

                    XmlElement xDeleteSecuredOnRestoreElement = xDoc.CreateElement("deletesecuredonrestore");
                    xDeleteSecuredOnRestoreElement.InnerText = configuration.deleteSecuredOnRestore.ToString();
                    xElement.AppendChild(xDeleteSecuredOnRestoreElement);

                    XmlElement xShowBaloonTipsElement = xDoc.CreateElement("showbaloontips");
                    xShowBaloonTipsElement.InnerText = configuration.showBaloonTips.ToString();
                    xElement.AppendChild(xShowBaloonTipsElement);

                    XmlElement xQuateFenVaultElement = xDoc.CreateElement("quatefenvault");
                    xQuateFenVaultElement.InnerText = configuration.quatefenvault;
                    xElement.AppendChild(xQuateFenVaultElement);

                    XmlElement xRememberMeElement = xDoc.CreateElement("rememberme");
                    xRememberMeElement.InnerText = configuration.rememberMe.ToString();
                    xElement.AppendChild(xRememberMeElement);

                    XmlElement xShareEdit = xDoc.CreateElement("editfolder");
                    // An empty editfolder saved here comes back on reading as the default Edit
                    // path, not as empty.
                    xShareEdit.InnerText = configuration.editFolder;
                    xElement.AppendChild(xShareEdit);

                    XmlElement xPurgeonlogout = xDoc.CreateElement("purgeonlogout");
                    xPurgeonlogout.InnerText = configuration.purgeOnLogout.ToString();
                    xElement.AppendChild(xPurgeonlogout);

                    XmlElement xAuthloginID = xDoc.CreateElement("auth_login");
                    xAuthloginID.InnerText = configuration.authLoginID;
                    xElement.AppendChild(xAuthloginID);

                    //Writing vaults
                    for (int i = 0; i < configuration.lstAdditionalVaults.Count; i++)
                    {
                        // Numbering starts at 1: for a list holding X and Y, the elements are
                        // additional_vault_1 holding X and additional_vault_2 holding Y. The
                        // reader relies only on the prefix.
                        string strKey = "additional_vault_" + (i + 1).ToString();
                        XmlElement xVault = xDoc.CreateElement(strKey);
                        xVault.InnerText = configuration.lstAdditionalVaults[i];
                        xElement.AppendChild(xVault);  
                    }
                    // The root is attached to the document only after all of its children are
                    // built.
                    xDoc.AppendChild(xElement);

                    string strText = xDoc.OuterXml;
                    // This StreamWriter constructor creates the file or overwrites an existing
                    // one, writing UTF-8 without a byte order mark.
                    using (StreamWriter sw = new StreamWriter(strConfigurationFileName))
                    {
                        sw.Write(strText);
                    }

                    bRet = true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return bRet;
        }
    }
}
