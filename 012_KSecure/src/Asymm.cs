using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace KSecure
{
    /// <summary>
    /// One contact's public key as held in the local store.
    /// </summary>
    public class PublicIdentity
    {
        public string m_strEmailId = "";
        public string m_strKey = "";
        public string m_strKeyStatus = "";
        public string m_strTimeStamp = "null";
    }

    /// <summary>
    /// RSA helpers over XML keys (RSAKeyValue) and the local store of contacts' public keys:
    /// one file &lt;app folder&gt;\Contacts\&lt;email or domain&gt;.gpk per contact, holding
    /// &lt;key&gt;&lt;keydata/&gt;&lt;timestamp/&gt;&lt;mode/&gt;&lt;gwa/&gt;&lt;/key&gt;.
    /// </summary>
    public class Asymm
    {
        private string fnGetKeyFilePath(string strId)
        {
            string strFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + "\\" + Constants.CONTACTS;
            Directory.CreateDirectory(strFolder);
            return strFolder + "\\" + strId.Trim().ToLowerInvariant() + ".gpk";
        }

        public string fnAddTimeStamptToKeyXML(string strKey, string strModifiedDate, string strMode, string strGWAURL)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("key");
            doc.AppendChild(root);
            root.AppendChild(doc.CreateElement("keydata")).InnerXml = strKey;
            root.AppendChild(doc.CreateElement("timestamp")).InnerText = strModifiedDate;
            root.AppendChild(doc.CreateElement("mode")).InnerText = strMode;
            root.AppendChild(doc.CreateElement("gwa")).InnerText = strGWAURL;
            return doc.OuterXml;
        }

        public void fnAddPublicKey(string strEmails, string strKeyXML)
        {
            foreach (string strEmail in strEmails.Split(';'))
            {
                if (strEmail.Trim().Length > 0)
                    File.WriteAllText(fnGetKeyFilePath(strEmail), strKeyXML);
            }
        }

        public void fnUpdateContactKey(string strEmails, string strKey, string strModifiedDate, string strGWAURL)
        {
            fnAddPublicKey(strEmails, fnAddTimeStamptToKeyXML(strKey, strModifiedDate, "", strGWAURL));
        }

        public void fnDeletePublicKeyFile(string strEmail, string strUnused)
        {
            string strPath = fnGetKeyFilePath(strEmail);
            if (File.Exists(strPath))
                File.Delete(strPath);
        }

        /// <summary>
        /// The key for an email, or else for its domain (then bDomainError is set). Comments such as
        /// "Name &lt;a@b.com&gt;" are removed first. Returns "" when no key is held.
        /// </summary>
        public string fnGetPublicKey(string strId, ref string strTimeStamp, ref bool bDomainError, ref string strEmailRemoveComments, ref string strPossibleDomain)
        {
            strEmailRemoveComments = strId.Trim();
            int nStart = strEmailRemoveComments.LastIndexOf('<');
            if (nStart >= 0)
                strEmailRemoveComments = strEmailRemoveComments.Substring(nStart + 1).TrimEnd('>').Trim();
            strPossibleDomain = strEmailRemoveComments.Substring(strEmailRemoveComments.IndexOf('@') + 1);

            string strPath = fnGetKeyFilePath(strEmailRemoveComments);
            bDomainError = !File.Exists(strPath);
            if (bDomainError)
                strPath = fnGetKeyFilePath(strPossibleDomain);
            if (!File.Exists(strPath))
                return "";

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(strPath));
            XmlNode keyData = doc.SelectSingleNode("/key/keydata");
            if (keyData == null)
                return doc.OuterXml;
            strTimeStamp = doc.SelectSingleNode("/key/timestamp").InnerText;
            return keyData.InnerXml;
        }

        /// <summary>
        /// The public identity held for an email, or null when no key is held for it.
        /// </summary>
        public PublicIdentity fnGetPublicIdentity(string strEmail, string strUnused)
        {
            string strTimeStamp = "null", strEmailRemoveComments = "", strDomain = "";
            bool bDomainError = false;
            string strKey = fnGetPublicKey(strEmail, ref strTimeStamp, ref bDomainError, ref strEmailRemoveComments, ref strDomain);
            if (strKey.Length == 0)
                return null;
            return new PublicIdentity { m_strEmailId = strEmailRemoveComments, m_strKey = strKey, m_strTimeStamp = strTimeStamp, m_strKeyStatus = "registered" };
        }

        public string fnExtractPublicKey(string strKeyPair)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(strKeyPair);
                return rsa.ToXmlString(false);
            }
        }

        /// <summary>
        /// Seals a text for the holder of a public key: a random session key, RSA-OAEP wrapped,
        /// then the text under SymmIOS with that session key, as "wrappedkey:ciphertext".
        /// </summary>
        public string fnSecureString(string strData, string strPublicKey)
        {
            byte[] sessionKey = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(sessionKey);
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(strPublicKey);
                return Convert.ToBase64String(rsa.Encrypt(sessionKey, true)) + ":" + SymmIOS.Encrypt(strData, Convert.ToBase64String(sessionKey));
            }
        }

        /// <summary>
        /// Opens a packet made by fnSecureString with the matching private key; false and "" on
        /// any other key or on damaged data.
        /// </summary>
        public bool fnRestoreString(string strPacket, string strPrivateKey, ref string strResult)
        {
            strResult = "";
            try
            {
                string[] parts = strPacket.Split(':');
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(strPrivateKey);
                    string strSessionKey = Convert.ToBase64String(rsa.Decrypt(Convert.FromBase64String(parts[0]), true));
                    return SymmIOS.Decrypt(parts[1], strSessionKey, ref strResult);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
