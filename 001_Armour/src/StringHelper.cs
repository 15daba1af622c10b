using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Armour
{
    /// <summary>
    /// A container for common string helper methods.
    /// </summary>
    public static class StringHelper
    {
        #region Public methods

        /// <summary>
        /// Generates a new random UUID.
        /// </summary>
        /// <returns>A string such as "0f8fad5b-d9cb-469f-a165-70867728950e".</returns>
        public static string GenerateUUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Makes a value safe to use inside an HTTP header such as the user agent.
        /// </summary>
        /// <param name="input">The value to clean.</param>
        /// <returns>The value with every character other than ASCII letters, digits, '-', '_' and '.' replaced by '_'.</returns>
        public static string MakeSafeForHTTP(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var sb = new StringBuilder(input.Length);
            foreach (char c in input)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                    sb.Append(c);
                else
                    sb.Append('_');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes a string as UTF-8 in Base64.
        /// </summary>
        /// <param name="data">The text to encode; null encodes as an empty string.</param>
        /// <returns>The Base64 string.</returns>
        public static string EncodeBase64(string data)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        /// <summary>
        /// Decodes a Base64 string holding UTF-8 text.
        /// </summary>
        /// <param name="data">The Base64 string.</param>
        /// <returns>The decoded text, or an empty string when the input is empty or not valid Base64.</returns>
        public static string DecodeBase64(string data)
        {
            if (string.IsNullOrEmpty(data))
                return string.Empty;

            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(data));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first line of a text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The text up to the first line break, or an empty string for a null text.</returns>
        public static string ExtractFirstLine(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            int index = text.IndexOfAny(new[] { '\r', '\n' });
            return index < 0 ? text : text.Substring(0, index);
        }

        /// <summary>
        /// Generates a random string of lower-case letters.
        /// </summary>
        /// <param name="length">The number of characters.</param>
        /// <returns>A string such as "qwhzkd" for a length of 6.</returns>
        public static string RandomStringLower(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz";

            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            var sb = new StringBuilder(length);
            foreach (byte b in bytes)
            {
                sb.Append(chars[b % chars.Length]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the query part of a URI into its parameters.
        /// </summary>
        /// <param name="query">The query, with or without the leading '?'.</param>
        /// <returns>The unescaped parameters by name; a name given twice keeps its last value and a name without '=' gets an empty value.</returns>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query))
                return result;

            // '+' is left as is, as Base64 values in links carry it.
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0)
                    continue;

                int index = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(index < 0 ? pair : pair.Substring(0, index));
                string value = index < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(index + 1));
                result[name] = value;
            }
            return result;
        }

        #endregion
    }
}
