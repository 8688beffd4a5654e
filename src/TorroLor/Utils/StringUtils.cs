using System;
using System.Text;

namespace TorroLor.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Base64 of the UTF-8 bytes.
        /// </summary>
        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Throws FormatException if the text is not Base64.
        /// </summary>
        public static string FromBase64(this string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
