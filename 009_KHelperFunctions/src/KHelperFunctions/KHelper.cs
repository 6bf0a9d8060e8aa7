using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using KSecure;

namespace KHelperFunctions
{
    /// <summary>
    /// Severity numbers shared with FileLog and CodeBehind: single bits, Error 1, Warning 2, Info 4.
    /// </summary>
    public enum KSysLogSeverity
    {
        Error = 1,
        Warning = 2,
        Info = 4
    }

    /// <summary>
    /// One row of lead_lists: its id and alias.
    /// </summary>
    public class LeadListDetails
    {
        public int id { get; set; }
        public string alias { get; set; }
    }

    /// <summary>
    /// Shared helpers of the back-end libraries: logging through FileLog, reply XML, Base64,
    /// random strings and encryption of files and values with the exchange key.
    /// </summary>
    public static class KHelper
    {
        private const string RANDOM_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static void fnCaptureInfoToLogs(string strMessage, bool bAuditable = false)
        {
            FileLog.fnLogToFile(strMessage, FileLog.INFO, bAuditable);
        }

        public static void fnCaptureExceptionToLogs(string strModule, string strArea, string strMethod, Exception ex, string strExtra = "")
        {
            string strMessage = strModule + " [" + strArea + "] " + strMethod + ": " + (ex == null ? "" : ex.ToString());
            if (!string.IsNullOrEmpty(strExtra))
                strMessage += " " + strExtra;
            FileLog.fnLogToFile(strMessage, FileLog.ERROR);
        }

        /// <summary>
        /// &lt;root&gt;&lt;result/&gt;&lt;message/&gt;&lt;data/&gt;&lt;/root&gt;; the message is escaped,
        /// the data is put in as it is (callers pass XML fragments such as KReturnCodes).
        /// </summary>
        public static string fnGenerateReturnXML(string strRoot, string strResult, string strMessage, string strData)
        {
            return "<" + strRoot + "><result>" + SecurityElement.Escape(strResult) + "</result><message>" + SecurityElement.Escape(strMessage)
                + "</message><data>" + strData + "</data></" + strRoot + ">";
        }

        /// <summary>
        /// Replaces the file's text with its SymmIOS encryption under Constants.IOSEXCHANGE.
        /// </summary>
        public static void EncryptFileData(string strFilePath)
        {
            File.WriteAllText(strFilePath, SymmIOS.Encrypt(File.ReadAllText(strFilePath), Constants.IOSEXCHANGE));
        }

        /// <summary>
        /// The plain text of a SymmIOS value, with Constants.IOSEXCHANGE when no key is given; "" when it
        /// cannot be decrypted.
        /// </summary>
        public static string Decrypt(string strData, string strKey)
        {
            string strResult = "";
            SymmIOS.Decrypt(strData, string.IsNullOrEmpty(strKey) ? Constants.IOSEXCHANGE : strKey, ref strResult);
            return strResult;
        }

        public static string fnConvertToBase64(string strData)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(strData));
        }

        public static string fnConvertToBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static string fnConvertToBase64ForUTF8(string strData)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(strData));
        }

        public static string fnConvertFromBase64(string strData)
        {
            return KZip.fnConvertFromBase64(strData);
        }

        /// <summary>
        /// A random string of letters and digits, of lower-case letters and digits with bLowerCase.
        /// </summary>
        public static string fnRandomString(int nLength, bool bLowerCase = false)
        {
            byte[] bytes = new byte[nLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            StringBuilder sb = new StringBuilder(nLength);
            foreach (byte b in bytes)
                sb.Append(RANDOM_CHARS[b % RANDOM_CHARS.Length]);
            return bLowerCase ? sb.ToString().ToLowerInvariant() : sb.ToString();
        }
    }
}
