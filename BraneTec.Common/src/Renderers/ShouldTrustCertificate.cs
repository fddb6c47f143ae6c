namespace BraneTec.Common.Renderers
{

    /// <summary>
    /// Delegate called when we should trust the certificate
    /// </summary>
    /// <returns>True if the certificate is trusted</returns>
    public delegate bool ShouldTrustCertificate(ICertificate certificate);
}
