using System.Text;
using System.Text.RegularExpressions;

namespace IxvoNo.Common.Extensions
{
    public static class StringExtensions
    {
        public static byte[] ToBytes(this string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);

        public static bool IsNonEmptyValue(this string text) => !string.IsNullOrWhiteSpace(text);

        public static bool IsValidEmail(this string text) => text != null && Regex.IsMatch(text.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
