using System.Security.Cryptography;
using System.Text;

namespace TorroLor.Utils
{
    public static class Security
    {
        /// <summary>
        /// Letter case of the hex digits.
        /// </summary>
        public enum MD5Format
        {
            lower,
            upper
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of input as 32 hex digits; null hashes as an empty string.
        /// </summary>
        public static string GetMD5Hash(string input, MD5Format format)
        {
            byte[] hash;
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
            }
            var builder = new StringBuilder(hash.Length * 2);
            var digits = format == MD5Format.upper ? "X2" : "x2";
            for (int i = 0; i < hash.Length; i++)
            {
                builder.Append(hash[i].ToString(digits));
            }
            return builder.ToString();
        }
    }
}
