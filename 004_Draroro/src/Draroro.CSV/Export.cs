using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using NLog;
using Draroro;

namespace Draroro.CSV {
    /// <summary>
    /// Export to a CSV format the list of objects passed in the constructor
    /// </summary>
    /// <typeparam name="T">Object to export</typeparam>
    public partial class Export<T> where T : class {

        /// <summary>
        /// List of objects to export
        /// </summary>
        public List<T> Objects;

        /// <summary>
        /// Default constructor with one parameter as the objects to export
        /// </summary>
        /// <param name="objects">Objects that were selected to be exported</param>
        public Export(List<T> objects) {
            this.Objects = objects;
        }

        /// <summary>
        /// Does the export of the objects from the default constructor with header lines
        /// </summary>
        /// <returns>An export string</returns>
        public string DoExport() {
            return this.DoExport(true);
        }

        /// <summary>
        /// Does the export of the objects from the default constructor 
        /// </summary>
        /// <param name="includeHeaderLine">Set to false to remove the header line</param>
        /// <returns>An export string</returns>
        public string DoExport(bool includeHeaderLine) {
            var sb = new StringBuilder();

            var properties = typeof(T).GetProperties();

            // Add header row
            if (includeHeaderLine) {
                foreach (var prop in properties) {
                    sb.Append(prop.Name).Append(ResourceStrings.GetString(36044));
                }
                sb.Remove(sb.Length - 1, 1).AppendLine();
            }

            foreach (var o in Objects) {
                foreach (var prop in properties) {
                    sb.Append(this.CsvFormat(prop.GetValue(o, null))).Append(ResourceStrings.GetString(36044));
                }
                sb.Remove(sb.Length - 1, 1).AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Export the objects to view it in excel on the local drive
        /// </summary>
        /// <param name="path">Full path with the file extension</param>
        /// <param name="IncludeHeaderLine">Includes a header row with the column name</param>
        public void ExportToFile(string path, bool IncludeHeaderLine) {
            File.WriteAllText(path, this.DoExport(IncludeHeaderLine));
        }

        /// <summary>
        /// Export to a byte stream
        /// </summary>
        /// <param name="IncludeHeaderLine">Includes a header row with the column name</param>
        /// <returns>Byte stream</returns>
        public byte[] ExportToBytes(bool IncludeHeaderLine) {
            return Encoding.UTF8.GetBytes(this.DoExport(IncludeHeaderLine));
        }
    }
}
