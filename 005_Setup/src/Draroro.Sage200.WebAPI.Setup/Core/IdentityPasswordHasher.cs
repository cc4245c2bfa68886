/*
 * Produces and checks password hashes in one fixed 49-byte layout. Hash draws a random salt,
 * derives the subkey with PBKDF2 and packs both behind a zero marker byte. Verify unpacks that
 * layout and re-derives the subkey from the candidate password using the stored salt.
 */
using System.Security.Cryptography;

namespace Draroro.Sage200.WebAPI.Setup.Core;

/// <summary>ASP.NET Identity's V2 password hash format, as the AspNetUsers.PasswordHash
/// column holds it: base64 of 0x00 | salt(16 bytes) | subkey(32 bytes), the subkey being
/// PBKDF2 with HMAC-SHA1 over 1000 iterations.</summary>
public static class IdentityPasswordHasher
{
    private const int Iterations = 1000;
    private const int SaltSize = 16;
    private const int SubkeySize = 32;

    public static string Hash(string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var subkey = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA1, SubkeySize);
        // 1 + 16 + 32 = 49 bytes. Index 0 is never written, so it stays 0x00 from array creation,
        // which is the marker Verify requires.
        var buffer = new byte[1 + SaltSize + SubkeySize];
        salt.CopyTo(buffer, 1);
        subkey.CopyTo(buffer, 1 + SaltSize);
        return Convert.ToBase64String(buffer);
    }

    public static bool Verify(string hashedPassword, string password)
    {
        byte[] bytes;
        try { bytes = Convert.FromBase64String(hashedPassword); } catch (FormatException) { return false; }
        // Bad base64, a wrong length or a non-zero marker are all reported as a plain mismatch
        // rather than thrown.
        if (bytes.Length != 1 + SaltSize + SubkeySize || bytes[0] != 0x00) return false;

        var salt = bytes.AsSpan(1, SaltSize).ToArray();
        var expected = bytes.AsSpan(1 + SaltSize, SubkeySize);
        var actual = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA1, SubkeySize);
        // Compares the full 32 bytes whatever the position of the first difference.
        return CryptographicOperations.FixedTimeEquals(actual, expected);
    }
}
