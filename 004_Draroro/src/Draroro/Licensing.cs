using System.Security.Cryptography;

namespace Draroro
{
    /// <summary>
    /// Reads the licences that Draroro's licence server issues.
    /// </summary>
    public static class Licensing
    {
        /// <summary>
        /// Decrypts a licence into its text ("features|serial|expiry|channels|carriers|AIusers").
        /// Licences are encrypted with Draroro's own key, which is not part of this source,
        /// so no licence can be read here: every licence is refused.
        /// </summary>
        public static string Decrypt(string Text)
        {
            throw new CryptographicException("The license cannot be read: the Draroro license key is not part of this build.");
        }
    }
}
