using System;

namespace Draroro.CSV {
    public partial class Export<T> where T : class {

        /// <summary>
        /// Formats one value as a CSV field, quoting it when it holds the separator, a quote or a line break
        /// </summary>
        private string CsvFormat(object value) {
            if (value == null) return string.Empty;
            var text = value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString();
            if (text.IndexOfAny(new[] { ResourceStrings.GetString(36044)[0], '"', '\r', '\n' }) < 0) return text;
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
