namespace BraneTec.Common.Renderers
{
    /// <summary>
    /// Simple cross-platform certificate to be used by interfaces
    /// </summary>
    public interface ICertificate
    {
        /// <summary>
        /// Gets the host that the certificate is associated with
        /// </summary>
        string Host { get; }

        /// <summary>
        /// Gets the hash of the certificate
        /// </summary>
        byte[] Hash { get; }

        /// <summary>
        /// Gets the hash string of the certificate
        /// </summary>
        string HashString { get; }

        /// <summary>
        /// Gets the public key
        /// </summary>
        byte[] PublicKey { get; }

        /// <summary>
        /// Gets the public key string
        /// </summary>
        string PublicKeyString { get; }
    }
}
