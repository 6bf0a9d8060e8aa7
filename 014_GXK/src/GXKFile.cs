using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using KSecure;

namespace GXK
{
    public enum GXKFILETYPE
    {
        DISTRIBUTIONKEY,
        PAMIMAGE,
        SECUREMAIL
    }

    /// <summary>
    /// One identity that may open a GXK: its email, its public key (RSA XML) and whether it owns
    /// the file.
    /// </summary>
    public class QuatefenUser
    {
        public string EmailId = "";
        public string AsymmKey = "";
        public bool Owner;
        internal string WrappedKey = "";
    }

    /// <summary>
    /// One document held in a GXK: its name and type.
    /// </summary>
    public class SecuredDocument
    {
        public string Name = "";
        public GXKFILETYPE Type;
    }

    /// <summary>
    /// A secured file. The header (users with email, public key and owner flag, and the
    /// documents' names and types) is readable without a key. The payload is encrypted with a
    /// random content key, which is sealed once for each user with that user's public key, so
    /// only a listed user's private key opens it.
    /// Layout (BinaryWriter): "GXK1", user count, per user email, public key, owner, sealed key;
    /// document count, per document name and type; payload length and bytes.
    /// Methods return 0 (Constants.IOSErrorCodeEnum.IOS_OK) on success, else an error code with the
    /// text in Error.
    /// </summary>
    public class GXKFile
    {
        private const string SIGNATURE = "GXK1";
        private List<SecuredDocument> m_lstDocuments = new List<SecuredDocument>();
        private byte[] m_payload = new byte[0];

        public List<QuatefenUser> Users { get; private set; } = new List<QuatefenUser>();
        public byte[] InputData { get; set; }
        public byte[] OutputData { get; private set; }
        public string Error { get; private set; } = "";

        public string Owner
        {
            get
            {
                QuatefenUser owner = Users.FirstOrDefault(u => u.Owner);
                return owner == null ? "" : owner.EmailId;
            }
        }

        public void fnAddUser(QuatefenUser user)
        {
            Users.Add(user);
        }

        public void fnAddDocument(SecuredDocument document)
        {
            m_lstDocuments.Add(document);
        }

        public SecuredDocument fnGetDocumentAt(int nIndex)
        {
            return m_lstDocuments[nIndex];
        }

        public bool fnIsValidUser(string strEmail)
        {
            return fnFindUser(strEmail) != null;
        }

        /// <summary>
        /// Secures InputData for every user added; OutputData then holds the whole file.
        /// </summary>
        public int fnSecureBuffer()
        {
            if (Users.Count == 0 || InputData == null)
                return fnFail(Constants.IOSErrorCodeEnum.IOS_INVALID_DATA, "A GXK needs at least one user and the data to secure.");
            try
            {
                byte[] contentKey = new byte[32];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(contentKey);
                string strContentKey = Convert.ToBase64String(contentKey);
                fnSealFor(Users, strContentKey);
                m_payload = SymmIOS.Encrypt(InputData, strContentKey);
                OutputData = fnToBytes();
                return fnOk();
            }
            catch (Exception ex)
            {
                return fnFail(Constants.IOSErrorCodeEnum.IOS_ERROR, ex.Message);
            }
        }

        public int fnLoadGXK(string strPath)
        {
            try
            {
                InputData = File.ReadAllBytes(strPath);
            }
            catch (Exception ex)
            {
                return fnFail(Constants.IOSErrorCodeEnum.IOS_ERROR, ex.Message);
            }
            return fnLoadGXKFromBuffer();
        }

        public int fnLoadGXKFromBuffer()
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(InputData)))
                {
                    if (reader.ReadString() != SIGNATURE)
                        return fnFail(Constants.IOSErrorCodeEnum.IOS_INVALID_DATA, "Not a GXK file.");
                    Users = new List<QuatefenUser>();
                    for (int i = reader.ReadInt32(); i > 0; i--)
                        Users.Add(new QuatefenUser { EmailId = reader.ReadString(), AsymmKey = reader.ReadString(), Owner = reader.ReadBoolean(), WrappedKey = reader.ReadString() });
                    m_lstDocuments = new List<SecuredDocument>();
                    for (int i = reader.ReadInt32(); i > 0; i--)
                        m_lstDocuments.Add(new SecuredDocument { Name = reader.ReadString(), Type = (GXKFILETYPE)reader.ReadInt32() });
                    m_payload = reader.ReadBytes(reader.ReadInt32());
                }
                return fnOk();
            }
            catch (Exception)
            {
                return fnFail(Constants.IOSErrorCodeEnum.IOS_INVALID_DATA, "Not a GXK file.");
            }
        }

        /// <summary>
        /// Opens the payload of a loaded GXK into OutputData for a listed user with the private key
        /// that pairs with that user's public key.
        /// </summary>
        public int fnRestoreToBuffer(string strEmail, string strPrivateKey)
        {
            string strContentKey = fnOpenContentKey(fnFindUser(strEmail), strPrivateKey);
            if (strContentKey == null)
                return (int)Constants.IOSErrorCodeEnum.IOS_INVALID_USER;
            byte[] plain = null;
            if (!SymmIOS.Decrypt(m_payload, strContentKey, ref plain))
                return fnFail(Constants.IOSErrorCodeEnum.IOS_INVALID_DATA, "The GXK data is damaged.");
            OutputData = plain;
            return fnOk();
        }

        public int fnRestoreFromBuffer(string strEmail, string strPrivateKey)
        {
            return fnRestoreToBuffer(strEmail, strPrivateKey);
        }

        /// <summary>
        /// Adds users and removes the user with strEmailToRemove, opening the content key with the
        /// private key of any listed user, and writes the updated file to strOutputPath.
        /// </summary>
        public bool fnUpdateUsers(QuatefenUser[] usersToAdd, string strEmailToRemove, string strPrivateKey, string strOutputPath, string strReserved1, string strReserved2)
        {
            string strContentKey = Users.Select(u => fnOpenContentKey(u, strPrivateKey)).FirstOrDefault(k => k != null);
            if (strContentKey == null)
            {
                Error = "The private key opens this GXK for none of its users.";
                return false;
            }
            try
            {
                if (!string.IsNullOrEmpty(strEmailToRemove))
                    Users.RemoveAll(u => u.EmailId.Equals(strEmailToRemove, StringComparison.OrdinalIgnoreCase));
                List<QuatefenUser> added = usersToAdd.Where(u => !fnIsValidUser(u.EmailId)).ToList();
                fnSealFor(added, strContentKey);
                Users.AddRange(added);
                OutputData = fnToBytes();
                File.WriteAllBytes(strOutputPath, OutputData);
                fnOk();
                return true;
            }
            catch (Exception ex)
            {
                fnFail(Constants.IOSErrorCodeEnum.IOS_ERROR, ex.Message);
                return false;
            }
        }

        private QuatefenUser fnFindUser(string strEmail)
        {
            return Users.FirstOrDefault(u => u.EmailId.Equals(strEmail ?? "", StringComparison.OrdinalIgnoreCase));
        }

        private string fnOpenContentKey(QuatefenUser user, string strPrivateKey)
        {
            string strContentKey = "";
            if (user == null || !new Asymm().fnRestoreString(user.WrappedKey, strPrivateKey, ref strContentKey))
            {
                Error = "The user is not listed in this GXK or the private key does not match.";
                return null;
            }
            return strContentKey;
        }

        private static void fnSealFor(IEnumerable<QuatefenUser> users, string strContentKey)
        {
            Asymm asymm = new Asymm();
            foreach (QuatefenUser user in users)
                user.WrappedKey = asymm.fnSecureString(strContentKey, user.AsymmKey);
        }

        private byte[] fnToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(SIGNATURE);
                writer.Write(Users.Count);
                foreach (QuatefenUser user in Users)
                {
                    writer.Write(user.EmailId ?? "");
                    writer.Write(user.AsymmKey ?? "");
                    writer.Write(user.Owner);
                    writer.Write(user.WrappedKey);
                }
                writer.Write(m_lstDocuments.Count);
                foreach (SecuredDocument document in m_lstDocuments)
                {
                    writer.Write(document.Name ?? "");
                    writer.Write((int)document.Type);
                }
                writer.Write(m_payload.Length);
                writer.Write(m_payload);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private int fnOk()
        {
            Error = "";
            return (int)Constants.IOSErrorCodeEnum.IOS_OK;
        }

        private int fnFail(Constants.IOSErrorCodeEnum code, string strError)
        {
            Error = strError;
            return (int)code;
        }
    }
}
