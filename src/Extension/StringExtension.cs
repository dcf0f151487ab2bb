using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace quameVik.CoreCefSharp.Extension
{
    public static class StringExtension
    {
        private static readonly Regex SchemeRegex = new Regex(@"^[a-zA-Z][a-zA-Z0-9+.\-]*:(?!\d)");

        private static readonly Regex UnparsableRegex = new Regex(@"[\u0000-\u0008\u000B\u000C\u000E-\u001F\uFEFF]");

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StartsWithIgnoreCase(this string value, string prefix)
        {
            return value != null && prefix != null && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainIgnoreCase(this string value, string part)
        {
            return value != null && part != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsDigit(this string value)
        {
            return !value.IsEmpty() && value.All(char.IsDigit);
        }

        public static int Convert2Int(this string value)
        {
            return int.TryParse(value, out var result) ? result : 0;
        }

        /// <summary>
        ///     An absolute address: a scheme stays, a rooted path becomes a file address, else http://
        /// </summary>
        public static string FormatUrl(this string url)
        {
            url = url.Trim();
            if (Path.IsPathRooted(url)) return new Uri(Path.GetFullPath(url)).AbsoluteUri;
            return SchemeRegex.IsMatch(url) ? url : "http://" + url;
        }

        /// <summary>
        ///     Drops the byte order mark, control characters and surrounding white space
        /// </summary>
        public static string CleanJsonForParsing(this string text)
        {
            return text == null ? null : UnparsableRegex.Replace(text, "").Trim();
        }

        public static string Md5(this string value)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? ""));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
