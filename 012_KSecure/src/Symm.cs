/*
 * Encrypts and decrypts strings with a password in two formats. The two-argument pair writes a
 * self-describing Base64 blob laid out as MAC(32) | salt(16) | IV(16) | ciphertext, and derives
 * both its AES key and its HMAC key from the password and the stored salt. The seven-argument pair
 * needs the caller to pass the same salt, IV, hash name, iterations and key size on both sides,
 * and it has no integrity check. fnGetDynamicPassword supplies a per-process password kept in a
 * static field.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace KSecure
{
    /// <summary>
    /// Password-based cipher for local storage: PBKDF2 with a random salt, AES-256-CBC with a
    /// random IV, and an HMAC-SHA256 over both, so that a wrong password is always refused.
    /// The seven-argument forms are the fixed-salt, fixed-IV Rijndael variant.
    /// </summary>
    public static class Symm
    {
        /// <summary>
        /// This is the PBKDF2 iteration count for the two-argument pair. Encrypt and Decrypt must
        /// agree on it, or every blob made under another value fails the MAC check.
        /// </summary>
        private const int ITERATIONS = 10000;
        private static string m_strDynamicPassword;

        public static string Encrypt(string strData, string strPassword)
        {
            // A fresh salt and IV are made on each call, so the same text and password give a
            // different result every time. Both are stored in the output for Decrypt.
            byte[] salt = fnRandomBytes(16);
            byte[] iv = fnRandomBytes(16);
            byte[] encKey, macKey;
            fnDeriveKeys(strPassword, salt, out encKey, out macKey);
            byte[] plain = Encoding.UTF8.GetBytes(strData ?? "");
            byte[] cipher;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(encKey, iv))
                cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
            // The MAC covers the salt and IV as well as the ciphertext, so a change to any of them
            // is caught.
            byte[] body = salt.Concat(iv).Concat(cipher).ToArray();
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
                return Convert.ToBase64String(hmac.ComputeHash(body).Concat(body).ToArray());
        }

        public static bool Decrypt(string strData, string strPassword, ref string strResult)
        {
            strResult = "";
            try
            {
                byte[] data = Convert.FromBase64String(strData ?? "");
                // 80 bytes is the smallest valid blob: 32 for the MAC, 16 for the salt, 16 for the
                // IV, and 16 for one AES block. Padding makes even empty text one full block.
                if (data.Length < 80)
                    return false;
                byte[] mac = data.Take(32).ToArray();
                byte[] body = data.Skip(32).ToArray();
                byte[] encKey, macKey;
                // The salt is the first 16 bytes after the MAC. The same password and salt rebuild
                // the same two keys that Encrypt used.
                fnDeriveKeys(strPassword, body.Take(16).ToArray(), out encKey, out macKey);
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    if (!hmac.ComputeHash(body).SequenceEqual(mac))
                        return false;
                using (Aes aes = Aes.Create())
                using (ICryptoTransform dec = aes.CreateDecryptor(encKey, body.Skip(16).Take(16).ToArray()))
                    strResult = Encoding.UTF8.GetString(dec.TransformFinalBlock(body, 32, body.Length - 32));
                return true;
            }
            catch (Exception)
            {
                // Bad Base64, bad padding and any other exception all end as false with an empty
                // result.
                return false;
            }
        }

        public static string Encrypt(string strData, string strPassPhrase, string strSalt, string strHashAlgorithm, int nIterations, string strInitVector, int nKeySize)
        {
            using (RijndaelManaged rijndael = fnCreateRijndael(strPassPhrase, strSalt, strHashAlgorithm, nIterations, strInitVector, nKeySize))
            using (ICryptoTransform enc = rijndael.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(strData ?? "");
                return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt(string strData, string strPassPhrase, string strSalt, string strHashAlgorithm, int nIterations, string strInitVector, int nKeySize)
        {
            using (RijndaelManaged rijndael = fnCreateRijndael(strPassPhrase, strSalt, strHashAlgorithm, nIterations, strInitVector, nKeySize))
            using (ICryptoTransform dec = rijndael.CreateDecryptor())
            {
                // This form has no try/catch, so bad Base64 or a wrong key throws to the caller
                // instead of returning a flag.
                byte[] cipher = Convert.FromBase64String(strData);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// A random password made once per process, for values kept only in memory.
        /// </summary>
        public static string fnGetDynamicPassword()
        {
            // The password is created on the first call and reused for the rest of the process.
            // Values encrypted with it cannot be decrypted in a later process.
            if (m_strDynamicPassword == null)
                m_strDynamicPassword = Convert.ToBase64String(fnRandomBytes(32));
            return m_strDynamicPassword;
        }

        private static RijndaelManaged fnCreateRijndael(string strPassPhrase, string strSalt, string strHashAlgorithm, int nIterations, string strInitVector, int nKeySize)
        {
            PasswordDeriveBytes password = new PasswordDeriveBytes(strPassPhrase, Encoding.ASCII.GetBytes(strSalt), strHashAlgorithm, nIterations);
            RijndaelManaged rijndael = new RijndaelManaged { Mode = CipherMode.CBC };
            // nKeySize is in bits, so 256 gives a 32-byte key.
            rijndael.Key = password.GetBytes(nKeySize / 8);
            // The IV string's ASCII bytes are used directly, so the string must be 16 characters
            // to match Rijndael's 128-bit default block.
            rijndael.IV = Encoding.ASCII.GetBytes(strInitVector);
            return rijndael;
        }

        private static void fnDeriveKeys(string strPassword, byte[] salt, out byte[] encKey, out byte[] macKey)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(strPassword ?? "", salt, ITERATIONS))
            {
                // Both keys come from one PBKDF2 stream: the first 32 bytes key AES and the next
                // 32 key the HMAC. Swapping these two calls would swap the keys.
                encKey = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }

        private static byte[] fnRandomBytes(int nCount)
        {
            byte[] bytes = new byte[nCount];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }
    }
}
