using System;
using Android.Net.Http;
using BraneTec.Common.Renderers;

namespace WFMScheduleManager.Droid.Renderers
{
    /// <summary>
    /// The certificate of an SSL error, for the element's trust callback: the URL's host, the SHA-1 hash (thumbprint)
    /// and the public key.
    /// </summary>
    public class Certificate : ICertificate
    {
        public Certificate(string url, SslCertificate certificate)
        {
            Host = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
            var x509 = certificate?.X509Certificate;
            Hash = x509?.GetCertHash() ?? Array.Empty<byte>();
            PublicKey = x509?.GetPublicKey() ?? Array.Empty<byte>();
        }

        public string Host { get; }

        public byte[] Hash { get; }

        public string HashString => Convert.ToHexString(Hash);

        public byte[] PublicKey { get; }

        public string PublicKeyString => Convert.ToHexString(PublicKey);
    }
}
