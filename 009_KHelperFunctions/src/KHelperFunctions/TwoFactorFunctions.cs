/*
 * Manages per-login two-factor records. Each login has an encrypted XML file in a keys folder,
 * named `<login>_2fa.txt`, with a twofactorauthentication root and one deviceinfo element per
 * paired authenticator app or SMS phone. Every reader decrypts the file with SymmIOS.Decrypt under
 * Constants.IOSEXCHANGE, parses it and scans the deviceinfo entries by lid, which is compared
 * ignoring case. Writers save plain XML and then pass the file to KHelper.EncryptFileData, so that
 * pair of steps has to stay together for later reads to succeed. SMS pairing takes two calls over
 * a separate `<login>_2faMob.txt` file: the first stores a fresh random secret and texts its
 * current PIN, and the second checks the typed PIN against that secret and returns it. PINs are
 * computed and checked from the stored secrets by the Google.Authenticator TwoFactorAuthenticator.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Google.Authenticator;
using KSecure;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;


namespace KHelperFunctions
{
    /// <summary>
    /// Holds only static helpers and no instance state. Each method takes the keys folder and
    /// builds the file path itself, so calls share state only through the files on disk.
    /// </summary>
    [Serializable]
    public class TwoFactorFunctions
    {
        /// <summary>
        /// Decides whether a login passes the OTP step. It returns true when no 2fa file exists,
        /// when the file has no deviceinfo entries, when no entry carries this login in lid, or
        /// when any entry for this login accepts strOTP against its secret. It returns false and
        /// sets strError when the OTP is empty, when decryption fails, or when every entry for the
        /// login rejects the PIN. Example: two entries for "user1" where only the second secret
        /// matches; the first check fails, the second succeeds, the loop breaks and the result is
        /// true. Exceptions are logged and rethrown.
        /// </summary>
        public static bool fnValidDateOTP(string strKeysIndividualFolder,string strOTP, string strLoginID, out string strError)
        {
            var returnValue = false;
            strError = "";
            try
            {
                var tfa = new TwoFactorAuthenticator();
                // The login is used verbatim in the file name, as in most methods here.
                // fnRemoveDevicefor2FA trims it first, so a login with surrounding spaces maps to
                // a different file there.
                var NDPath = Path.Combine(strKeysIndividualFolder, strLoginID + "_2fa.txt");
                var bolOTPvalid = false;
                var bolFileExists = false;
                var bolloginidFound = false;

                // The emptiness test only matters when the file exists. A missing file returns
                // true whatever the OTP, and an empty OTP never reaches ValidateTwoFactorPIN.
                if (!string.IsNullOrEmpty(strOTP))
                    bolOTPvalid = true;
                if (File.Exists(NDPath))
                    bolFileExists = true;

                if (bolFileExists)
                {
                    if (bolOTPvalid)
                    {
                        var content = File.ReadAllText(NDPath);
                        string decrepted = string.Empty;
                        // On success the decrypted XML is placed in decrepted. On failure the path
                        // is logged and false is returned with a support message.
                        if (SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted))
                        {
                            var resultsdoc = new XmlDocument();
                            // This test is on the raw file text, not on decrepted. If the raw text
                            // is empty and decryption still reports success, the document stays
                            // empty, SelectNodes finds nothing and the method ends in the true
                            // branch below.
                            if (!string.IsNullOrEmpty(content))
                                resultsdoc.LoadXml(decrepted);

                            var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                            if (deviceInfoList.Count > 0)
                            {
                                for (int i = 0; i < deviceInfoList.Count; i++)
                                {
                                    XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                                    // Entries missing secret or lid are skipped entirely. They
                                    // count neither as a found login nor as a rejected PIN.
                                    if (signleDeviceInfo.SelectSingleNode("secret") != null &&
                                        signleDeviceInfo.SelectSingleNode("lid") != null)
                                    {
                                        var secret = signleDeviceInfo.SelectSingleNode("secret").InnerText;
                                        var ExistingLoginID = signleDeviceInfo.SelectSingleNode("lid").InnerText;
                                        // The ordinal compare ignores case, so "User1" in the file
                                        // matches "user1". Every entry for the login is tried in
                                        // turn, which lets one login hold several app and SMS
                                        // entries with different secrets.
                                        if (string.Compare(ExistingLoginID, strLoginID, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            bolloginidFound = true;
                                            // The library derives the time-based PIN from the
                                            // secret and compares it with strOTP within its time
                                            // tolerance. SMS entries are checked the same way,
                                            // because their PINs were produced by GetCurrentPIN
                                            // from the same stored secret.
                                            bool isValid = tfa.ValidateTwoFactorPIN(secret, strOTP);
                                            if (isValid)
                                            {
                                                returnValue = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // A file that holds only other logins' entries, or only entries
                                // without secret or lid, is treated like no pairing and passes.
                                if (!bolloginidFound)
                                {
                                    returnValue = true;
                                }

                                // This is reached only when at least one entry for the login
                                // existed and none of them accepted the PIN.
                                if (!returnValue)
                                {
                                    strError = "Invalid OTP";
                                }
                            }
                            else
                            {
                                // The file parsed but had no deviceinfo elements, for example
                                // after fnRemoveDevicefor2FA removed the last device. It passes as
                                // unpaired.
                                returnValue = true;
                            }
                        }
                        else
                        {
                            strError = "Please contact support, OTP checking failed";
                            KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(), null,
                            "OTP file decryption failed for:" + NDPath);
                        }
                    }
                    else
                    {
                        strError = "OTP Not Valid";
                    }
                }
                else
                {
                    //NDPath doesnt exist. So its the 1st time pairing.Return true.
                    returnValue = true;
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                // XML parse errors from a decrypted file that is not well formed end here. They
                // are logged and rethrown, so callers see the original exception.
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
                throw;
            }
        }

        /// <summary>
        /// Returns three strings in a fixed order. [0] is "True" or "False" for whether any entry
        /// has this lid. [1] is "True" or "False" for whether any such entry has twofatype "SMS".
        /// [2] is the devicename of the last matching SMS entry, or empty. Example: one APP entry
        /// and one SMS entry with devicename "5551234" give {"True","True","5551234"}. Exceptions
        /// are logged and swallowed, and a failed decryption simply leaves all three values at
        /// their defaults.
        /// </summary>
        public static List<string> fnCheckIfTheLoginIDHas2FAEnabled(string strKeysIndividualFolder, string strLoginID)
        {
            var result = new List<string>();

            bool strIsLoginIDfound = false;
            bool smsEnabled = false;
            string strSmsPaired = string.Empty;

            try
            {
                // The path is built exactly as in fnValidDateOTP, so both methods look at the same
                // file for a given login.
                var NDPath = Path.Combine(strKeysIndividualFolder, strLoginID + "_2fa.txt");
                if (File.Exists(NDPath))
                {
                    var content = File.ReadAllText(NDPath);
                    string decrepted = string.Empty;
                    if (SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted))
                    {
                        var resultsdoc = new XmlDocument();
                        resultsdoc.LoadXml(decrepted);

                        var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                        if (deviceInfoList.Count > 0)
                        {
                            for (int i = 0; i < deviceInfoList.Count; i++)
                            {
                                XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                                if (signleDeviceInfo.SelectSingleNode("lid") != null)
                                {
                                    var ExistingLoginID = signleDeviceInfo.SelectSingleNode("lid").InnerText;
                                    if (string.Compare(ExistingLoginID, strLoginID, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        // The twofatype compare is case-sensitive, so "sms" does
                                        // not count. An SMS entry without devicename throws into
                                        // the catch before strIsLoginIDfound is set for that
                                        // entry.
                                        if (signleDeviceInfo.SelectSingleNode("twofatype") != null && signleDeviceInfo.SelectSingleNode("twofatype").InnerText.Equals("SMS"))
                                        {
                                            smsEnabled = true;
                                            strSmsPaired = signleDeviceInfo.SelectSingleNode("devicename").InnerText;
                                        }
                                        // This is set for every entry with this lid, whatever its
                                        // type, so APP-only logins also report "True" at index 0.
                                        strIsLoginIDfound = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
            }
            // The adds sit outside the try, so the list always has three items, even after an
            // exception. bool.ToString yields the capitalized "True" and "False", so callers
            // comparing text must use that casing.
            result.Add(strIsLoginIDfound.ToString());
            result.Add(smsEnabled.ToString());
            result.Add(strSmsPaired);
            return result;
        }

        /// <summary>
        /// Returns true only when an entry for the login has twofatype "APP" and a deviceid equal
        /// to devidp. Entries with no twofatype element are not counted, although
        /// fnGetDevicesRegisteredForTwoFA reports such entries as APP. If decryption fails the
        /// result is false with an empty message; an exception puts its message into
        /// strErrorMessage and also gives false.
        /// </summary>
        public static bool fnCheckIfTheDeviceIsPaired(string strKeysIndividualFolder, string strLoginID, string devidp, out string strErrorMessage)
        {
            strErrorMessage = string.Empty;
            bool isDevicePaired = false;
            try
            {
                var NDPath = Path.Combine(strKeysIndividualFolder, strLoginID + "_2fa.txt");
                if (File.Exists(NDPath))
                {
                    var content = File.ReadAllText(NDPath);
                    string decrepted = string.Empty;
                    if (SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted))
                    {
                        var resultsdoc = new XmlDocument();
                        resultsdoc.LoadXml(decrepted);

                        var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                        if (deviceInfoList.Count > 0)
                        {
                            for (int i = 0; i < deviceInfoList.Count; i++)
                            {
                                XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                                if (signleDeviceInfo.SelectSingleNode("lid") != null)
                                {
                                    var ExistingLoginID = signleDeviceInfo.SelectSingleNode("lid").InnerText;
                                    if (string.Compare(ExistingLoginID, strLoginID, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        // The type must be exactly "APP", so SMS entries are
                                        // ignored here even when their deviceid matches.
                                        if (signleDeviceInfo.SelectSingleNode("twofatype") != null && signleDeviceInfo.SelectSingleNode("twofatype").InnerText.Equals("APP"))
                                        {
                                            if (signleDeviceInfo.SelectSingleNode("deviceid") != null)
                                            {
                                                var ExistingDeviceID = signleDeviceInfo.SelectSingleNode("deviceid").InnerText;
                                                // The deviceid compare is ordinal and case-sensitive
                                                // while the lid compare ignores case. For example, a
                                                // stored "D1" does not match "d1".
                                                if (ExistingDeviceID.Equals(devidp))
                                                {

                                                    isDevicePaired = true;
                                                    break;

                                                }
                                            }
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
                strErrorMessage = ex.Message;
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
            }
            return isDevicePaired;
        }

        /// <summary>
        /// Checks whether Phone is already registered for SMS under this login by comparing it with
        /// the devicename of each SMS entry. The match is exact and ordinal, so differently
        /// formatted numbers such as "+1 555" and "+1555" count as different. Errors are logged and
        /// give false.
        /// </summary>
        public static bool fnCheckIfTheMobileIsAlreadyPaired(string strKeysIndividualFolder, string strLoginID, string Phone)
        {
            bool returnValue = false;
            try
            {
                var NDPath = Path.Combine(strKeysIndividualFolder, strLoginID + "_2fa.txt");
                if (File.Exists(NDPath))
                {
                    var content = File.ReadAllText(NDPath);
                    string decrepted = string.Empty;
                    if (SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted))
                    {
                        var resultsdoc = new XmlDocument();
                        resultsdoc.LoadXml(decrepted);

                        var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                        if (deviceInfoList.Count > 0)
                        {
                            for (int i = 0; i < deviceInfoList.Count; i++)
                            {
                                XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                                if (signleDeviceInfo.SelectSingleNode("lid") != null)
                                {
                                    var ExistingLoginID = signleDeviceInfo.SelectSingleNode("lid").InnerText;
                                    if (string.Compare(ExistingLoginID, strLoginID, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (signleDeviceInfo.SelectSingleNode("twofatype") != null && signleDeviceInfo.SelectSingleNode("twofatype").InnerText.Equals("SMS"))
                                        {
                                            if (signleDeviceInfo.SelectSingleNode("devicename") != null)
                                            {
                                                // For SMS entries this method reads the number from
                                                // devicename, while
                                                // fnSendOTPforAuthenticationWhileLogin sends texts
                                                // to deviceid.
                                                var ExistingPhone = signleDeviceInfo.SelectSingleNode("devicename").InnerText;
                                                if (ExistingPhone.Equals(Phone))
                                                {
                                                    returnValue = true;
                                                    break;

                                                }
                                            }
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
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
            }
            return returnValue;
        }

        /// <summary>
        /// Removes the first deviceinfo whose deviceid and lid both match, ignoring case, then
        /// rewrites and re-encrypts the file. The result is true whenever the file existed and the
        /// rewrite succeeded, even if no entry matched. A missing file gives false with "not
        /// registered". Any exception gives false with "Unable to remove device", and decryption
        /// failures end up here too.
        /// </summary>
        public static bool fnRemoveDevicefor2FA(string strKeysIndividualFolder, string loginid, string deviceid,out string strError)
        {
            var bolReturn = false;
            strError = "";
            try
            {
                // Only the path uses the trimmed login. The lid comparison below uses loginid as
                // passed.
                var TwoFAPath = Path.Combine(strKeysIndividualFolder, loginid.Trim() + "_2fa.txt");

                if (File.Exists(TwoFAPath))
                {
                    var content = File.ReadAllText(TwoFAPath);
                    string decrepted = string.Empty;
                    // The return value is not checked. On failure decrepted stays empty, and
                    // LoadXml throws into the catch.
                    SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted);

                    new XmlDocument();
                    var resultsdoc = new XmlDocument();
                    resultsdoc.LoadXml(decrepted);

                    var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");

                    if (deviceInfoList.Count > 0)
                    {
                        for (int i = 0; i < deviceInfoList.Count; i++)
                        {
                            XmlNode signleDeviceInfo = deviceInfoList.Item(i);

                            // The indexer returns the first child element with that name, or null.
                            // Entries missing either child are skipped.
                            if (signleDeviceInfo["deviceid"] != null && signleDeviceInfo["lid"] != null)
                            {
                                var deviceid_existing = signleDeviceInfo["deviceid"].InnerText;
                                var loginid_existing = signleDeviceInfo["lid"].InnerText;

                                if (deviceid_existing.Equals(deviceid, StringComparison.OrdinalIgnoreCase)
                                    && loginid_existing.Equals(loginid, StringComparison.OrdinalIgnoreCase))
                                {
                                    XmlNode root =
                                    resultsdoc.SelectSingleNode("/twofactorauthentication");
                                    XmlNode newroot =
                                        resultsdoc.SelectSingleNode("/twofactorauthentication");
                                    // Removing a node during the loop is harmless here because the
                                    // loop breaks straight after. Any later duplicate entries for
                                    // the same device remain in the file.
                                    newroot.RemoveChild(signleDeviceInfo);
                                    resultsdoc.ReplaceChild(newroot, root);
                                    break;
                                }
                            }
                        }
                    }

                    //Save & Encrypt
                    resultsdoc.Save(TwoFAPath);
                    // The document is saved as plain XML first and encrypted afterwards. Every
                    // reader in this class decrypts before parsing, so this call must follow each
                    // Save.
                    KHelper.EncryptFileData(TwoFAPath);
                    bolReturn = true;
                }
                else
                {
                    //No Such User
                    strError = "This user is not registered for 2FA";
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to remove device";
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(), ex, "");
                return false;
            }
            return bolReturn;
        }

        /// <summary>
        /// Produces the secret used for SMS pairing as a 20-character string from
        /// KHelper.fnRandomString. Callers pass it to GetCurrentPIN and ValidateTwoFactorPIN. On an
        /// exception it logs under the "Manager" label and returns an empty string.
        /// </summary>
        public static string GenerateKey()
        {

            try
            {
                string strKey = string.Empty;
                strKey = KHelper.fnRandomString(20, true);
                return strKey;
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("Manager", "Application",
                     MethodInfo.GetCurrentMethod().ToString(), ex, "");
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes encryptedSecurityKey unchanged to `&lt;login&gt;_2fatemp.txt`, first creating the
        /// keys folder if needed. No encryption happens here, and an existing temp file is
        /// overwritten. The path goes back through TwoFAFilePath; on failure the result is false
        /// with a generic strError.
        /// </summary>
        public static bool fnGenerate2FAKey(string strKeysIndividualFolder, string strLoginID, string encryptedSecurityKey, out string TwoFAFilePath, out string strError)
        {
            TwoFAFilePath = "";
            strError = "";
            bool bolReturn = false;
            try
            {
                // The folder is logged before any file work, so a later failure in the log can be
                // tied to the folder that was used.
                KHelper.fnCaptureInfoToLogs("strKeysIndividualFolder: " + strKeysIndividualFolder, false);
                if (!Directory.Exists(strKeysIndividualFolder))
                {
                    Directory.CreateDirectory(strKeysIndividualFolder);
                }
                TwoFAFilePath = Path.Combine(strKeysIndividualFolder, strLoginID + "_2fatemp.txt");
                File.WriteAllText(TwoFAFilePath, encryptedSecurityKey);
                bolReturn = true;
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(), ex, "");
                strError = "Unable to generate 2FA";
            }
            return bolReturn;
        }

        /// <summary>
        /// Adds a deviceinfo entry with twofatype, lid, secret (taken from strQRdata), deviceid,
        /// devicename and service. A missing file gets a new file with one entry. An undecryptable
        /// file gives false. A file with entries rejects the call if the same lid and deviceid
        /// already exist, and otherwise appends. A file with no entries is rebuilt if its raw text
        /// is empty, and otherwise the entry is appended under the existing root. Readers look for
        /// twofatype "SMS", so SMS pairings must pass that exact text instead of the default "APP".
        /// Exceptions are logged and rethrown.
        /// </summary>
        public static bool fnPairDevice(string strKeysIndividualFolder, string strLoginID, string deviceId, string deviceName, string strQRdata, string strService, out string strError, string TwoFAtype = "APP")
        {
            var bolReturn = false;
            strError = "";

            try
            {
                var TwoFAPath = Path.Combine(strKeysIndividualFolder, strLoginID + "_2fa.txt");


                if (File.Exists(TwoFAPath))
                {
                    //Existing File. Get The Content
                    var content = File.ReadAllText(TwoFAPath);
                    string decrepted = string.Empty;
                    // An undecryptable file is left untouched and the method returns false. It is
                    // not replaced by a fresh one.
                    if (!SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted))
                    {
                        strError = "Unable to pair device";
                        KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application",
                     MethodInfo.GetCurrentMethod().ToString(), null,
                     "Unable to decrypt the 2FA file");
                    }
                    else
                    {
                        var resultsdoc = new XmlDocument();
                        // This is the same raw-text emptiness test as in fnValidDateOTP; an empty
                        // file leaves the document unloaded for the branch at the bottom.
                        if (!string.IsNullOrEmpty(content))
                            resultsdoc.LoadXml(decrepted);

                        var alreadyPaired = false;

                        var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                        if (deviceInfoList.Count > 0)
                        {
                            for (int i = 0; i < deviceInfoList.Count; i++)
                            {
                                XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                                if (signleDeviceInfo.SelectSingleNode("deviceid") != null && signleDeviceInfo.SelectSingleNode("lid") != null)
                                {
                                    var ExistingDeviceID = signleDeviceInfo.SelectSingleNode("deviceid").InnerText;
                                    var ExistingLoginID = signleDeviceInfo.SelectSingleNode("lid").InnerText;
                                    // The duplicate check ignores twofatype. Example: for a stored
                                    // entry "User1"/"D1", pairing "user1"/"D1" is rejected, but
                                    // "user1"/"d1" is appended as a second entry because deviceid
                                    // is case-sensitive.
                                    if ((string.Compare(ExistingLoginID, strLoginID, StringComparison.OrdinalIgnoreCase) == 0) && ExistingDeviceID.Equals(deviceId))
                                    {
                                        alreadyPaired = true;
                                        break;
                                    }
                                }
                            }

                            if (alreadyPaired)
                            {
                                // The result stays false and the file is not rewritten.
                                strError = "Device Already Paired. If you have deleted the pairing from device, Please delete paring from the web also and pair it again.";
                            }
                            else
                            {
                                // This element order differs from the fresh-file branches, where
                                // service comes before secret. It does not matter, because every
                                // reader selects children by name.
                                XmlNode rootElement = resultsdoc.CreateNode(XmlNodeType.Element, "deviceinfo", "");

                                XmlNode secretElement = resultsdoc.CreateNode(XmlNodeType.Element, "secret", "");
                                secretElement.InnerText = strQRdata;

                                XmlNode deviceidElement = resultsdoc.CreateNode(XmlNodeType.Element, "deviceid", "");
                                deviceidElement.InnerText = deviceId;

                                XmlNode devicenameElement = resultsdoc.CreateNode(XmlNodeType.Element, "devicename", "");
                                devicenameElement.InnerText = deviceName;

                                XmlNode serviceElement = resultsdoc.CreateNode(XmlNodeType.Element, "service", "");
                                serviceElement.InnerText = strService;

                                XmlNode loginidElement = resultsdoc.CreateNode(XmlNodeType.Element, "lid", "");
                                loginidElement.InnerText = strLoginID;

                                XmlNode twofactypeElement = resultsdoc.CreateNode(XmlNodeType.Element, "twofatype", "");
                                twofactypeElement.InnerText = TwoFAtype;

                                rootElement.AppendChild(twofactypeElement);
                                rootElement.AppendChild(loginidElement);
                                rootElement.AppendChild(secretElement);
                                rootElement.AppendChild(deviceidElement);
                                rootElement.AppendChild(devicenameElement);
                                rootElement.AppendChild(serviceElement);

                                XmlNode root =
                                resultsdoc.SelectSingleNode("/twofactorauthentication");
                                XmlNode newroot =
                                    resultsdoc.SelectSingleNode("/twofactorauthentication");
                                // The new entry becomes the last child of the root. If the
                                // decrypted document has no twofactorauthentication root,
                                // SelectSingleNode returns null and this throws into the catch.
                                newroot.AppendChild(rootElement);
                                resultsdoc.ReplaceChild(newroot, root);

                                //Save & Encrypt
                                resultsdoc.Save(TwoFAPath);
                                // The file is encrypted straight after Save so that the next read
                                // through SymmIOS.Decrypt succeeds.
                                KHelper.EncryptFileData(TwoFAPath);
                                bolReturn = true;
                            }
                        }
                        else if (string.IsNullOrEmpty(content))
                        {
                            KParameterXmlGenerator objNodeData = new KParameterXmlGenerator();
                            objNodeData.fnAddParameter("twofatype", TwoFAtype, true);
                            objNodeData.fnAddParameter("lid", strLoginID, true);
                            objNodeData.fnAddParameter("service", strService, true);
                            objNodeData.fnAddParameter("secret", strQRdata, true);
                            objNodeData.fnAddParameter("deviceid", deviceId, true);
                            objNodeData.fnAddParameter("devicename", deviceName, true);
                            // String concatenation gives the same root and deviceinfo shape that
                            // readers select with /twofactorauthentication/deviceinfo.
                            var ToFAContent = "<twofactorauthentication><deviceinfo>" + objNodeData.fnGetXml(string.Empty, false) + "</deviceinfo></twofactorauthentication>";
                            File.WriteAllText(TwoFAPath, ToFAContent);
                            KHelper.EncryptFileData(TwoFAPath);
                            bolReturn = true;
                        }
                        else
                        {
                            // The document has a root but no deviceinfo, for example after the
                            // last device was removed. The existing root is kept and the entry is
                            // appended to it.
                            XmlNode rootElement = resultsdoc.CreateNode(XmlNodeType.Element, "deviceinfo", "");

                            XmlNode secretElement = resultsdoc.CreateNode(XmlNodeType.Element, "secret", "");
                            secretElement.InnerText = strQRdata;

                            XmlNode deviceidElement = resultsdoc.CreateNode(XmlNodeType.Element, "deviceid", "");
                            deviceidElement.InnerText = deviceId;

                            XmlNode devicenameElement = resultsdoc.CreateNode(XmlNodeType.Element, "devicename", "");
                            devicenameElement.InnerText = deviceName;

                            XmlNode serviceElement = resultsdoc.CreateNode(XmlNodeType.Element, "service", "");
                            serviceElement.InnerText = strService;

                            XmlNode loginidElement = resultsdoc.CreateNode(XmlNodeType.Element, "lid", "");
                            loginidElement.InnerText = strLoginID;

                            XmlNode twofactypeElement = resultsdoc.CreateNode(XmlNodeType.Element, "twofatype", "");
                            twofactypeElement.InnerText = TwoFAtype;

                            rootElement.AppendChild(twofactypeElement);
                            rootElement.AppendChild(loginidElement);
                            rootElement.AppendChild(secretElement);
                            rootElement.AppendChild(deviceidElement);
                            rootElement.AppendChild(devicenameElement);
                            rootElement.AppendChild(serviceElement);

                            XmlNode root =
                            resultsdoc.SelectSingleNode("/twofactorauthentication");
                            XmlNode newroot =
                                resultsdoc.SelectSingleNode("/twofactorauthentication");
                            newroot.AppendChild(rootElement);
                            resultsdoc.ReplaceChild(newroot, root);

                            //Save & Encrypt
                            resultsdoc.Save(TwoFAPath);
                            KHelper.EncryptFileData(TwoFAPath);
                            bolReturn = true;
                        }
                    }

                }
                else
                {
                    //No Existing File. New Pairing

                    KParameterXmlGenerator objNodeData = new KParameterXmlGenerator();
                    // This is the first pairing for the login: a file with a single entry is
                    // written and then encrypted.
                    objNodeData.fnAddParameter("twofatype", TwoFAtype, true);
                    objNodeData.fnAddParameter("lid", strLoginID, true);
                    objNodeData.fnAddParameter("service", strService, true);
                    objNodeData.fnAddParameter("secret", strQRdata, true);
                    objNodeData.fnAddParameter("deviceid", deviceId, true);
                    objNodeData.fnAddParameter("devicename", deviceName, true);
                    var ToFAContent = "<twofactorauthentication><deviceinfo>" + objNodeData.fnGetXml(string.Empty, false) + "</deviceinfo></twofactorauthentication>";
                    File.WriteAllText(TwoFAPath, ToFAContent);
                    KHelper.EncryptFileData(TwoFAPath);
                    bolReturn = true;
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(), ex, "");
                throw;
            }
            return bolReturn;
        }

        /// <summary>
        /// Lists every entry whose lid matches, in file order, as deviceinfo objects. A missing
        /// file gives an empty list, and strError is never set on the paths shown. Matching entries
        /// must have devicename and deviceid, or the indexer's null throws, and the exception is
        /// logged and rethrown.
        /// </summary>
        public static List<deviceinfo> fnGetDevicesRegisteredForTwoFA(string strIndividualFolderPath, string strLoginID, out string strError)
        {
            var listDevices = new List<deviceinfo>();
            strError = string.Empty;
            try
            {
                var NDPath = Path.Combine(strIndividualFolderPath, strLoginID + "_2fa.txt");
                if (File.Exists(NDPath))
                {
                    var content = File.ReadAllText(NDPath);
                    string decrepted = string.Empty;
                    // The decryption result is ignored; on failure the empty text makes LoadXml
                    // throw into the catch.
                    SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted);

                    var resultsdoc = new XmlDocument();
                    resultsdoc.LoadXml(decrepted);

                    var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                    if (deviceInfoList.Count > 0)
                    {
                        for (int i = 0; i < deviceInfoList.Count; i++)
                        {
                            XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                            if (signleDeviceInfo.SelectSingleNode("lid") != null)
                            {
                                var ExistingLoginID = signleDeviceInfo.SelectSingleNode("lid").InnerText;
                                if (string.Compare(ExistingLoginID, strLoginID, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    var objDeviceInfo = new deviceinfo();
                                    var deviceName = signleDeviceInfo["devicename"].InnerText;
                                    var deviceid = signleDeviceInfo["deviceid"].InnerText;
                                    if (signleDeviceInfo["twofatype"] != null)
                                    {
                                        var twofatype = signleDeviceInfo["twofatype"].InnerText;
                                        objDeviceInfo.twofatype = twofatype;
                                    }
                                    else
                                    {
                                        // An entry without a twofatype element is reported as an
                                        // app pairing, which is the same value fnPairDevice uses
                                        // as its default.
                                        objDeviceInfo.twofatype = "APP";
                                    }
                                    objDeviceInfo.deviceId = deviceid;
                                    objDeviceInfo.deviceName = deviceName;

                                    listDevices.Add(objDeviceInfo);

                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
                throw;
            }
            return listDevices;
        }

        /// <summary>
        /// This is step one of SMS pairing. It creates a new secret and writes lid, phone and
        /// secret to `&lt;login&gt;_2faMob.txt`, overwriting any earlier attempt. Once the secret
        /// is replaced, a PIN texted earlier no longer validates. The file is encrypted, the
        /// current PIN is computed and then texted. The result is the SMS send result, and the file
        /// stays written even if sending fails.
        /// </summary>
        public static bool fnSendOTPfor2FAPairing(string strKeysIndividualFolder, string loginid, string phone, out string strError)
        {
            bool bolReturn = false;
            strError = string.Empty;
            try
            {
                var calculatedSecret = GenerateKey();

                // The pending pairing lives outside the main _2fa.txt, so it does not affect
                // fnValidDateOTP or the device lists until fnPairDevice records it.
                var tempTwofaFile = Path.Combine(strKeysIndividualFolder, loginid + "_2faMob.txt");
                var objNodeData = new KParameterXmlGenerator();
                objNodeData.fnAddParameter("lid", loginid, true);
                objNodeData.fnAddParameter("phone", phone, true);
                objNodeData.fnAddParameter("secret", calculatedSecret, true);// randomly generated key

                var ToFAContent = "<twofactorauthenticationsms>" + objNodeData.fnGetXml(string.Empty, false) + "</twofactorauthenticationsms>";
                File.WriteAllText(tempTwofaFile, ToFAContent);
                KHelper.EncryptFileData(tempTwofaFile);


                // now send OTP to the Phone.

                var tfa = new TwoFactorAuthenticator();

                // GetCurrentPIN derives the time-based PIN from the secret and the current clock.
                // fnValidateOTPfor2FAPairing checks against the same stored secret, so the file
                // write above must finish before the text goes out.
                var pin = tfa.GetCurrentPIN(calculatedSecret);
                // The validity period in this text is not enforced here. Acceptance depends on the
                // tolerance of ValidateTwoFactorPIN.
                var strMessage = "OTP for device pairing is " + pin + ". This OTP is valid for 5 minutes. OTP is confidential. Please do not share it with anyone.";
                KHelper.fnCaptureInfoToLogs("Sending device pairing OTP message to " + phone, false);
                bolReturn = SendSMS.sendSMS_for2FA(phone, strMessage);
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
                throw;
            }
            return bolReturn;
        }

        /// <summary>
        /// Texts a login PIN for every entry that has a lid and twofatype "SMS", using the secret
        /// of that entry and sending to the number in its deviceid. The filter checks that lid
        /// exists but does not compare it with loginid. The result comes from the last send, or is
        /// false when the file is missing or holds no SMS entries. An SMS entry without secret or
        /// deviceid throws, and the exception is logged and rethrown.
        /// </summary>
        public static bool fnSendOTPforAuthenticationWhileLogin(string strKeysIndividualFolder, string loginid, out string strError)
        {
            bool bolReturn = false;
            strError = string.Empty;
            try
            {
                var FileName = Path.Combine(strKeysIndividualFolder, loginid + "_2fa.txt");
                if (File.Exists(FileName))
                {
                    var content = File.ReadAllText(FileName);
                    string decrepted = string.Empty;
                    // The decryption result is not checked; a failure leaves empty text and
                    // LoadXml throws into the catch.
                    SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted);

                    var resultsdoc = new XmlDocument();
                    resultsdoc.LoadXml(decrepted);

                    var deviceInfoList = resultsdoc.SelectNodes("/twofactorauthentication/deviceinfo");
                    if (deviceInfoList.Count > 0)
                    {
                        for (int i = 0; i < deviceInfoList.Count; i++)
                        {
                            XmlNode signleDeviceInfo = deviceInfoList.Item(i);
                            if (signleDeviceInfo.SelectSingleNode("lid") != null && signleDeviceInfo.SelectSingleNode("twofatype") != null && signleDeviceInfo.SelectSingleNode("twofatype").InnerText.Equals("SMS"))
                            {

                                var calculatedSecret = signleDeviceInfo.SelectSingleNode("secret").InnerText;
                                // For SMS entries, deviceid holds the phone number that receives
                                // the text.
                                var phone = signleDeviceInfo.SelectSingleNode("deviceid").InnerText;


                                // now send OTP to the Phone.

                                var tfa = new TwoFactorAuthenticator();

                                // The PIN comes from the entry's own secret, which is also what
                                // fnValidDateOTP later checks the typed OTP against.
                                var pin = tfa.GetCurrentPIN(calculatedSecret);
                                var strMessage = "OTP for Quatefen Manager Login is " + pin + ". This OTP is valid for 5 minutes. OTP is confidential. Please do not share it with anyone.";
                                // Each SMS entry overwrites bolReturn, so an earlier failed send
                                // can be hidden by a later successful one.
                                bolReturn = SendSMS.sendSMS_for2FA(phone, strMessage);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
                throw;
            }
            return bolReturn;
        }

        /// <summary>
        /// This is step two of SMS pairing. It reads `&lt;login&gt;_2faMob.txt`, checks OTP against
        /// the stored secret and, on success, passes the secret out for the caller to keep. A
        /// missing file makes ReadAllText throw, which is logged and rethrown. A failed decryption
        /// or a wrong PIN gives false with "Invalid OTP". The pending file is not deleted here; the
        /// next fnSendOTPfor2FAPairing replaces it.
        /// </summary>
        public static bool fnValidateOTPfor2FAPairing(string strKeysIndividualFolder, string loginid, string OTP, out string strError, out string secret)
        {
            bool bolReturn = false;
            strError = string.Empty;
            secret = string.Empty;
            try
            {
                var CalculatedSecret = GenerateKey();

                var TwoFASMSFile = Path.Combine(strKeysIndividualFolder, loginid + "_2faMob.txt");

                var content = File.ReadAllText(TwoFASMSFile);
                string decrepted = string.Empty;
                if (SymmIOS.Decrypt(content, Constants.IOSEXCHANGE, ref decrepted))
                {

                    var resultsdoc = new XmlDocument();
                    resultsdoc.LoadXml(decrepted);

                    if (resultsdoc.SelectNodes("/twofactorauthenticationsms/secret") != null)
                    {
                        var secretexisiting = resultsdoc.SelectSingleNode("/twofactorauthenticationsms/secret").InnerText;

                        var tfa = new TwoFactorAuthenticator();

                        // The PIN is accepted only while the stored secret and the time window of
                        // the library agree. A new pairing request in between replaces the secret
                        // and makes an older PIN fail.
                        bool isValid = tfa.ValidateTwoFactorPIN(secretexisiting, OTP);
                        if (isValid)
                        {
                            bolReturn = true;
                            // The secret is returned only on success; otherwise it stays empty.
                            secret = secretexisiting;
                        }
                        else strError = "Invalid OTP";
                    }
                    else strError = "Invalid OTP";

                }
                else strError = "Invalid OTP";

            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("TwoFactorFunctions", "Application", MethodInfo.GetCurrentMethod().ToString(),
                ex, "");
                throw;
            }
            return bolReturn;
        }
    }

    /// <summary>
    /// Plain data carrier filled by fnGetDevicesRegisteredForTwoFA, one object per matching
    /// deviceinfo entry. For SMS entries deviceId holds the phone number, and twofatype is "APP"
    /// when the stored entry has no type.
    /// </summary>
    [Serializable]
    public class deviceinfo
    {
        public string deviceName { get; set; }
        public string deviceId { get; set; }
        public string twofatype { get; set; }
    }
}
