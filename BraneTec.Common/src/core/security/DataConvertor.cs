/*
 * Turns strings, byte arrays and objects into encrypted, optionally gzip-compressed bytes or
 * Base64 text, and back again. Objects first become BSON through Newtonsoft.Json. Every encoding
 * path meets in BytesToEBytes, which derives an AES key and IV from the current pass phrase,
 * encrypts, and zips when compressed is true; BytesFromEBytes undoes these steps in reverse order.
 * The pass phrase is the only shared state, so decoding needs the same phrase and the same
 * compressed flag that encoding used. Each method wraps failures in a plain Exception that keeps
 * the cause as its inner exception.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace BraneTec.Common.core.security;

public abstract class DataConvertor : IDataConvertor
{
    public bool IsDefaultPass { get; set; }
    
    /// <summary>
    /// Falls back to PmToSay whenever the stored phrase is empty or whitespace, so key derivation
    /// always has a phrase to start from.
    /// </summary>
    private string MToSay
    {
        get => string.IsNullOrWhiteSpace(_mToSay) ? PmToSay : _mToSay;
        set => _mToSay = value;
    }

    private string PmToSay { get; }
    private string _mToSay = string.Empty;

    /// <summary>
    /// Builds PmToSay once per instance from a fixed table of character codes; it is the phrase in
    /// effect until PassPhrase is given a non-blank value.
    /// </summary>
    internal DataConvertor()
    {
        var sb = new StringBuilder();
        foreach (var t in new[]{ 80, 76, 65, 67, 69, 72, 79, 76, 68, 69, 82, 95, 75, 69, 89 })
        {
            sb.Append((char)t);
        }
        PmToSay = sb.ToString();
    }

    public string PassPhrase
    {
        get => MToSay;
        // Blank or whitespace values are ignored rather than stored, so once a phrase is set it
        // cannot be reset to the fallback through this property.
        set
        {
            if (string.IsNullOrWhiteSpace(value))
                return;
            MToSay = value;
        }
    }

    #region EString

    /// <summary>
    /// Serializes obj to BSON and then encrypts it; ObjectFromEString with the same type and
    /// compressed flag reverses this.
    /// </summary>
    public string EStringFromObject(object obj, bool compressed = true)
    {
        try
        {
            return BytesToEString(ConvertToBytes(obj), compressed);
        }
        catch (Exception e)
        {
            throw new Exception("EStringFromObject cannot execute", e);
        }
    }
    
    public T? ObjectFromEString<T>(string cipherText, bool compressed = true)
    {
        try
        {
            return ConvertToObject<T>(BytesFromEString(cipherText, compressed));
        }
        catch (Exception e)
        {
            throw new Exception("ObjectFromEString unknown clip object format", e);
        }
    }
    
    public string StringToEString(string plainText, bool compressed = true)
    {
        try
        {
            // Null and empty text are both rejected with ArgumentNullException, which the catch
            // below wraps, so callers see a plain Exception whose inner exception holds it.
            if(plainText == null || plainText.Length<=0)
                throw new ArgumentNullException(nameof(plainText));
            return System.Convert.ToBase64String(BytesToEBytes(Encoding.UTF8.GetBytes(plainText), compressed));
        }
        catch (Exception e)
        {
            throw new Exception("StringToEString cannot execute", e);
        }
    }
    
    public string StringFromEString(string cipherText, bool compressed = true)
    {
        try
        {
            // Undoes StringToEString in reverse: Base64 decode, then unzip and decrypt inside
            // BytesFromEBytes, then UTF-8 decode.
            var cipherBytes = System.Convert.FromBase64String(cipherText);
            var plainBytes = BytesFromEBytes(cipherBytes, compressed);
            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (Exception e)
        {
            throw new Exception("StringFromEString cannot execute", e);
        }
    }

    public byte[] StringToEBytes(string plainText, bool compressed = true)
    {
        try
        {
            if(plainText == null || plainText.Length<=0)
                throw new ArgumentNullException(nameof(plainText));
            return BytesToEBytes(Encoding.UTF8.GetBytes(plainText), compressed);
        }
        catch (Exception e)
        {
            throw new Exception("StringToEBytes cannot execute", e);
        }
    }
    
    public string BytesToEString(byte[] bytes, bool compressed = true)
    {
        try
        {
            // An empty array is refused here, just as empty text is in StringToEString.
            if(bytes == null || bytes.Length == 0)
                throw new ArgumentNullException(nameof(bytes));
            return System.Convert.ToBase64String(BytesToEBytes(bytes, compressed));
        }
        catch (Exception e)
        {
            throw new Exception("BytesToEString cannot execute", e);
        }
    }
    
    public byte[] BytesFromEString(string cipherText, bool compressed = true)
    {
        try
        {
            return BytesFromEBytes(System.Convert.FromBase64String(cipherText), compressed);
        }
        catch (Exception e)
        {
            throw new Exception("BytesFromEString cannot execute", e);
        }
    }
    public T? ObjectFromEBytes<T>(byte[] bytes, bool compressed = true)
    {
        try
        {
            return ConvertToObject<T>(BytesFromEBytes(bytes, compressed));
        }
        catch (Exception e)
        {
            throw new Exception("ObjectFromEBytes cannot execute", e);
        }
    }
    
    
    
    public byte[] BytesToEBytes(byte[] bytes, bool compressed = true)
    {
        try
        {
            byte[] encrypted;
            try
            {
                var rijAlg = new RijndaelManaged();
                // CheckPass pads short phrases before derivation; BytesFromEBytes applies the same
                // padding, which is what lets both sides reach the same key.
                var pdb = DerivePass(CheckPass(MToSay));

                using (var aesAlg = new AesManaged())
                {
                    // Key and IV come from one derived byte stream in a fixed order: the key
                    // first, then the IV. With RijndaelManaged's default sizes of 256 and 128
                    // bits, that is 32 key bytes followed by 16 IV bytes. BytesFromEBytes reads
                    // them in the same order to rebuild the identical pair.
                    aesAlg.Key = pdb.GetBytes(rijAlg.KeySize / 8);
                    aesAlg.IV = pdb.GetBytes(rijAlg.BlockSize / 8);

                    var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                    using (var msEncrypt = new MemoryStream())
                    {
                        
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (var bw = new BinaryWriter(csEncrypt))
                            {
                                // BinaryWriter writes the raw bytes with no length prefix, and
                                // disposing it closes the CryptoStream, which writes the final
                                // padded block.
                                bw.Write(bytes);
                            }
                            // Taken only after the writer and CryptoStream have closed, so that
                            // the final block is included; MemoryStream.ToArray still works on a
                            // closed stream.
                            encrypted = msEncrypt.ToArray();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure here is wrapped, then wrapped again by the outer catch, so the root
                // cause sits two levels down in InnerException.
                throw new Exception("public byte[] BytesToEBytes(byte[] bytes, bool compressed = true) in cannot execute", e);
            }
            // Compression is applied to the ciphertext, not the plaintext, which is why
            // BytesFromEBytes unzips before it decrypts.
            return compressed ? Zip(encrypted) : encrypted;
        }
        catch (Exception e)
        {
            throw new Exception("public byte[] BytesToEBytes(byte[] bytes, bool compressed = true) out cannot execute", e);
        }
    }
    
    public string StringFromEBytes(byte[] bytes, bool compressed = true)
    {
        try
        {
            return Encoding.UTF8.GetString(BytesFromEBytes(bytes, compressed));
        }
        catch (Exception e)
        {
            throw new Exception("StringFromEBytes cannot execute", e);
        }
    }
    
    public byte[] BytesFromObject(object? obj, bool compressed = true)
    {
        try
        {
            return BytesToEBytes(ConvertToBytes(obj), compressed);
        }
        catch (Exception e)
        {
            throw new Exception("public byte[] BytesFromObject(object obj, bool compressed = true) cannot execute", e);
        }
        
    }
    
    public byte[] BytesFromEBytes(byte[] bytes, bool compressed = true)
    {
        try
        {
            // Reads the phrase once and pads it the same way BytesToEBytes does, so both derive
            // the same key and IV.
            var passToSay = CheckPass(MToSay);
            byte[] plain;
            try
            {
                var rijAlg = new RijndaelManaged();
                var pdb = DerivePass(passToSay);
                //Description of the used algorithm in https://msdn.microsoft.com/en-us/library/system.security.cryptography.aesmanaged(v=vs.110).aspx
                using (var aesAlg = new AesManaged{
                           Key = pdb.GetBytes(rijAlg.KeySize / 8),
                           IV = pdb.GetBytes(rijAlg.BlockSize / 8)
                       })
                {
                    var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    // When compressed is true the input must be gzip data, and the unzipped bytes
                    // are the ciphertext. A failure in unzipping or decrypting is reported as
                    // "cannot Create Decryptor", whichever step failed.
                    using (var msDecrypt = new MemoryStream(compressed ? Unzip(bytes) : bytes))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (var msPlain = new MemoryStream())
                            {
                                // Decryption happens during the copy; padding is checked and
                                // stripped when the CryptoStream reaches the end of its input.
                                csDecrypt.CopyTo(msPlain);
                                plain = msPlain.ToArray();
                            }   
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("BytesFromEBytes cannot Create Decryptor", e);
            }

            return plain;
        }
        catch (Exception e)
        {
            throw new Exception("BytesFromEBytes cannot execute", e);
        }
    }

    
    
    #endregion
    
    #region Internals

    private Rfc2898DeriveBytes DerivePass(string pass)
    {
        try
        {
            var bytes = Encoding.UTF8.GetBytes(pass);
            // The phrase's own UTF-8 bytes serve as the salt, so a given phrase always derives the
            // same key and IV. Rfc2898DeriveBytes rejects salts under 8 bytes, which the padding
            // in CheckPass guards against.
            return new Rfc2898DeriveBytes(pass, bytes);
        }
        catch (Exception e)
        {
            throw new Exception("BytesFromEBytes cannot execute", e);
        }
    }
    
    private byte[] Zip(byte[] bytes)
    {
        try
        {
            using var srcMs = new MemoryStream(bytes);
            using var destMs = new MemoryStream();
            // The GZipStream is disposed before ToArray so that it flushes its last compressed
            // data and gzip footer into destMs.
            using (var gs = new GZipStream(destMs, CompressionMode.Compress))
            {
                CopyTo(srcMs, gs);
            }
            return destMs.ToArray();
        }
        catch (Exception e)
        {
            throw new Exception("Zip cannot execute", e);
        }
    }
    
    private byte[] Unzip(byte[] bytes)
    {
        try
        {
            using var srcMs = new MemoryStream(bytes);
            using var destMs = new MemoryStream();
            using (var gs = new GZipStream(srcMs, CompressionMode.Decompress))
            {
                // Decompresses into destMs until the gzip stream has no more data.
                CopyTo(gs, destMs);
            }
            return destMs.ToArray();
        }
        catch (Exception e)
        {
            throw new Exception("Unzip cannot execute", e);
        }
    }

    private void CopyTo(Stream src, Stream dest)
    {
        try
        {
            var bytes = new byte[4096];
        
            int cnt;

            // Copies in 4096-byte chunks until Read returns 0, writing only the cnt bytes actually
            // read, since a read can fill less than the whole buffer.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
                dest.Write(bytes, 0, cnt);
            }
        }
        catch (Exception e)
        {
            throw new Exception("CopyTo cannot execute", e);
        }
    }
    
    public byte[] ConvertToBytes<T>(T value)
    {
        try
        {
            using var memoryStream = new MemoryStream();
            using var writer = new BsonDataWriter(memoryStream);
            var serializer = new JsonSerializer();
            // Uses default serializer settings, so no type names are embedded, and ConvertToObject
            // relies on the caller passing the right T.
            serializer.Serialize(writer, value);
            return memoryStream.ToArray();
        }
        catch (Exception e)
        {
            throw new Exception("public byte[] ConvertToBytes<T>(T value) cannot execute", e);
        }
    }
    
    public T? ConvertToObject<T>(byte[] data)
    {
        try
        {
            using var memoryStream = new MemoryStream(data);
            using var reader = new BsonDataReader(memoryStream);

            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(reader);
        }
        catch (Exception e)
        {
            throw new Exception("ConvertToObject cannot execute", e);
        }
    }
    
    private string CheckPass(string pass)
    {
        try
        {
            // A phrase that is blank or shorter than 8 characters gets "12345678" appended: "abc"
            // becomes "abc12345678" (11 characters), and null becomes "12345678". A phrase of 8 or
            // more characters is used unchanged.
            return string.IsNullOrWhiteSpace(pass) || pass.Length < 8 ? pass + "12345678" : pass;
        }
        catch (Exception e)
        {
            throw new Exception("CheckPass cannot execute", e);
        }
    }
    
    #endregion
}
