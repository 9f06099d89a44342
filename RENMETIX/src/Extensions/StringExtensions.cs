namespace RENMETIX.Extensions
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class StringExtensions
    {
        /// <summary>
        /// Wildcard match ignoring case: '*' stands for any run of characters, '?' for one.
        /// </summary>
        public static bool Like(this string value, string pattern)
        {
            if (value == null || pattern == null)
                return false;

            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// Replaces each character that a file name may not hold with '_'.
        /// </summary>
        public static string MakeValidFileName(this string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Hex of the SHA-256 hash of the string's UTF-8 bytes, the same on every platform.
        /// </summary>
        public static string GetHashString(this string value)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The messages of the exception and of its inner exceptions, one a line, followed by the
        /// stack trace when asked.
        /// </summary>
        public static string GetFullMessage(this Exception exception, bool includeStackTrace)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            var builder = new StringBuilder();
            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                if (builder.Length > 0)
                    builder.AppendLine();
                builder.Append(ex.Message);
            }

            if (includeStackTrace)
                builder.AppendLine().Append(exception.ToString());

            return builder.ToString();
        }
    }
}
