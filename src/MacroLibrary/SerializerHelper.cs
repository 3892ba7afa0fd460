/*
 * Converts objects and UTF-8 text to base64 strings and back, in three independent pairs. Objects
 * go through MacroFile's binary formatter, text goes through GZip, and text goes through AES under
 * a key hashed with SHA-256. Each decode method reads only what its encode partner wrote:
 * Decompress expects a GZip stream, and Decrypt expects the 16-byte IV that Encrypt puts before
 * the ciphertext.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using DranoBex.Runtime.MacroLibrary;

namespace SerializerHelper
{
    /// <summary>
    /// Binary serialization to a base64 string, through MacroFile's binary formatter.
    /// </summary>
    public static class BinaryFormatterHelper
    {
        public static string Serialized(object target) => MacroFile.BinarySerializerFormatter.formatter.Serializer(target);
        public static T Deserialized<T>(string content) => MacroFile.BinarySerializerFormatter.formatter.Deserializer<T>(content);
    }

    public static class CompressHelper
    {
        public static class GzipHelper
        {
            public static string CompressStringToBase64(string text)
            {
                using var output = new MemoryStream();
                // The GZip stream is disposed before ToArray so that it flushes its last block and
                // trailer into output; reading output inside this block would give truncated data.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
            public static string DecompressBase64ToString(string base64)
            {
                // Text that is not valid base64 throws a FormatException here, before any
                // decompression starts.
                using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
                using var reader = new StreamReader(gzip, Encoding.UTF8);
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// AES with a key derived from the given text (SHA-256); the random IV leads the base64 output.
        /// </summary>
        public static class AESHelper
        {
            static Aes Create(string key)
            {
                var aes = Aes.Create();
                // SHA-256 always yields 32 bytes, so any key text, of any length, gives an AES-256
                // key; a null key is treated as an empty one.
                using (var sha256 = SHA256.Create())
                    aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
                return aes;
            }
            public static string EncryptStringAES(string text, string key)
            {
                using var aes = Create(key);
                // A new random IV on each call makes the same text and key encrypt differently
                // each time; the IV is stored in front of the ciphertext so Decrypt can recover
                // it.
                aes.GenerateIV();
                var plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
            public static string DecryptStringAES(string cipherText, string key)
            {
                using var aes = Create(key);
                var data = Convert.FromBase64String(cipherText);
                // 16 bytes is the AES block size, which is the IV length Encrypt writes; input
                // shorter than that makes Array.Copy throw.
                var iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using var decryptor = aes.CreateDecryptor();
                // A wrong key or altered data normally fails the PKCS7 padding check here and
                // throws a CryptographicException rather than returning garbled text.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
