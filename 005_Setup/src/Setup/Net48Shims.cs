/*
 * Each extension block adds a static method to an existing type, so calls written against newer
 * .NET, such as Rfc2898DeriveBytes.Pbkdf2, compile unchanged on net48.
 */
using System.IO.Compression;
using System.Security.Cryptography;

/// <summary>The few newer .NET members Setup calls that no polyfill package serves on net48.</summary>
internal static class Net48Shims
{
    extension(Rfc2898DeriveBytes)
    {
        public static byte[] Pbkdf2(string password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            // The deriver is disposed after a single GetBytes call, so each call derives from its
            // own inputs alone.
            using var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, hashAlgorithm);
            return pbkdf2.GetBytes(outputLength);
        }
    }

    extension(ZipFile)
    {
        public static void ExtractToDirectory(Stream source, string destinationDirectoryName)
        {
            // Disposing the archive also closes the caller's stream, because leaveOpen is not set.
            using var zip = new ZipArchive(source, ZipArchiveMode.Read);
            zip.ExtractToDirectory(destinationDirectoryName);
        }
    }

    extension(Path)
    {
        // On '/' systems only a leading slash counts; otherwise the path needs a drive and
        // separator, as in C:\a, or a UNC prefix as in \\server.
        public static bool IsPathFullyQualified(string path) => Path.DirectorySeparatorChar == '/'
            ? path.StartsWith("/", StringComparison.Ordinal)
            : path.Length >= 3 && path[1] == ':' && path[2] is '\\' or '/' || path.StartsWith(@"\\", StringComparison.Ordinal);
    }

    public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
    {
        var result = new System.Text.StringBuilder();
        int at = 0;
        // Each match moves the scan past the replaced text: "Abab" with "AB" to "x" under
        // OrdinalIgnoreCase finds 0, then 2, and gives "xx".
        for (int found; (found = text.IndexOf(oldValue, at, comparison)) >= 0; at = found + oldValue.Length)
            result.Append(text, at, found - at).Append(newValue);
        // The tail after the last match, or all of the text when nothing matched, is appended
        // unchanged.
        return result.Append(text, at, text.Length - at).ToString();
    }
}
