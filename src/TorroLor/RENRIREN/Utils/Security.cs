using System;
using TorroLor.Utils;

namespace TorroLor.RENRIREN.Utils 
{
    /// <summary>
    /// Security utilities for RENRIREN.
    /// </summary>
    internal class Security
    {
        public Security()
        {
            return;
        }

        /// <summary>
        /// Calculates the server key for requests
        /// </summary>
        /// <param name="input">Request string.</param>
        /// <param name="randKey">Random key.</param>
        /// <param name="format">Output format for string ( {0} is input, {1} is randKey, {2} is key ).</param>
        /// <returns>Server key</returns>
        internal static string GetServerKey(string input, string randKey, string format = "{0}{1}{2}")
        {
            // The placeholders are input, randKey and secret key, in that order. With the default
            // format, "abc", "42" and key "k" hash "abc42k" to lowercase hex MD5.
            var outputString = string.Format(format, input, randKey, Common.SecretKey);
            return TorroLor.Utils.Security.GetMD5Hash(outputString, TorroLor.Utils.Security.MD5Format.lower);
        }

        /// <summary>
        /// Determines if the server key is valid
        /// </summary>
        /// <returns><c>true</c> if this instance is server key valid the specified serverKey input randKey; otherwise, <c>false</c>.</returns>
        /// <param name="serverKey">Server key</param>
        /// <param name="input">Request string.</param>
        /// <param name="randKey">Random identifier.</param>
        internal static bool IsServerKeyValid(string serverKey, string input, string randKey)
        {
            // The comparison is ordinal and case-sensitive, so serverKey must be lowercase hex to
            // match.
            return string.Equals(serverKey, GetServerKey(input, randKey));
        }

        /// <summary>
        /// Hash of a downloaded file in the server's form "prefix-md5", where md5 is taken over the file's md5, prefix and key
        /// </summary>
        /// <returns>Hash string, or empty if there is no such file.</returns>
        internal static string GetMD5Hash(string prefix, string key, string filePath)
        {
            // A missing file yields an empty string, which EqualHashes never counts as equal.
            if (!System.IO.File.Exists(filePath))
            {
                return string.Empty;
            }
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                // The file's MD5 is taken as lowercase hex without dashes, then hashed again with
                // prefix and key appended. For prefix "v1" the result is "v1-" followed by the MD5
                // of fileHash + "v1" + key.
                var fileHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                return prefix + "-" + TorroLor.Utils.Security.GetMD5Hash(fileHash + prefix + key, TorroLor.Utils.Security.MD5Format.lower);
            }
        }

        /// <summary>
        /// Compares two hashes ignoring case; an empty hash equals nothing
        /// </summary>
        internal static bool EqualHashes(string first, string second)
        {
            // A null or empty first value never matches, even against another empty value.
            return !string.IsNullOrEmpty(first) && string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
