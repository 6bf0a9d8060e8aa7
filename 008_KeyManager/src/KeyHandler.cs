using System;
using System.IO;
using KSecure;
using GXKHandler;
using System.Reflection;


namespace KeyManager
{
    /// <summary>
    /// Key store file access. Read and write failures are logged, not thrown. Reads then return an
    /// empty string.
    /// </summary>
    public class KeyHandler
    {
        /// <summary>
        /// Returns the whole file text, or "" when the file cannot be opened or read.
        /// </summary>
        public static string fnReadPublicKeyFromStore(string strFolderPath, string strFileName)
        {
            string sKey = "";
            try
            {
                String strAppPrivateKeyFilePath;
                strAppPrivateKeyFilePath = Path.Combine(strFolderPath, strFileName);

                using (StreamReader sr = new StreamReader(strAppPrivateKeyFilePath))
                {
                    sKey = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // The first entry carries the method name and exception stack trace under an empty
                // session ID. The second carries the message alone.
                CodeBehind.fnLogToFile("Function Name: " + MethodBase.GetCurrentMethod(), CodeBehind.ERROR, "", ex);
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR);
            }
            return sKey;
        }

        /// <summary>
        /// function to read private key from the local key store
        /// </summary>
        /// <param name="bIsAdminFolder">required to fetch private key from the .galvolin file which is obtained due to key recovery hence else block</param>
        /// <param name="strEmailAddressOfThePrivateKeyHolder">required when the private key is read from .galvolin</param>
        /// <param name="strPrivateKeyToOpenGXKE">used to open the .galvolin file, so as to reencrypt the private key read from it</param>
        /// <param name="strPasswordToReEncryptE">used to reencrypt the private key read from .galvolin</param>
        public static string fnReadPrivateKeyFromStore(string strFolderPath, string strFileName, 
            bool bIsAdminFolder = false, string strEmailAddressOfThePrivateKeyHolder = null, 
            string strPrivateKeyToOpenGXKE = null, string strPasswordToReEncryptE = null )
        {
            string sKey = "";
            try
            {
                String strAppPrivateKeyFilePath;
                // Normal path: the file is returned exactly as stored. A missing file is logged
                // and gives "".
                if (!bIsAdminFolder)
                {
                    strAppPrivateKeyFilePath = Path.Combine(strFolderPath, strFileName);
                    if (File.Exists(strAppPrivateKeyFilePath))
                    {
                        using (StreamReader sr = new StreamReader(strAppPrivateKeyFilePath))
                        {
                            sKey = sr.ReadToEnd();
                        }
                    }
                    else
                    {
                        CodeBehind.fnLogToFile(strAppPrivateKeyFilePath + " file is not present", CodeBehind.ERROR);
                    }
                }
                else
                {
                    //Read the private key from Admin Folder - brought here after key recovery only
                    String strSecText = "";
                    // Whatever extension is passed is replaced: "user.key" is read as
                    // "user.galvolin" in the same folder.
                    strFileName = Path.GetFileNameWithoutExtension(strFileName) + ".galvolin";
                    strAppPrivateKeyFilePath = Path.Combine(strFolderPath, strFileName);
                    if (File.Exists(strAppPrivateKeyFilePath))
                    {
                        using (StreamReader sr = new StreamReader(strAppPrivateKeyFilePath))
                        {
                            strSecText = sr.ReadToEnd();
                        }
                    }
                    else
                    {
                        // Execution continues with strSecText empty, which fails the marker test
                        // below and enters the GALVOLIN branch.
                        CodeBehind.fnLogToFile(strAppPrivateKeyFilePath + " file is not present", CodeBehind.ERROR);

                    }
                    // Content that already starts with Constants.PRIVATEKEYSIGNATURE_START is
                    // returned unchanged. Anything else is treated as GALVOLIN content that must be
                    // decrypted and re-encrypted.
                    if (!strSecText.StartsWith(Constants.PRIVATEKEYSIGNATURE_START))
                    {
                        //it is still not converted to PKCS#8 representation - hence a GALVOLIN file
                        String strPrivateKeyToOpenGALVOLIN = "";
                        String strPasswordToReEncrypt = "";
                        // Both arguments arrive encrypted with Constants.IOSEXCHANGE. If either is
                        // null or empty, the result is "".
                        if (!String.IsNullOrEmpty(strPrivateKeyToOpenGXKE) && !String.IsNullOrEmpty(strPasswordToReEncryptE))
                        {
                            SymmIOS.Decrypt(strPrivateKeyToOpenGXKE, Constants.IOSEXCHANGE, ref strPrivateKeyToOpenGALVOLIN);
                            SymmIOS.Decrypt(strPasswordToReEncryptE, Constants.IOSEXCHANGE, ref strPasswordToReEncrypt);
                            // An empty value after decryption is handled the same as a missing
                            // argument.
                            if (!String.IsNullOrEmpty(strPrivateKeyToOpenGALVOLIN) && !String.IsNullOrEmpty(strPasswordToReEncrypt))
                            {
                                String strError = "";
                                String strMessagfe = KAdminGXKManager.fnReadDecryptionKeyFromGXK(strAppPrivateKeyFilePath, strPrivateKeyToOpenGALVOLIN, strEmailAddressOfThePrivateKeyHolder, out strError);

                                // Only an empty strError counts as success. An empty extracted key
                                // with no error still returns "".
                                if (String.IsNullOrEmpty(strError))
                                {
                                    if (!String.IsNullOrEmpty(strMessagfe))
                                    {
                                        //Encrypt it with the key supplied
                                        sKey = Symm.Encrypt(strMessagfe, strPasswordToReEncrypt);
                                    }
                                }
                                else
                                {
                                    CodeBehind.fnLogToFile("Cannot extract private key from GALVOLIN file using the passed key: " + strError, CodeBehind.ERROR);
                                    sKey = "";
                                }
                            }
                            else
                            {
                                CodeBehind.fnLogToFile("The private key to open the GALVOLIN and the password to reencrypt is required", CodeBehind.INFO);
                                sKey = "";
                            }
                        }
                        else
                        {
                            CodeBehind.fnLogToFile("The private key to open the GALVOLIN and the password to reencrypt is required", CodeBehind.INFO);
                            sKey = "";
                        }
                    }
                    else
                    {
                        sKey = strSecText;
                    }


                }

            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Function Name: " + MethodBase.GetCurrentMethod(), CodeBehind.ERROR, "", ex);
                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR);
            }
            return sKey;
        }
        /// <summary>
        /// Replaces the key file with the given text. A failed delete is ignored. StreamWriter then
        /// creates or truncates the file anyway, so a locked file shows up as a logged write
        /// failure.
        /// </summary>
        public static void fnWriteSymmIOSorSymmIOSSensiGeneratedKey(string strKeysFolder, string strFileName, string strSecureBySymmIOSorSymmIOSSensi)
        {
            try
            {
                String strAppPrivateKeyFilePath;
                strAppPrivateKeyFilePath = Path.Combine(strKeysFolder, strFileName);
                try
                {
                    if (File.Exists(strAppPrivateKeyFilePath))
                    {
                        File.Delete(strAppPrivateKeyFilePath);
                    }
                }
                catch (Exception)
                { }
                using (StreamWriter sr = new StreamWriter(strAppPrivateKeyFilePath))
                {
                    sr.Write(strSecureBySymmIOSorSymmIOSSensi);
                }
            }
            catch (Exception ex)
            {
                CodeBehind.fnLogToFile("Function Name: " + MethodBase.GetCurrentMethod(), CodeBehind.ERROR, "", ex);

                CodeBehind.fnLogToFile(ex.Message, CodeBehind.ERROR);
            }
        }
    }
}
