using System;
using System.Security.Cryptography;
using System.Text;

namespace KSecure
{
    /// <summary>
    /// Base64 hash of a text with a named algorithm (SHA1, SHA256, SHA384, SHA512, MD5).
    /// With bUseSalt a random 8-byte salt is hashed with the text and appended to the result.
    /// </summary>
    public static class SimpleHash
    {
        public static string ComputeHash(string strText, string strHashAlgorithm, bool bUseSalt)
        {
            byte[] salt = new byte[bUseSalt ? 8 : 0];
            if (bUseSalt)
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(salt);
            byte[] text = Encoding.UTF8.GetBytes(strText ?? "");
            byte[] input = new byte[text.Length + salt.Length];
            Buffer.BlockCopy(text, 0, input, 0, text.Length);
            Buffer.BlockCopy(salt, 0, input, text.Length, salt.Length);
            using (HashAlgorithm algorithm = HashAlgorithm.Create(strHashAlgorithm))
            {
                byte[] hash = algorithm.ComputeHash(input);
                byte[] result = new byte[hash.Length + salt.Length];
                Buffer.BlockCopy(hash, 0, result, 0, hash.Length);
                Buffer.BlockCopy(salt, 0, result, hash.Length, salt.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
