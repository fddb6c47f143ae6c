/*
 * Makes and checks salted PBKDF2-SHA256 password hashes. CreateHash draws a random 16-byte salt
 * and derives 32 bytes with 10,000 iterations; Verify re-derives from the stored salt and
 * compares.
 */
using System;
using System.Security.Cryptography;

namespace BraneTec.Common.core.security;

/// <summary>
/// Salted PBKDF2 password hashes: "$pbkdf2$" + salt + "$" + hash, both in base64
/// </summary>
public class OneWayEncryption
{
    private const string Prefix = "$pbkdf2$";
    private const int Iterations = 10000;

    public string CreateHash(string pass)
    {
        var salt = new byte[16];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(salt);
        }

        return Prefix + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Derive(pass, salt));
    }

    public bool Verify(string pass, string hash)
    {
        var parts = hash.Substring(Prefix.Length).Split('$');
        var expected = Convert.FromBase64String(parts[1]);
        var actual = Derive(pass, Convert.FromBase64String(parts[0]));
        // A length difference is folded into diff, and every byte pair is compared without an
        // early exit, so any mismatch makes the result false.
        var diff = expected.Length ^ actual.Length;
        for (var i = 0; i < expected.Length && i < actual.Length; i++)
            diff |= expected[i] ^ actual[i];
        return diff == 0;
    }

    public bool IsGeneratedByThisFunction(string hash)
    {
        // A well-formed hash splits on '$' into four parts: an empty one before the prefix,
        // "pbkdf2", the salt and the hash.
        return hash != null && hash.StartsWith(Prefix) && hash.Split('$').Length == 4;
    }

    private static byte[] Derive(string pass, byte[] salt)
    {
        using var pbkdf2 = new Rfc2898DeriveBytes(pass, salt, Iterations, HashAlgorithmName.SHA256);
        return pbkdf2.GetBytes(32);
    }
}
