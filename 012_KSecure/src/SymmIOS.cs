/*
 * Encrypts strings or bytes under a shared key with no salt. The key text is hashed with SHA-512
 * and split into an AES key and an HMAC key. The output is IV(16) | ciphertext, and the string
 * forms wrap the byte forms with UTF-8 and Base64. KHelper, Asymm and GXKFile call into it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace KSecure
{
    /// <summary>
    /// Shared-key cipher for exchanged data. AES-256-CBC with an IV taken from an HMAC of the
    /// plain data, so the same data and key always give the same Base64 text, and a wrong key
    /// or altered data is detected when the IV is checked after decryption.
    /// </summary>
    public static class SymmIOS
    {
        public static string Encrypt(string strData, string strKey)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(strData ?? ""), strKey));
        }

        public static bool Decrypt(string strData, string strKey, ref string strResult)
        {
            strResult = "";
            // Null or empty input returns true with an empty result, without the key being
            // checked.
            if (string.IsNullOrEmpty(strData))
                return true;
            byte[] plain = null;
            try
            {
                if (!Decrypt(Convert.FromBase64String(strData), strKey, ref plain))
                    return false;
                strResult = Encoding.UTF8.GetString(plain);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static byte[] Encrypt(byte[] data, string strKey)
        {
            byte[] encKey, macKey;
            fnDeriveKeys(strKey, out encKey, out macKey);
            // The IV is the first 16 bytes of HMAC-SHA256(macKey, data), so equal data under an
            // equal key always gives equal output.
            byte[] iv = fnSyntheticIV(macKey, data);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(encKey, iv))
            {
                byte[] cipher = enc.TransformFinalBlock(data, 0, data.Length);
                return iv.Concat(cipher).ToArray();
            }
        }

        public static bool Decrypt(byte[] data, string strKey, ref byte[] result)
        {
            result = new byte[0];
            // The smallest valid input is 32 bytes: 16 for the IV plus one 16-byte block. The
            // ciphertext is always whole blocks, so any other length is refused.
            if (data == null || data.Length < 32 || data.Length % 16 != 0)
                return false;
            byte[] encKey, macKey;
            fnDeriveKeys(strKey, out encKey, out macKey);
            byte[] iv = data.Take(16).ToArray();
            try
            {
                using (Aes aes = Aes.Create())
                using (ICryptoTransform dec = aes.CreateDecryptor(encKey, iv))
                {
                    byte[] plain = dec.TransformFinalBlock(data, 16, data.Length - 16);
                    // Recomputing the IV from the decrypted plain data is the integrity check. A
                    // wrong key or altered bytes give a different HMAC, and the call returns
                    // false.
                    if (!fnSyntheticIV(macKey, plain).SequenceEqual(iv))
                        return false;
                    result = plain;
                    return true;
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static void fnDeriveKeys(string strKey, out byte[] encKey, out byte[] macKey)
        {
            using (SHA512 sha = SHA512.Create())
            {
                // A null key is hashed as an empty string. SHA-512 gives 64 bytes: the first 32
                // key AES-256 and the last 32 key the HMAC.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(strKey ?? ""));
                encKey = hash.Take(32).ToArray();
                macKey = hash.Skip(32).ToArray();
            }
        }

        private static byte[] fnSyntheticIV(byte[] macKey, byte[] data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
                return hmac.ComputeHash(data).Take(16).ToArray();
        }
    }
}
