/*
 * Small string helpers: UTF-8 bytes (null treated as empty), a blank check, stripping line breaks,
 * and a loose test of email shape.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace IxvoNo.Common.Extensions
{
    public static class StringExtensions
    {
        private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static byte[] ToBytes(this string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);

        public static bool IsNonEmptyValue(this string text) => !string.IsNullOrWhiteSpace(text);

        public static string ClearEOL(this string text) => text?.Replace("\r", string.Empty).Replace("\n", string.Empty);

        public static bool IsValidEmail(this string text) => text != null && emailPattern.IsMatch(text.Trim());
    }
}
