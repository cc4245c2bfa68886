using System.Text.RegularExpressions;

namespace Draroro
{
    public static class Extensions
    {
        /// <summary>
        /// Splits a camel-case name into words: "BatchStockTransfer" becomes "Batch Stock Transfer".
        /// </summary>
        public static string CamelSplit(string Text)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return Text;
            }

            return Regex.Replace(Text, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
        }

        /// <summary>
        /// The text cut to at most MaxLength characters.
        /// </summary>
        public static string RestrictTo(this string Text, int MaxLength)
        {
            if (Text == null || Text.Length <= MaxLength)
            {
                return Text;
            }

            return Text.Substring(0, MaxLength);
        }
    }
}
