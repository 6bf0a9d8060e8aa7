using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Reflection;
using KHelperFunctions;
using GXK;
using Newtonsoft.Json;

namespace PAMManager
{
    public class PAMManager
    {
        /// <summary>
        /// Gets the PAM data from the file specified. Also returns the list of emailIDs the PAMFile is shared with.
        /// This function assumes that the passed private keys have been already retrieved.
        /// </summary>
        /// <param name="strPAMFilePath">Path of the PAM file, stored in the returned PAMData.</param>
        /// <param name="fileData">Array of File Data.</param>
        /// <param name="strOwnerEmailID">This is where the owners Email id is passed.</param>
        /// <param name="lstPrivateKeys">Private keys tried one after another to open the file.</param>
        /// <param name="pamData">During return, this contains the PAMData retrieved from the BLOB. If this is null check the string variable strError for the error.</param>
        /// <param name="lstSharedWith">During return this holds all the EmailIDs this BLOB is associated with</param>
        /// <param name="strError">If PAMdData is null, then this variable contains the error</param>
        /// <returns>True if the PAM data could be read</returns>
        public static bool fnGetPAMDataFromFile(string strPAMFilePath, Byte[] fileData, string strOwnerEmailID, List<string> lstPrivateKeys, out PAMData pamData, out List<string> lstSharedWith, out string strError)
        {
            bool bSuccess = false;
            pamData = null;
            lstSharedWith = null;
            strError = "";
            try
            {
                int iRetCode = 0;
                GXKFile gxkClass = new GXKFile();
                gxkClass.InputData = fileData;
                iRetCode = gxkClass.fnLoadGXKFromBuffer();
                if (iRetCode == 0)
                {
                    //Search for the identity of the owner or even sharee
                    iRetCode = -1;
                    foreach(string strPrivateKey in lstPrivateKeys)
                    {
                        // Keys are tried in list order, and the first key that restores the file
                        // is used. The owner email passed in is used with every key.
                        iRetCode = gxkClass.fnRestoreFromBuffer(strOwnerEmailID, strPrivateKey);
                        if(iRetCode == 0)
                        {
                            //We could restore by this key, we don't need to check other keys. 
                            break;
                        }
                    }
                    if (iRetCode == 0)
                    {
                        byte[] pamBuffer = gxkClass.OutputData;
                        if( pamBuffer != null)
                        {                        
                            //We successfully able to open it , We  extract the data and deseralise it
                            pamData = (PAMData)fnDeSearaliseFromByteArray(pamBuffer);
                            if(pamData != null)
                            {
                                // filename is filled in here from the path that was passed in, and
                                // owner_email from the file's user list, so both reflect where the
                                // file was read and who holds it rather than what was saved inside
                                // it.
                                pamData.filename = strPAMFilePath;
                                lstSharedWith = new List<string>();
                                // Every user of the file is listed, the owner included. If more
                                // than one user is marked as owner, owner_email keeps the last one
                                // found.
                                foreach (QuatefenUser gkUser in gxkClass.Users)
                                {
                                    lstSharedWith.Add(gkUser.EmailId);
                                    if (gkUser.Owner)
                                    {
                                        pamData.owner_email = gkUser.EmailId; //This is where we know who the owner of this PAMFile 
                                    }
                                }
                                bSuccess = true;
                            }
                            else
                            {
                                strError = "Unable to deserialise the contents of the PAM file";
                                bSuccess = false;
                            }                        
                        }
                        else
                        {
                            strError = "Unable to read contents of the PAM File";
                        }
                    }
                    else
                    {
                        strError = "Unable to open PAM file with the passed credentails";
                    }
                }
                else
                {
                    strError = "Cannot load PAM File";
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnLoadPAMFile", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                strError = ex.Message;
            }
            return bSuccess;
        }
        

        /// <summary>
        /// Saves the PAMFile to disk at the passed path. An existing file is first copied to the "backup" folder
        /// beside it. Uses the passed identities to generate the users of the secured file.
        /// </summary>
        /// <param name="strPAMFilePath"></param>
        /// <param name="pamData"></param>
        /// <param name="lstIdentities"></param>
        /// <param name="strError"></param>
        /// <param name="bStoreWithOwnerAccessOnly"></param>
        /// <returns>True if the file was saved</returns>
        public static bool fnSavePAMDataToFile(string strPAMFilePath, PAMData pamData, List<IDENTITY_PK> lstIdentities, out string strError, bool bStoreWithOwnerAccessOnly = false)
        {
            bool bSuccess = false;
            string strBackupCopyPath = "";
            strError = "";
            try
            {
                // An empty identity list fails here. One identity with no email or no public key
                // fails the whole save, and so does a list with no owner. In these cases nothing
                // is written and the method returns false.
                bool bIsAllIdentityBlobOk = (lstIdentities.Count > 0);
                bool bHasOwner = false;
                foreach (IDENTITY_PK oneIdentity in lstIdentities)
                {
                    if((string.IsNullOrEmpty(oneIdentity.email)) || (string.IsNullOrEmpty(oneIdentity.public_key)))
                    {
                        bIsAllIdentityBlobOk = false;
                        break;
                    }
                    if(oneIdentity.bIsOwner)
                    {
                        bHasOwner = true;
                    }
                }
                if (bIsAllIdentityBlobOk)
                {
                    if (bHasOwner)
                    {
                        //Backup directory is with the name "backup" within the directory where the file is present
                        string strBackupFileDir = Path.GetDirectoryName(strPAMFilePath);                        
                        {
                            //if the file exists then copy it to the backup location with a numbered name
                            if (File.Exists(strPAMFilePath))
                            {
                                string strBackupLoc = Path.Combine(strBackupFileDir, "backup");
                                if(!Directory.Exists(strBackupLoc))
                                {
                                    Directory.CreateDirectory(strBackupLoc);
                                }
                                //Backup the file to the specified location 
                                bool bFoundBackupLoc = false;
                                // Backups are numbered from 1, and the first free number is used.
                                // For example, with "x.1.gxk" and "x.2.gxk" already in the backup
                                // folder, "x.gxk" is copied to "x.3.gxk".
                                int iCntr = 1;
                                while(!bFoundBackupLoc)
                                {
                                    string strTempBackupLoc = Path.Combine(strBackupLoc, Path.GetFileNameWithoutExtension(strPAMFilePath) + "." + iCntr.ToString() + Path.GetExtension(strPAMFilePath));
                                    if(!File.Exists(strTempBackupLoc))
                                    {
                                        File.Copy(strPAMFilePath, strTempBackupLoc); //Make a copy
                                        strBackupCopyPath = strTempBackupLoc;
                                        bFoundBackupLoc = true;
                                    }
                                    iCntr++;
                                }
                                //Remove the existing location anyway, because this is where we are going to overwrite.
                                File.Delete(strPAMFilePath);
                            }
                            {
                                //Secure the data
                                GXKFile gxkFile = new GXKFile();
                                for (int iIdCntr = 0; iIdCntr < lstIdentities.Count; iIdCntr++)
                                {
                                    IDENTITY_PK oneIdentity = lstIdentities[iIdCntr];
                                    bool bSaveThisUser = true;
                                    // The owner check above still runs over all identities. This
                                    // flag only decides which of them become users of the file, so
                                    // at least one owner is always added.
                                    if (bStoreWithOwnerAccessOnly)
                                    {
                                        bSaveThisUser = oneIdentity.bIsOwner;
                                    }
                                    if (bSaveThisUser)
                                    {
                                        QuatefenUser user = new QuatefenUser();
                                        user.EmailId = oneIdentity.email;
                                        user.AsymmKey = oneIdentity.public_key;
                                        user.Owner = oneIdentity.bIsOwner;
                                        gxkFile.fnAddUser(user);
                                    }
                                }
                                //Add the PAM file as IMAGE ( Multiple Users )
                                SecuredDocument pamdocument = new SecuredDocument();
                                pamdocument.Name = Path.GetFileName(strPAMFilePath);
                                pamdocument.Type = GXKFILETYPE.PAMIMAGE;
                                gxkFile.fnAddDocument(pamdocument);
                                // The data is secured as BinaryFormatter bytes, the same form that
                                // fnDeSearaliseFromByteArray reads back through
                                // PAMSerializationBinder.
                                gxkFile.InputData = fnSeraliseIntoBase64Object(pamData);
                                int iRetCode = gxkFile.fnSecureBuffer();
                                if (iRetCode == 0)
                                {
                                    //Finally delete the file if already exists and save this as a new file.
                                    if (File.Exists(strPAMFilePath))
                                    {
                                        File.Delete(strPAMFilePath);
                                    }
                                    File.WriteAllBytes(strPAMFilePath, gxkFile.OutputData);
                                    bSuccess = true;
                                }
                                else
                                {
                                    strError = gxkFile.Error;
                                    bSuccess = false;
                                    fnRestoreFromBackup(strPAMFilePath, strBackupCopyPath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnSavePAMFile", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                strError = ex.Message;
                fnRestoreFromBackup(strPAMFilePath, strBackupCopyPath);
            }
            return bSuccess;
        }

        //Puts the backup copy taken during a save back at the original path.
        private static void fnRestoreFromBackup(string strPAMFilePath, string strBackupCopyPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(strBackupCopyPath) && File.Exists(strBackupCopyPath))
                {
                    File.Copy(strBackupCopyPath, strPAMFilePath, true);
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnRestoreFromBackup", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
        }

        /// <summary>
        /// Removes the passed file.
        /// Takes a backup and moves that file to a new location.
        /// </summary>
        /// <param name="strPAMFilePath"></param>
        /// <param name="strError"></param>
        /// <returns></returns>
        public static bool fnRemoveFile(string strPAMFilePath, out string strError)
        {
            bool bSuccess = false;
            strError = "";
            try
            {
                if (File.Exists(strPAMFilePath))
                {
                    string strBackupFileDir = Path.GetDirectoryName(strPAMFilePath);
                    string strRemovedDir = Path.Combine(strBackupFileDir, "removed");
                    if (!Directory.Exists(strRemovedDir))
                    {
                        Directory.CreateDirectory(strRemovedDir);
                    }
                    //Backup the file to the specified location 
                    bool bFoundBackupLoc = false;
                    int iCntr = 1;
                    while (!bFoundBackupLoc)
                    {
                        // Removed files are numbered in the "removed" folder the same way backups
                        // are, so removing the same path again never overwrites an earlier copy.
                        string strTempBackupLoc = Path.Combine(strRemovedDir, Path.GetFileNameWithoutExtension(strPAMFilePath) + "." + iCntr.ToString() + Path.GetExtension(strPAMFilePath));
                        if (!File.Exists(strTempBackupLoc))
                        {
                            File.Copy(strPAMFilePath, strTempBackupLoc); //Make a copy
                            bFoundBackupLoc = true;
                        }
                        iCntr++;
                    }
                    //Remove the file from its original location
                    File.Delete(strPAMFilePath);
                    bSuccess = true;
                }
                else
                {
                    strError = "The passed PAM file path does not exists";
                }
            }
            catch(Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnRemoveFile", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
                strError = ex.Message;
            }
            return bSuccess;
        }

        /// <summary>
        /// Seralises an object, the object must be marked as serailisable. The seralised object is returned
        /// as a byte array
        /// </summary>
        /// <param name="objectToSeralise"></param>
        /// <returns></returns>
        public static byte[] fnSeraliseIntoBase64Object(object objectToSeralise)
        {
            byte[] result = null;
            try
            {
                BinaryFormatter bformatter = new BinaryFormatter();
                MemoryStream stream = new MemoryStream();
                bformatter.Serialize(stream, objectToSeralise);
                result = stream.ToArray();
            }
            catch (Exception)
            {
                // The exception is passed on to the caller, so callers see serialisation errors
                // directly.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Deseralises the object from the byte array of the seralised data
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static object fnDeSearaliseFromByteArray(byte[] bytes)
        {
            object objectToSeralise = null;
            try
            {
                MemoryStream memStream = new MemoryStream(bytes);
                BinaryFormatter binaformatter = new BinaryFormatter();
                binaformatter.Binder = new PAMSerializationBinder();
                // This throws SerializationException on a type that PAMSerializationBinder
                // rejects. fnGetPAMDataFromFile catches it and returns its message in strError.
                objectToSeralise = binaformatter.Deserialize(memStream);
            }
            catch (Exception)
            {
                throw;
            }
            return objectToSeralise;

        }


        //Returns a new file name for a PAM file within the user's folder below the passed folder.
        public static string fnGenerateNewFileNameForPAM(string strPAMFolder, string strEmail)
        {
            string strFileNameWPath = "";
            try
            {
                //Loop until we dont find the file name
                bool bFoundNewFileName = false;
                int iCntr = 1;
                while(!bFoundNewFileName)
                {
                    string strUserPAMFolder = Path.Combine(strPAMFolder, strEmail);
                    if(!Directory.Exists(strUserPAMFolder))
                    {
                        Directory.CreateDirectory(strUserPAMFolder);
                    }
                    //Create new fine name with the current Email 
                    strFileNameWPath = Path.Combine(strUserPAMFolder, strEmail + "@" + (iCntr).ToString() + ".gxk");
                    if (!File.Exists(strFileNameWPath))
                    {
                        bFoundNewFileName = true;
                    }
                    iCntr++;
                }                    
            }
            catch(Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnGetNewFileName", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            // On an exception this returns an empty string. Callers need to check for that before
            // using the name.
            return strFileNameWPath;

        }

        public static List<Byte[]> fnGetAllFilesInPAMFolder(string strUserPAMFolder, string strEmail, out List<string> lstFileNames)
        {
            lstFileNames = new List<string>();
            List<Byte[]> lstRetVal = new List<byte[]>();
            try
            {
                string[] arryFiles = Directory.GetFiles(strUserPAMFolder, "*.gxk", SearchOption.TopDirectoryOnly);
                if (arryFiles != null)
                {
                    for (int iCntr = 0; iCntr < arryFiles.Length; iCntr++)
                    {
                        string strFile = arryFiles[iCntr];
                        string strFileName = Path.GetFileName(strFile);
                        // The match is on the "<email>@" prefix, ignoring case, in the top folder
                        // only. This is the same naming that fnGenerateNewFileNameForPAM produces.
                        if ((strFileName.StartsWith(strEmail + "@", StringComparison.OrdinalIgnoreCase)) && (File.Exists(strFile)))
                        {
                            Byte[] fileData = File.ReadAllBytes(strFile);
                            lstRetVal.Add(fileData);
                            // lstFileNames and the returned list run in parallel: index i in one
                            // belongs to index i in the other.
                            lstFileNames.Add(strFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                KHelper.fnCaptureExceptionToLogs("fnGetAllFilesInPAMFolder", "Application", MethodBase.GetCurrentMethod().ToString(), ex, "");
            }
            return lstRetVal;
        }
    }

    /// <summary>
    /// Allows only the PAM data types to be deserialised.
    /// </summary>
    internal sealed class PAMSerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Returning null lets the formatter resolve the type itself in the usual way. Only names
        /// that match a rule below get that far, and any other type throws, so the stream is
        /// refused before that type is built. A new serialisable type held in PAMData must be added
        /// here, or files that contain it will no longer open.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The assembly is compared by short name only, so files written by another build of
            // this assembly still bind.
            string strOwnAssembly = typeof(PAMData).Assembly.GetName().Name;
            string strAssemblyName = new AssemblyName(assemblyName).Name;
            // A type name ending in "[]" is checked by its element type, so arrays of the allowed
            // types pass under the same rule as the types themselves.
            string strElementName = typeName.EndsWith("[]") ? typeName.Substring(0, typeName.Length - 2) : typeName;
            if (string.Equals(strAssemblyName, strOwnAssembly, StringComparison.OrdinalIgnoreCase))
            {
                if ((strElementName == typeof(PAMData).FullName) || (strElementName == typeof(SHARED_RIGHTS).FullName) || (strElementName == typeof(PAM_ATTRIBUTES).FullName))
                {
                    return null;
                }
            }
            else if (string.Equals(strAssemblyName, "mscorlib", StringComparison.OrdinalIgnoreCase))
            {
                // A generic list names its element type and that type's full assembly name inside
                // its own name. The comma after the assembly's short name stops the match there,
                // so the version and key parts of the name may differ.
                if (typeName.StartsWith("System.Collections.Generic.List`1[[" + typeof(SHARED_RIGHTS).FullName + ", " + strOwnAssembly + ",", StringComparison.Ordinal))
                {
                    return null;
                }
            }
            throw new SerializationException("Unexpected type in PAM data: " + typeName);
        }
    }

    [Serializable]
    /// <summary>
    /// List of all sharing, used to share a PAM to a different user.
    /// </summary>
    public class SHARED_RIGHTS
    {
        public string email { get; set; }
        public string shareduntil { get; set; }
        public bool bCanModify { get; set; }
        public bool bCanDelete { get; set; }


        /// <summary>
        /// email starts as "" rather than null because fnGetJSON calls ToLower on it.
        /// </summary>
        public SHARED_RIGHTS()
        {
            email = "";
            shareduntil = "";
            bCanModify = false;
            bCanDelete = false;
        }
    }

    public enum PAM_ATTRIBUTES
    {
        NO_ATTRIBUTES = 0,
        /// <summary>
        /// The values are bit flags, so a new value should take the next free bit.
        /// </summary>
        INFORM_ACCESS_TO_OWNER = 0x1
    }

    [Serializable]
    /// <summary>
    /// Class holding all the data associated with PAM.
    /// </summary>
    public class PAMData
    {
        public string group { get; set; }
        public string description { get; set; }
        public string url { get; set; }
        public string loginid { get; set; }
        public string password { get; set; }
        public string expiry { get; set; }
        public List<SHARED_RIGHTS> lstSharedRights { get; set; }
        public PAM_ATTRIBUTES attributes { get; set; }
        public string notes { get; set; }
        public string filename { get; set; }
        public string owner_email { get; set; }

        /// <summary>
        /// Every string starts as "" and the list starts empty, so fnGetJSON does not meet a null
        /// on a freshly built object.
        /// </summary>
        public PAMData()
        {
            group = "";
            description = "";                   
            url = "";
            loginid = "";
            password = "";
            expiry = "";
            attributes = PAM_ATTRIBUTES.NO_ATTRIBUTES;
            lstSharedRights = new List<SHARED_RIGHTS>();
            notes = "";
            filename = "";
            owner_email = "";
        }

        public string fnGetJSON()
        {
            // Only the fields written below go into the JSON. attributes, filename and owner_email
            // are left out.
            string strJSON = "{";
            strJSON += "\"group\":\"" + fnEscapeJSON(group) + "\",";
            strJSON += "\"description\":\"" + fnEscapeJSON(description) + "\",";
            strJSON += "\"url\":\"" + fnEscapeJSON(url) + "\",";
            strJSON += "\"loginid\":\"" + fnEscapeJSON(loginid) + "\",";
            strJSON += "\"password\":\"" + fnEscapeJSON(password) + "\",";
            strJSON += "\"notes\":\"" + fnEscapeJSON(notes) + "\",";
            strJSON += "\"expiry\":\"" + fnEscapeJSON(expiry) + "\",";
            {
                // SHARED_RIGHTS
                //[{email@id, shareduntil},{email@id, shareduntil}]
                //EmailIDs are converted to lower case, because this is the place where emailIDs are created in the JSON, lower match is more important
                strJSON += "\"sharedrights\":[";
                for (int iCntr = 0; iCntr < lstSharedRights.Count; iCntr++)
                {
                    SHARED_RIGHTS sharedRights = lstSharedRights[iCntr];
                    strJSON += "{";
                    // Sharee emails are lower-cased and trimmed so that they compare the same
                    // however they were entered. Other fields are written as stored, escaped for JSON.
                    strJSON += "\"email\":\"" + fnEscapeJSON(sharedRights.email.ToLower().Trim()) + "\",";
                    strJSON += "\"shareduntil\":\"" + fnEscapeJSON(sharedRights.shareduntil) + "\"";
                    strJSON += "}";
                    // A comma is written between entries but not after the last one, so an empty
                    // list gives "[]".
                    if (iCntr < lstSharedRights.Count - 1)
                    {
                        strJSON += ",";
                    }
                }
                strJSON += "]";
            }
            strJSON += "}";
            return strJSON;
        }

        //Escapes a value for use inside a JSON string literal.
        private static string fnEscapeJSON(string strValue)
        {
            if (strValue == null)
            {
                return "";
            }
            // JsonConvert.ToString gives the quoted literal; the quotes are written by the caller.
            string strQuoted = JsonConvert.ToString(strValue);
            return strQuoted.Substring(1, strQuoted.Length - 2);
        }
    }

    
    [Serializable]
    public class IDENTITY_PK
    {
        public string email { get; set; }
        public string public_key { get; set; }
        public bool bIsOwner { get; set; }

        public IDENTITY_PK(string _email, string _public_key, bool _bIsOwner)
        {
            email = _email;
            public_key = _public_key; 
            bIsOwner = _bIsOwner;
        }
    }


}
