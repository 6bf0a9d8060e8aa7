/*
 * Turns strings into gzip-compressed Base64 text or raw bytes, and back. Each compressor encodes
 * the string, writes it through a GZipStream into a MemoryStream, closes the gzip stream, then
 * reads the buffer. The two Base64 decompressors reverse this, reading the gzip output in
 * 1024-byte chunks through one UTF-8 Decoder. fnExtractGWAString also retries Base64 decoding
 * after turning spaces into '+'.
 */
using System;
using System.Linq;
using System.Text;

namespace KHelperFunctions
{
    /// <summary>
    /// Gzip and Base64 helpers. Compression encodes text with the given Encoding, which defaults to
    /// UTF-8, and decompression decodes UTF-8.
    /// </summary>
    public class KZip
    {
        /// <summary>
        /// Gives the same output as fnCompressStringData, except that a null input returns null
        /// instead of throwing.
        /// </summary>
        public static string fnCreateGWAString(string strSemicolonSeparatedEmails, Encoding Encoding = null)
        {
            if (strSemicolonSeparatedEmails == null)
            {
                return null;
            }

            string strData = strSemicolonSeparatedEmails;

            Encoding = Encoding ?? Encoding.UTF8;

            byte[] buffer = Encoding.GetBytes(strData);

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress);

            zip.Write(buffer, 0, buffer.Length);
            // Closing the gzip stream writes its final block and footer into ms, so reading ms
            // before this would give incomplete data. ToArray still works on the closed
            // MemoryStream.
            zip.Close();

            return Convert.ToBase64String(ms.ToArray());
        }

        public static string fnExtractGWAString(string strData)
        {
            byte[] gZipeBuffer = null;
            bool bSucceeded = false;
            try
            {                
                gZipeBuffer = Convert.FromBase64String(strData);
                bSucceeded = true;
            }
            catch (Exception)
            {
            }

            if (bSucceeded == false)
            {
                // A '+' in Base64 becomes a space when the text passes through URL form decoding.
                // Putting it back lets "ab+c" that arrived as "ab c" decode.
                strData = strData.Replace(" ", "+");

                try
                {                    
                    gZipeBuffer = Convert.FromBase64String(strData);
                    bSucceeded = true;
                }
                catch (Exception)
                {
                }
            }

            // If both attempts failed, gZipeBuffer is still null and this line throws
            // NullReferenceException.
            byte[] dataBuffer = new byte[gZipeBuffer.Length];
            int asciiValue = 0;
            char character;

            foreach (byte rgByte in gZipeBuffer)
            {
                // Casting a byte to char and back gives the same value, so dataBuffer ends up
                // holding the same bytes as gZipeBuffer.
                character = (char)rgByte;
                dataBuffer[asciiValue++] = (byte)character;
            }

            System.IO.MemoryStream ms = new System.IO.MemoryStream(dataBuffer);
            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress);
            
            // Only the variable is reassigned here, so ms keeps reading the copied bytes while
            // this new array serves as the 1024-byte read buffer.
            dataBuffer = new byte[1024];
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The decoder keeps a character split across two chunks whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            int count;

            // Read returns 0 only at the end of the decompressed data. A chunk may be shorter than
            // 1024 bytes, so only count bytes are decoded.
            while ((count = zip.Read(dataBuffer, 0, dataBuffer.Length)) != 0)
            {
                // GetCharCount counts only the characters completed so far. The bytes of a
                // trailing partial character stay in the decoder for the next chunk.
                char[] chars = new char[decoder.GetCharCount(dataBuffer, 0, count)];
                decoder.GetChars(dataBuffer, 0, count, chars, 0);
                sb.Append(chars);
            }

            zip.Close();
            ms.Close();

            zip.Dispose();
            ms.Dispose();

            return sb.ToString();            
        }

        public static string fnConvertFromBase64(string strData)
        {
            byte[] data = Convert.FromBase64String(strData);
            // Nothing is decompressed here, and bytes above 127 are not ASCII, so they decode to
            // '?'.
            string Decoded = System.Text.Encoding.ASCII.GetString(data);
            return Decoded;
        }

        public static string fnCompressStringData(string strData, Encoding Encoding = null)
        {
            string strCompressedAndBase64EncodedData = "";

            Encoding = Encoding ?? Encoding.UTF8;

            byte[] buffer = Encoding.GetBytes(strData);

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress);

            zip.Write(buffer, 0, buffer.Length);
            zip.Close();
            
            strCompressedAndBase64EncodedData = Convert.ToBase64String(ms.ToArray());
            return strCompressedAndBase64EncodedData;            
        }

        /// <summary>
        /// Works like fnCompressStringData but returns the raw gzip bytes without Base64 encoding.
        /// </summary>
        public static byte[] fnCompressStringDataToBytes(string strData, Encoding Encoding = null)
        {
            Encoding = Encoding ?? Encoding.UTF8;

            byte[] buffer = Encoding.GetBytes(strData);            

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress);

            zip.Write(buffer, 0, buffer.Length);
            zip.Close();

            return ms.ToArray();            
        }

        public static string fnDecompressStringData(string strData)
        {
            // Unlike fnExtractGWAString, there is no retry with spaces replaced, so invalid Base64
            // throws FormatException to the caller.
            byte[] gZipeBuffer = Convert.FromBase64String(strData);
            byte[] dataBuffer = new byte[gZipeBuffer.Length];
            int asciiValue = 0;
            char character;

            foreach (byte rgByte in gZipeBuffer)
            {
                character = (char)rgByte;
                dataBuffer[asciiValue++] = (byte)character;
            }

            System.IO.MemoryStream ms = new System.IO.MemoryStream(dataBuffer);
            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress);

            dataBuffer = new byte[1024];
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The decoder keeps a character split across two chunks whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            int count;

            while ((count = zip.Read(dataBuffer, 0, dataBuffer.Length)) != 0)
            {
                char[] chars = new char[decoder.GetCharCount(dataBuffer, 0, count)];
                decoder.GetChars(dataBuffer, 0, count, chars, 0);
                sb.Append(chars);
            }

            zip.Close();
            ms.Close();

            zip.Dispose();
            ms.Dispose();

            return sb.ToString();            
        }
    }
}
