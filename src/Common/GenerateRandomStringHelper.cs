/*
 * Builds a random string of the requested length from uppercase letters and digits, drawing each
 * character from a cryptographic random number generator. A length of zero or less yields an empty
 * string.
 */
namespace TelriDor.MiniAppService.Common
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public class GenerateRandomStringHelper
    {
        public static string GenerateRandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder sb = new StringBuilder();
            using (RandomNumberGenerator ran = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < length; i++)
                {
                    ran.GetBytes(buffer);
                    // Four random bytes are read as an unsigned 32-bit number and reduced modulo
                    // 36 to pick a character. For example, 100 % 36 = 28, which selects '2', since
                    // 'A' to 'Z' take indexes 0 to 25.
                    int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length);
                    sb.Append(chars[index]);
                }
            }
            return sb.ToString();
        }
    }
}
