/*
 * Builds random codes from fixed alphabets and masks email addresses for display. Both
 * random-string methods draw every character through NextIndex, which takes unbiased indexes from
 * a cryptographic generator.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TELVILIO.Common.Extension
{
    public static class OtherExtension
    {
        /// <summary>
        /// Draws from 36 symbols (digits and uppercase letters). A length of zero or less yields an
        /// empty string.
        /// </summary>
        public static string RandomString(int length)
        {
            const string valid = "0123456789QWERTYUIOPASDFGHJKLZXCVBNM";
            using (var random = RandomNumberGenerator.Create())
            {
                var builder = new StringBuilder();
                for (int i = 0; i < length; i++)
                {
                    char c = valid[NextIndex(random, valid.Length)];
                    builder.Append(c);
                }
                return builder.ToString();
            }
        }

        public static string RandomNumber(int length)
        {
            const string valid = "0123456789";
            using (var random = RandomNumberGenerator.Create())
            {
                var builder = new StringBuilder();
                for (int i = 0; i < length; i++)
                {
                    char c = valid[NextIndex(random, valid.Length)];
                    builder.Append(c);
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Rejects any draw at or above the largest multiple of maxExclusive so that every index is
        /// equally likely. For 36, MaxValue % 36 is 3, so limit is 4294967292 (36 × 119304647).
        /// </summary>
        private static int NextIndex(RandomNumberGenerator random, int maxExclusive)
        {
            var buffer = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxExclusive);
            uint value;
            do
            {
                random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return (int)(value % (uint)maxExclusive);
        }

        public static string MaskEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            int atIndex = email.IndexOf('@');
            // Rejects a missing '@' (-1) or one at index 0 or 1, so the username always has at
            // least two characters.
            if (atIndex <= 1)
            {
                throw new ArgumentException("Email format is not valid.");
            }

            string username = email.Substring(0, atIndex);
            string domain = email.Substring(atIndex + 1);

            // Keeps the first and last username characters, so "john" becomes "j**n" and a
            // two-character name becomes "a*".
            string maskedUsername = username.Length > 2 ? username.Substring(0, 1) + new string('*', username.Length - 2) + username.Substring(username.Length - 1) : username.Substring(0, 1) + "*";
            // Masks the domain only up to its first dot, so "mail.com" becomes "m***.com". A
            // domain with no dot, or one that starts with a dot, gives a negative count and throws
            // ArgumentOutOfRangeException.
            string maskedDomain = domain.Substring(0, 1) + new string('*', domain.IndexOf('.') - 1) + domain.Substring(domain.IndexOf('.'));

            return maskedUsername + "@" + maskedDomain;
        }
    }
}
