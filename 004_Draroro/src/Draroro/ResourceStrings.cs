/*
 * Holds a fixed table of strings keyed by integer id and returns them on request.
 */
using System.Collections.Generic;

namespace Draroro
{
    /// <summary>
    /// The library's string table, looked up by id.
    /// </summary>
    internal static class ResourceStrings
    {
        /// <summary>
        /// The table is private and nothing here changes it after it is initialised.
        /// </summary>
        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            { 35856, "The file '{0}' does not exist." },
            { 35885, "http://www.draroro.com/" },
            { 35891, "Root" },
            { 35916, "/h /t \"{0}\" \"{1}\"" },
            { 35947, "No PDF file has been set to print." },
            { 35955, "Default" },
            { 36017, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths" },
            { 36029, @"{0}\{1}" },
            { 36044, "," },
            { 36080, "{0} is not installed." },
            { 36093, "AcroRd32.exe" },
        };

        public static string GetString(int id)
        {
            // An id missing from the table makes the Dictionary indexer throw KeyNotFoundException
            // rather than return null.
            return Strings[id];
        }
    }
}
