/*
 * Builds, reads and updates GXK distribution-key files, in which a decryption key string is
 * secured for a set of email identities, each with a public key and an owner flag. Both creation
 * paths end in fnCreateGXKForKey. One path starts from a plain identity list; the other starts
 * from key files encrypted with the admin password. fnCreateGXKForKey hands the users, one
 * document entry and the key bytes to GXKFile and writes the output. Reading calls fnLoadGXK and
 * then fnRestoreToBuffer with an identity's private key. Updates reload each existing GXK, back it
 * up, let GXKFile write a .gxk.new file and swap that into place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using GXK;
using KSecure;

namespace GXKHandler
{
    // This class is supposed to work on all activities for a Quatefen secured document
    public class KAdminGXKManager
    {
        #region Generate New GXK

        public static bool fnCreateGXKForKeyWithIdentitiesInStringList(string strDecryptionKey,
                                                                        string strAdminEmailAddress,
                                                                        List<ServiceAccountDetails> lstSharedIdentities,
                                                                        string strKeysCorporateAdminFolder,
                                                                        out string strError)
        {
            bool bRet = true;
            try
            {
                List<string> lstDecryptionKeyPath = new List<string>();
                lstDecryptionKeyPath.Add(strDecryptionKey);

                strError = "";

                List<ServiceAccountDetails> lstUniqueIdenties = new List<ServiceAccountDetails>();
                // create the quatefen users for those identities provided
                foreach (ServiceAccountDetails adtls in lstSharedIdentities)
                {
                    ServiceAccountDetails quatefenUser = new ServiceAccountDetails();
                    quatefenUser.Owner = false;
                    quatefenUser.strEmail = adtls.strEmail;
                    quatefenUser.strPublicKey = adtls.strPublicKey;
                    if (adtls.strEmail.Equals(strAdminEmailAddress, StringComparison.CurrentCultureIgnoreCase))
                    {
                        quatefenUser.Owner = true;
                    }
                    bool bFound = false;
                    for (int i = 0; i < lstUniqueIdenties.Count; i++)
                    {
                        if (lstUniqueIdenties[i].strEmail.Equals(quatefenUser.strEmail, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (!bFound)
                    {
                        lstUniqueIdenties.Add(quatefenUser);
                    }
                }

                // The admin email is also passed as the identity name, so the document entry
                // inside the GXK is named <admin email>.gxk as well.
                bRet = fnCreateGXKForKey(strDecryptionKey, strAdminEmailAddress, lstUniqueIdenties, Path.Combine(strKeysCorporateAdminFolder, strAdminEmailAddress + ".gxk"), out strError);
            }
            catch (Exception ex)
            {
                // Errors caught here carry the method signature from reflection followed by the
                // exception message, the same pattern every catch in this class uses.
                strError = "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message;
                bRet = false;
            }
            return bRet;
        }

        // This function is supposed to generate the GXK for the key that is used to secure the Decryption Key file
        public static bool fnGenerateGXKForAdminKey(List<string> lstDecryptionKeyFileName,
                                                                        string strAdminPasswordE,
                                                                        string strAdminEmailAddressE,
                                                                        string strAdminPublicKeyE, 
                                                                        string strKeysCorporateAdminFolder,
                                                                        out List<string> lstFilesThatNeedRegeneration,
                                                                        out string strError)
        {
            // Starts true, so an empty list, or a list whose files are all missing from the
            // folder, returns success with nothing written. Missing files are skipped without any
            // message.
            bool bStatusSuccess = true;
            strError = "";
            // Names whose key file could not be decrypted, or decrypted to an empty string, are
            // added here after that file is deleted, and the loop carries on. The caller can
            // therefore get true with this list filled and must check it.
            lstFilesThatNeedRegeneration = new List<string>();

            try
            {
                string strAdminPassword = "";
                // The admin password, email and public key all arrive encrypted with the
                // IOSEXCHANGE constant; the email and public key Decrypt return values are not
                // checked, so a failed decrypt leaves the empty string in place.
                if (!SymmIOS.Decrypt(strAdminPasswordE, Constants.IOSEXCHANGE, ref strAdminPassword) || string.IsNullOrEmpty(strAdminPassword))
                {
                    strError = "Cannot decrypt the admin password";
                    return false;
                }
                string strAdminEmailAddress = "";
                SymmIOS.Decrypt(strAdminEmailAddressE, Constants.IOSEXCHANGE, ref strAdminEmailAddress);
                string strAdminPublicKey = "";
                SymmIOS.Decrypt(strAdminPublicKeyE, Constants.IOSEXCHANGE, ref strAdminPublicKey);


                // Each entry is a file name inside the admin folder. For "corp.txt" the encrypted
                // key is read from <folder>/corp.txt and the GXK is written to <folder>/corp.gxk,
                // since Replace strips every ".txt" in the name.
                for (int i = 0; i < lstDecryptionKeyFileName.Count; i++)
                {
                    string decFile = lstDecryptionKeyFileName[i];
                    string decFileName = decFile.Replace(".txt", "");

                    // This is the path of the encrypted key file that is read and, when its
                    // contents cannot be decrypted, deleted. The GXK itself goes to strGXKPath
                    // below.
                    string strPathToWriteTheGXK = Path.Combine(strKeysCorporateAdminFolder, decFile);

                    if (File.Exists(strPathToWriteTheGXK))
                    {
                        string strEncDecKeyData = "";
                        using (StreamReader sr = new StreamReader(strPathToWriteTheGXK))
                        {
                            strEncDecKeyData = sr.ReadToEnd();
                        }
                        if (!string.IsNullOrEmpty(strEncDecKeyData))
                        {
                            string decKeyText = "";
                            // The file text is decrypted with the admin password. A failed decrypt
                            // and an empty result are handled alike: the file is deleted and
                            // listed for regeneration instead of the loop stopping.
                            if (Symm.Decrypt(strEncDecKeyData, strAdminPassword, ref decKeyText))
                            {
                                if (!string.IsNullOrEmpty(decKeyText))
                                {
                                    // Generate a quatefen
                                    List<ServiceAccountDetails> lstAccountDetails = new List<ServiceAccountDetails>();
                                    
                                    // The account list was just created and is empty, so the
                                    // search below finds nothing and the GXK gets the admin, with
                                    // the decrypted email and public key, as its single owner.
                                    ServiceAccountDetails accDetails = new ServiceAccountDetails();
                                    accDetails.Owner = true;
                                    accDetails.strEmail = strAdminEmailAddress;
                                    accDetails.strPublicKey = strAdminPublicKey;

                                    bool bFound = false;
                                    for (int j = 0; j < lstAccountDetails.Count; j++)
                                    {
                                        if (lstAccountDetails[j].strEmail.Equals(strAdminEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            lstAccountDetails[j].Owner = true;
                                            bFound = true;
                                            break;
                                        }
                                    }
                                    if (!bFound)
                                    {
                                        lstAccountDetails.Add(accDetails);
                                    }
                                    string strGXKPath = Path.Combine(strKeysCorporateAdminFolder, decFileName + ".gxk");
                                    // The file name without .txt becomes the identity, so the
                                    // document inside is named e.g. corp.gxk. The first failure
                                    // stops the loop, and GXKs already written for earlier files
                                    // stay in place.
                                    if (fnCreateGXKForKey(decKeyText, decFileName, lstAccountDetails, strGXKPath, out strError))
                                    {
                                        strError = "";
                                        bStatusSuccess = true;
                                    }
                                    else
                                    {
                                        strError = "Cannot generate GXK for : " + decFile + " " + strError;
                                        bStatusSuccess = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Delete the keyfile since there is a potential tampering of data
                                    File.Delete(strPathToWriteTheGXK);
                                    lstFilesThatNeedRegeneration.Add(decFile);
                                }
                            }
                            else
                            {
                                // Delete the keyfile since there is a potential tampering of data
                                File.Delete(strPathToWriteTheGXK);
                                lstFilesThatNeedRegeneration.Add(decFile);
                            }
                        }
                        else
                        {
                            // An empty key file ends the loop with an error, unlike an
                            // undecryptable one, which is deleted and skipped.
                            strError = "Cannot read key data from: " + decFile;
                            bStatusSuccess = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strError = "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message;
                bStatusSuccess = false;
            }
            return bStatusSuccess;
        }

        // Generate a collection Quatefen based on the decryption key and path to write
        // all the emails will be assigned the decryption key.
        public static bool fnCreateGXKForKey(string strDecryptionKeyData,
                                              string strIdentityEmailAddress,
                                              List<ServiceAccountDetails> lstSharedIdentities,
                                              string strPathToWriteTheGXK,
                                              out string strError)
        {
            bool bRet = false;
            strError = "";
            try
            {
                // Each identity becomes a QuatefenUser with its email, public key and Owner flag,
                // in list order. No deduplication happens here; both callers in this class pass
                // lists already reduced to unique emails.
                GXKFile gxkFile = new GXKFile();
                for (int i = 0; i < lstSharedIdentities.Count; i++)
                {
                    ServiceAccountDetails quatefenUser = lstSharedIdentities[i];
                    QuatefenUser gxkUser = new QuatefenUser();
                    gxkUser.EmailId = quatefenUser.strEmail;
                    gxkUser.AsymmKey = quatefenUser.strPublicKey;
                    gxkUser.Owner = quatefenUser.Owner;
                    if (gxkUser != null)
                    {
                        gxkFile.fnAddUser(gxkUser);
                    }
                }

                // One document entry of type DISTRIBUTIONKEY is added, named after the identity
                // argument plus .gxk, independent of the file name in the output path.
                GXK.SecuredDocument secDocument = new GXK.SecuredDocument();
                secDocument.Name = strIdentityEmailAddress + ".gxk";
                secDocument.Type = GXK.GXKFILETYPE.DISTRIBUTIONKEY;
                gxkFile.fnAddDocument(secDocument);
                // The key string goes in as UTF-8 bytes, which fnReadDecryptionKeyFromGXK decodes
                // back with the same encoding.
                gxkFile.InputData = Encoding.UTF8.GetBytes(strDecryptionKeyData);

                // Only an IOS_OK result writes anything. On any other code the existing file at
                // the path is left untouched and GXKFile's error text is returned.
                int nRetVal = gxkFile.fnSecureBuffer();
                if (nRetVal == (int)Constants.IOSErrorCodeEnum.IOS_OK)
                {
                    // An existing GXK at the output path is replaced by the new output.
                    if (File.Exists(strPathToWriteTheGXK))
                    {
                        File.Delete(strPathToWriteTheGXK);
                    }
                    File.WriteAllBytes(strPathToWriteTheGXK, gxkFile.OutputData);
                    bRet = true;
                }
                else
                {
                    strError = gxkFile.Error;
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                strError = "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message;
                bRet = false;
            }
            return bRet;
        }
        #endregion Generate New GXK

        #region Read Decryption Key Data

        /// <summary>
        /// Loads the GXK at the path, restores its secured buffer for strEmailId using that
        /// identity's private key, and returns the content as a UTF-8 string. Load failures,
        /// restore failures and exceptions all return an empty string with strError set from
        /// GXKFile or the exception.
        /// </summary>
        public static string fnReadDecryptionKeyFromGXK(string strDecryptionKeyPath,
                                                                        string strPrivateKeyToUseToRead,
                                                                        string strEmailId, out string strError)
        {
            String strRetVal = "";
            strError = "";
            try
            {
                GXKFile gxkFile = new GXKFile();
                int nResWorked = gxkFile.fnLoadGXK(strDecryptionKeyPath);
                if(nResWorked == (int)Constants.IOSErrorCodeEnum.IOS_OK)
                {
                    // The two steps must run in this order: the buffer can only be restored for
                    // this email after the file has loaded.
                    nResWorked = gxkFile.fnRestoreToBuffer(strEmailId, strPrivateKeyToUseToRead);
                    if (nResWorked == (int)Constants.IOSErrorCodeEnum.IOS_OK)
                    {
                        strRetVal = Encoding.UTF8.GetString(gxkFile.OutputData);
                    }
                    else
                    {
                        strRetVal = "";
                        strError = gxkFile.Error;
                    }
                }
                else
                {
                    strError = gxkFile.Error;
                }
            }
            catch (Exception ex)
            {
                strError = "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message;
            }
            return strRetVal;
        }
        #endregion Read Decryption Key Data
        #region Update GXK for Identities

        private bool fnAddNewSharedIdentityToGXKFile(string strDecryptionKeyPathName,
                                                    string strPrivateKeyToUseToRead,
                                                    List<string> lstSharedIdentitiesToAdd,
                                                    out string strError)
        {
            bool bRet = false;
            strError = "";
            return bRet;
        }

        private bool fnRemoveExistingSharedIdentityFromGXKFile(string strDecryptionKeyPathName,
                                                            string strPrivateKeyToUseToRead,
                                                            string strEmailAddressToRemove,
                                                            out string strError)
        {
            bool bRet = false;
            strError = "";
            return bRet;
        }

        /// <summary>
        /// Returns true as soon as fnIsValidUser accepts any address in the list for the loaded
        /// GXK. It returns false for an empty list, when no address matches, or on an exception.
        /// </summary>
        public static bool fnCheckIfEmailHasAccessToGXK(string strFullPath, List<string> lstAccessEmailAddresses, out string strError)
        {
            bool bFound = false;
            strError = "";
            try
            {
                GXKFile gxkFile = new GXKFile();
                gxkFile.fnLoadGXK(strFullPath);

                foreach (string strAccessEmailAddress in lstAccessEmailAddresses)
                {
                    bFound = gxkFile.fnIsValidUser(strAccessEmailAddress);
                    if (bFound)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                strError = "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message;
                bFound = false;
            }

            return bFound;
        }

        /// <summary>
        /// For each named key file, updates the matching GXK through GXKFile.fnUpdateUsers with the
        /// admin private key. When bAdd is true it passes the service account as a new non-owner
        /// user. When bAdd is false it passes no users and puts the service account's email in the
        /// encKey argument instead. The loop does not stop when one file fails.
        /// </summary>
        public static bool fnUpdateServiceAccountStatus(List<string> lstDecryptionKeyFileName,
                                                        string strAdminPasswordE,
                                                        string strAdminEmailAddressE,
                                                        string strAdminPrivateKeyE,
                                                        string strKeysCorporateAdminFolder,
                                                        string strServiceAccountEmailAddress,
                                                        string strPublicKeyForServiceAccountHolder,
                                                        bool bAdd,
                                                        out string strError)
        {
            bool bStatusSuccess = true;
            strError = "";

            try
            {
                string strAdminPassword = "";
                // The admin password and email are encrypted with IOSEXCHANGE, while the admin
                // private key is encrypted with the admin password itself. The password must
                // therefore be decrypted before the private key.
                SymmIOS.Decrypt(strAdminPasswordE, Constants.IOSEXCHANGE, ref strAdminPassword);
                string strAdminEmailAddress = "";
                SymmIOS.Decrypt(strAdminEmailAddressE, Constants.IOSEXCHANGE, ref strAdminEmailAddress);
                string strAdminPrivateKey = "";
                Symm.Decrypt(strAdminPrivateKeyE, strAdminPassword, ref strAdminPrivateKey);


                for (int i = 0; i < lstDecryptionKeyFileName.Count; i++)
                {
                    string decFile = lstDecryptionKeyFileName[i];

                    // Paths come from the name without its extension: "corp.txt" gives
                    // <folder>/corp.gxk to update and <folder>/corp.gxk.new for GXKFile's output.
                    string strPathToWriteTheTempGXK = Path.Combine(strKeysCorporateAdminFolder, Path.GetFileNameWithoutExtension(decFile) + 
                                                                    ".gxk.new");
                    string strPathToWriteTheGXK = Path.Combine(strKeysCorporateAdminFolder, Path.GetFileNameWithoutExtension(decFile) +
                                                                                                ".gxk");

                    // Names with no existing GXK are skipped without setting an error.
                    if (File.Exists(strPathToWriteTheGXK))
                    {
                        string strbackupFile = "";
                        try
                        {
                            // Backups go to <folder>/backups as b_<name>_yyyy_MM_dd_HH_mm_ss.gxk
                            // in UTC. File.Copy does not overwrite, so a second backup of the same
                            // GXK within one second throws, and that is swallowed below.
                            string target_path = Path.Combine(strKeysCorporateAdminFolder, "backups");
                            if (!Directory.Exists(target_path))
                            {
                                Directory.CreateDirectory(target_path);
                            }

                            string lFileNameWithoutEXT = Path.GetFileNameWithoutExtension(strPathToWriteTheGXK);

                            strbackupFile = "b_" + lFileNameWithoutEXT + "_" + DateTime.UtcNow.ToString("yyyy_MM_dd_HH_mm_ss") + ".gxk";

                            strbackupFile = Path.Combine(target_path, strbackupFile);

                            File.Copy(strPathToWriteTheGXK, strbackupFile);
                        }
                        catch (Exception)
                        {
                            // error here, but its fine because the back up is only a bonus, not mandatory
                        }

                        // The current GXK must load before fnUpdateUsers can run. If loading
                        // fails, the error is kept and the backup, when present, is copied back
                        // over the original.
                        GXKFile gxkFile = new GXKFile();
                        if (gxkFile.fnLoadGXK(strPathToWriteTheGXK) == (int)Constants.IOSErrorCodeEnum.IOS_OK)
                        {
                            List<QuatefenUser> lstQuatefenUsers = new List<QuatefenUser>();
                            string encKey = "";
                            // lstQuatefenUsers is new and empty at this point, so when adding, the
                            // array passed holds only the new service account.
                            if (bAdd)
                            {
                                // This means that the new service identity will be added to the list
                                // no one else will be updated at all
                                QuatefenUser galPerson = new QuatefenUser();
                                galPerson.EmailId = strServiceAccountEmailAddress;
                                galPerson.AsymmKey = strPublicKeyForServiceAccountHolder;
                                galPerson.Owner = false;

                                bool bFound = false;
                                for (int j = 0; j < lstQuatefenUsers.Count; j++)
                                {
                                    if (lstQuatefenUsers[j].EmailId.Equals(strServiceAccountEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        bFound = true;
                                        break;
                                    }
                                }

                                if (!bFound)
                                {
                                    lstQuatefenUsers.Add(galPerson);
                                }
                            }
                            else
                            {
                                // Here only, we need to put the service account 
                                // identity in encKey
                                encKey = strServiceAccountEmailAddress;
                            }
                            // GXKFile writes the updated GXK to the .gxk.new path. Only if that
                            // file exists is the original deleted, replaced by a copy of it and
                            // the temp file removed. A successful call that produced no temp file
                            // leaves the original unchanged.
                            if (gxkFile.fnUpdateUsers(lstQuatefenUsers.ToArray(), encKey, strAdminPrivateKey, strPathToWriteTheTempGXK, "", ""))
                            {
                                if (File.Exists(strPathToWriteTheTempGXK))
                                {
                                    File.Delete(strPathToWriteTheGXK);
                                    File.Copy(strPathToWriteTheTempGXK, strPathToWriteTheGXK);
                                    File.Delete(strPathToWriteTheTempGXK);
                                }
                            }
                            else
                            {
                                // The restore needs strbackupFile to be set and the file to exist
                                // on disk. If the backup step failed early, no restore happens.
                                strError = gxkFile.Error;
                                // Restore the backup so the GXK is left intact
                                if (!string.IsNullOrEmpty(strbackupFile) && File.Exists(strbackupFile))
                                {
                                    try
                                    {
                                        File.Delete(strPathToWriteTheGXK);
                                        File.Copy(strbackupFile, strPathToWriteTheGXK);
                                    }
                                    catch (Exception)
                                    {
                                        // No need to handle this
                                    }
                                }
                            }
                        }
                        else
                        {
                            strError = gxkFile.Error;
                            // Restore the backup so the GXK is left intact
                            if (!string.IsNullOrEmpty(strbackupFile) && File.Exists(strbackupFile))
                            {
                                try
                                {
                                    File.Delete(strPathToWriteTheGXK);
                                    File.Copy(strbackupFile, strPathToWriteTheGXK);
                                }
                                catch (Exception)
                                {
                                    // No need to handle this
                                }
                            }
                        }
                    }
                }

                // strError is set on each failure and never cleared between files. One failed file
                // makes the whole call return false even if later files succeed, and the message
                // is that of the last failure.
                if (string.IsNullOrEmpty(strError))
                {
                    bStatusSuccess = true;
                }
                else
                {
                    bStatusSuccess = false;
                }
            }
            catch (Exception ex)
            {
                strError = "Function Name: " + System.Reflection.MethodBase.GetCurrentMethod() + " " + ex.Message;
                bStatusSuccess = false;
            }
            return bStatusSuccess;
        }
        #endregion Update GXK for Identities
    }
}
