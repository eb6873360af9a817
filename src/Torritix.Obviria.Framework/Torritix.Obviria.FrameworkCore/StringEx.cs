using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// String helpers of the logs.
    /// </summary>
    public static class StringEx
    {
        /// <summary>
        /// Removes the characters that XML (and so the XML logs) cannot hold; keeps tabs and line breaks.
        /// </summary>
        public static string SanitizeString(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD) || char.IsSurrogate(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Replaces the user names (and the user part of DOMAIN\user names) in a message with "***".
        /// </summary>
        public static string ObfuscateUserName(this string text, string[] userNames)
        {
            if (string.IsNullOrEmpty(text) || userNames == null)
            {
                return text;
            }

            var names = userNames.Where(n => !string.IsNullOrWhiteSpace(n))
                .SelectMany(n => new[] { n, n.Substring(n.LastIndexOf('\\') + 1) })
                .Where(n => n.Length > 1)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(n => n.Length);
            foreach (var name in names)
            {
                int index;
                while ((index = text.IndexOf(name, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    text = text.Substring(0, index) + "***" + text.Substring(index + name.Length);
                }
            }

            return text;
        }

        /// <summary>
        /// A new line when there is text (the caller appends the text); else an empty string.
        /// </summary>
        public static string InsertNewlineIfStringNotNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : Environment.NewLine;
        }
    }

    /// <summary>
    /// Conversions.
    /// </summary>
    public static class ConvertEx
    {
        /// <summary>
        /// The bytes as upper case hexadecimal digits.
        /// </summary>
        public static string HexStringEncode(byte[] bytes)
        {
            return bytes == null ? null : string.Concat(bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// Version parsing that accepts what vendors write (e.g. "10.0.19045", "A08.1", "1.2.3-beta").
    /// </summary>
    public static class VersionEx
    {
        /// <summary>
        /// The version made of the first (up to four) numbers of the text; throws FormatException when it holds none.
        /// </summary>
        public static Version Parse(string text)
        {
            var numbers = new List<int>();
            foreach (var part in (text ?? string.Empty).Split('.'))
            {
                var digits = new string(part.SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
                if (digits.Length == 0)
                {
                    break;
                }

                numbers.Add(int.Parse(digits, CultureInfo.InvariantCulture));
                if (numbers.Count == 4)
                {
                    break;
                }
            }

            switch (numbers.Count)
            {
                case 0:
                    throw new FormatException("No version in '" + text + "'.");
                case 1:
                    return new Version(numbers[0], 0);
                case 2:
                    return new Version(numbers[0], numbers[1]);
                case 3:
                    return new Version(numbers[0], numbers[1], numbers[2]);
                default:
                    return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
        }
    }

    /// <summary>
    /// SecureString conversions.
    /// </summary>
    public static class SecureStringUtil
    {
        /// <summary>The secure string's characters (empty for null).</summary>
        public static string ConvertSecureStringToString(this SecureString secure)
        {
            if (secure == null || secure.Length == 0)
            {
                return string.Empty;
            }

            var pointer = IntPtr.Zero;
            try
            {
                pointer = Marshal.SecureStringToGlobalAllocUnicode(secure);
                return Marshal.PtrToStringUni(pointer, secure.Length);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(pointer);
                }
            }
        }

        /// <summary>A read-only secure string of the text (empty for null).</summary>
        public static SecureString ConvertStringToSecureString(this string text)
        {
            var secure = new SecureString();
            foreach (var c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }
    }
}
