/*
 * Hashes and checks passwords through BCrypt.Net, and recognises BCrypt hashes by their "$2"
 * prefix so callers can choose this verifier.
 */
namespace BraneTec.Common.core.security;

/// <summary>
/// Password hashes made with BCrypt
/// </summary>
public class BCryptHashFunction
{
    public string CreateHash(string pass)
    {
        return BCrypt.Net.BCrypt.HashPassword(pass);
    }

    public bool Verify(string pass, string hash)
    {
        return BCrypt.Net.BCrypt.Verify(pass, hash);
    }

    public bool IsGeneratedByThisFunction(string hash)
    {
        return hash != null && hash.StartsWith("$2");
    }
}
