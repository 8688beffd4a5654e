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
            return string.Equals(serverKey, GetServerKey(input, randKey));
        }
    }
}
