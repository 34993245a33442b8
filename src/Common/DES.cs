/*
 * Encrypts UTF-8 text with DES to Base64 and decrypts it back, and hashes text to MD5 hex. Both
 * DES methods read Key on every call and pass the same eight bytes as key and IV. So text decrypts
 * only with the DESKey setting it was encrypted under.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelriDor.MiniAppService.Common
{
    /// <summary>
    /// DES加密算法（CBC模式，密钥取 web.config 的 DESKey 设置）与 MD5
    /// </summary>
    public static class DES
    {
        private static byte[] Key
        {
            // The setting is padded with spaces or cut to exactly eight characters, e.g.
            // "abcdefghij" becomes "abcdefgh". DES needs an 8-byte key, which eight characters
            // give only when all are ASCII.
            get { return Encoding.UTF8.GetBytes((ConfigurationManager.AppSettings["DESKey"] ?? string.Empty).PadRight(8).Substring(0, 8)); }
        }

        /// <summary>
        /// DES加密，返回Base64
        /// </summary>
        public static string EncryptDES(string encryptString)
        {
            using (var provider = new DESCryptoServiceProvider())
            using (var memoryStream = new MemoryStream())
            {
                // The CryptoStream must be disposed before memoryStream is read, because disposing
                // writes the final padded block; ToArray still works on the closed MemoryStream.
                using (var cryptoStream = new CryptoStream(memoryStream, provider.CreateEncryptor(Key, Key), CryptoStreamMode.Write))
                {
                    byte[] input = Encoding.UTF8.GetBytes(encryptString);
                    cryptoStream.Write(input, 0, input.Length);
                }
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// DES解密（EncryptDES 的逆运算）
        /// </summary>
        public static string DecryptDES(string decryptString)
        {
            using (var provider = new DESCryptoServiceProvider())
            using (var memoryStream = new MemoryStream())
            {
                // A wrong key or damaged data usually makes removing the padding at dispose throw,
                // and bad Base64 throws FormatException.
                using (var cryptoStream = new CryptoStream(memoryStream, provider.CreateDecryptor(Key, Key), CryptoStreamMode.Write))
                {
                    byte[] input = Convert.FromBase64String(decryptString);
                    cryptoStream.Write(input, 0, input.Length);
                }
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// MD5，32位小写十六进制
        /// </summary>
        public static string MD5Encrypt(string str)
        {
            using (var md5 = MD5.Create())
            {
                var builder = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(str)))
                {
                    // Each of the 16 hash bytes becomes two lowercase hex digits, e.g. byte 10
                    // gives "0a".
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
