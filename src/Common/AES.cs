/*
 * Encrypts and decrypts strings with RijndaelManaged using a 128-bit block. AesEncryptor_Base64
 * and AesDecryptor_Base64 form a pair that uses ECB with PKCS7. Both pass the key through GetKey
 * to get 32 characters, so text encrypted by one decrypts with the other when given the same key
 * string. Any exception inside either of them yields null. TTSSODescrypt is a separate
 * decrypt-only path that keeps the provider's default mode and padding, builds a 16-byte key and
 * IV with GetLegalKey and GetLegalIV, and lets exceptions reach the caller.
 */
using System.Security.Cryptography;
using System.Text;

namespace TelriDor.MiniAppService.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// AES加密算法(加密/解密/)(使用ECB模式和PKCS7标准)
    /// </summary>
    public class AES
    {
        /// <summary>
        /// AES加密(无向量)
        /// </summary>
        /// <param name="EncryptStr">明文（待加密）</param>
        /// <param name="Key">密钥</param>
        /// <returns></returns>
        public static string AesEncryptor_Base64(string EncryptStr, string Key)
        {
            try
            {
                // GetKey pads or cuts the key to 32 characters, so an ASCII key encodes to 32
                // UTF-8 bytes and gives AES-256. A key with non-ASCII characters encodes to more
                // than 32 bytes, which the Key setter rejects, and a null key throws inside
                // GetKey; in both cases the method returns null.
                Key = GetKey(Key);
                byte[] keyArray = UTF8Encoding.UTF8.GetBytes(Key);
                byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(EncryptStr);

                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = keyArray;
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = rDel.CreateEncryptor();
                // PKCS7 padding rounds the output up to the next multiple of 16 bytes, so 5 input
                // bytes become 16 and 16 input bytes become 32.
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="DecryptStr">密文</param>
        /// <param name="Key">密匙</param>
        /// <returns></returns>
        public static string AesDecryptor_Base64(string DecryptStr, string Key, bool isNeed32 = true)
        {
            try
            {
                // With isNeed32 false the key is used unchanged, so its UTF-8 form must be 16, 24
                // or 32 bytes, or the call returns null.
                if (isNeed32)
                    Key = GetKey(Key);
                byte[] keyArray = UTF8Encoding.UTF8.GetBytes(Key);
                byte[] toEncryptArray = Convert.FromBase64String(DecryptStr);

                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = keyArray;
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = rDel.CreateDecryptor();
                // Padding is checked and stripped here, so a wrong key or altered ciphertext
                // usually throws and ends in null.
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return UTF8Encoding.UTF8.GetString(resultArray);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// AES 解密
        /// </summary>
        /// <param name="Source">源数据</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">偏移量向量，默认有值</param>
        /// <returns></returns>
        public static string TTSSODescrypt(string Source, string key, string iv = "")
        {
            //为空直接返回
            if (string.IsNullOrWhiteSpace(Source)) return string.Empty;
            // Mode and Padding are left unset, so the provider defaults apply (CBC with PKCS7),
            // unlike the ECB pair above.
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                //把Base64 String 转换成原来的 byte[]
                byte[] source = Convert.FromBase64String(Source);
                using (MemoryStream memoryStream = new MemoryStream(source, 0, source.Length))
                {
                    rijndaelManaged.Key = GetLegalKey(key);
                    rijndaelManaged.IV = GetLegalIV(iv);
                    // StreamReader reads the decrypted bytes as UTF-8 unless a byte-order mark
                    // names another encoding.
                    var streamReader = new StreamReader(
                                        new CryptoStream(memoryStream,
                                        rijndaelManaged.CreateDecryptor(),
                                        CryptoStreamMode.Read)).ReadToEnd();
                    return streamReader;
                }
            }
        }

        /// <summary>
        /// 从Rijndael 代码重载 拿到参数
        /// </summary>
        /// <param name="iv"></param>
        /// <returns></returns>
        private static byte[] GetLegalIV(string iv = "")
        {
            // An empty or whitespace iv falls back to the built-in string, which is longer than 16
            // characters and so is cut to its first 16.
            string text = string.IsNullOrWhiteSpace(iv) ? "E4ghj*Ghg7!rNIfb&95GUY86GfghUb#er57HBh(u%g6HJ($jhWk7&!hg4ui%$hjk" : iv;
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                //密钥的大小
                rijndaelManaged.KeySize = 128;
                //随机生成偏移向量
                rijndaelManaged.GenerateIV();
                // The IV length follows the 128-bit block size, which is 16 bytes; the generated
                // IV is used only to read that length.
                int length = rijndaelManaged.IV.Length;
                if (text.Length > length)
                {
                    text = text.Substring(0, length);
                }
                else if (text.Length < length)
                {
                    text = text.PadRight(length, ' ');
                }
                // ASCII turns each non-ASCII character into one '?', so the result stays exactly
                // 16 bytes.
                return ASCIIEncoding.ASCII.GetBytes(text);
            }
        }

        /// <summary>
        /// 从Rijndael 代码重载 拿到参数
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        private static byte[] GetLegalKey(string Key)
        {
            using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
            {
                //密钥的大小
                rijndaelManaged.KeySize = 128;
                string text = Key;
                //随机生成一个密钥
                rijndaelManaged.GenerateKey();
                // KeySize 128 makes the generated key 16 bytes, so "secret" gets ten trailing
                // spaces and a 20-character key loses its last four. A null key throws at
                // text.Length.
                int length = rijndaelManaged.Key.Length;
                if (text.Length > length)
                {
                    text = text.Substring(0, length);
                }
                else if (text.Length < length)
                {
                    text = text.PadRight(length, ' ');
                }
                return ASCIIEncoding.ASCII.GetBytes(text);
            }
        }

        /// <summary>
        /// 获取32密钥，密钥不足32补充 不足32补充空格
        /// </summary>
        /// <param name="key">原密钥</param>
        /// <returns>返回32位密钥</returns>
        public static string GetKey(string key)
        {
            // For example, "abc" gets 29 spaces, while a 40-character key skips the loop and the
            // Substring keeps its first 32. A null key throws here.
            while (key.Length < 32)
            {
                key += " ";
            }

            key = key.Substring(0, 32);

            return key;
        }
    }


}
