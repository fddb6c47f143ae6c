namespace BraneTec.Common.core.security;

/// <summary>
/// Encryption of strings, bytes and objects with the pass phrase
/// </summary>
public interface IDataConvertor
{
    string PassPhrase { get; set; }

    string EStringFromObject(object obj, bool compressed = true);

    T? ObjectFromEString<T>(string cipherText, bool compressed = true);

    string StringToEString(string plainText, bool compressed = true);

    string StringFromEString(string cipherText, bool compressed = true);

    byte[] BytesFromObject(object? obj, bool compressed = true);

    T? ObjectFromEBytes<T>(byte[] bytes, bool compressed = true);
}
