/*
 * Creates and checks password hashes: GetHash uses BCryptHashFunction and GetLHash uses
 * OneWayEncryption. Through DataConvertor, a hash can also be stored encrypted: GetEHash encrypts
 * a fresh hash with the instance's pass phrase, and VerifyEHash decrypts before checking, so both
 * need the same phrase and compressed setting.
 */
using System;
using System.Security;
using System.Threading.Tasks;

namespace BraneTec.Common.core.security;

public class CryptFunctions : DataConvertor, IDisposable
{
    /// <summary>
    /// Each read builds a new instance, so a PassPhrase set through one read is not seen by the
    /// next.
    /// </summary>
    public static CryptFunctions Current => new();
    
    protected BCryptHashFunction Crypt { get; set; }
    protected OneWayEncryption   LCrypt { get; set; }

    public CryptFunctions()
    {
        Crypt  = new BCryptHashFunction();
        LCrypt = new OneWayEncryption();
    }
    
    public async Task<bool> Verify(string pass, string hash)
    {
        try
        {
            // The hash's format picks the verifier, checked in this order. A hash neither one
            // recognizes, or any exception, yields false instead of throwing.
            if (Crypt.IsGeneratedByThisFunction(hash))
                return await Task.Factory.StartNew(() => Crypt.Verify(pass, hash));
            if (LCrypt.IsGeneratedByThisFunction(hash))
                return await Task.Factory.StartNew(() => LCrypt.Verify(pass, hash));
        }
        catch
        {
            // ignored
        }

        return false;
    }
    
    public bool VerifyHash(string pass, string hash)
    {
        return Crypt.Verify(pass, hash);
    }

    public bool VerifyEHash(string pass, string hash)
    {
        // Decrypts the stored form with this instance's pass phrase before verifying, so a wrong
        // phrase throws rather than returning false.
        return Crypt.Verify(pass, StringFromEString(hash));
    }

    public string GetHash(string pass)
    {
        return Crypt.CreateHash(pass);
    }
    
    public string GetLHash(string pass)
    {
        return LCrypt.CreateHash(pass);
    }

    public string GetEHash(string pass)
    {
        return StringToEString(GetHash(pass));
    }

    public virtual void Dispose()
    {
        
    }
    
    public static SecureString ConvertToSecureString(string password)
    {
        if(password == null)
            throw new ArgumentNullException("String cannot be blank");
 
        var securePassword = new SecureString();
 
        foreach (var c in password)
        {
            securePassword.AppendChar(c);
        }
        securePassword.MakeReadOnly();
        return securePassword;
    }

}
