/*
 * Hashes UTF-8 text with MD5 and returns the 16-byte digest as 32 lowercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace TELVILIO.Common
{
    public static class Encryptor
    {
        public static string ToMD5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var builder = new StringBuilder();
                foreach (var b in hash)
                {
                    // The x2 format pads each byte to two digits, so byte 5 becomes 05 and the
                    // length stays fixed.
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
