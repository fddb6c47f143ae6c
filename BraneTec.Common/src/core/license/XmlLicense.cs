using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using BraneTec.Common.core.license.xml;

namespace BraneTec.Common.core.license;

public class XmlLicense
{
    private const string SigningAlgorithm = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

    public static void Sign(XmlDocument xmldoc, X509Certificate2 cert)
    {
        try
        {
            AsymmetricAlgorithm? key = cert.GetRSAPrivateKey();
            key ??= cert.GetECDsaPrivateKey();
            var signedXml = new SignedXml(xmldoc)
            {
                SigningKey = key,
                SignedInfo =
                {
                    SignatureMethod = SigningAlgorithm,
                    CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315"
                }
            };
            var reference = new Reference
            {
                Uri = string.Empty
            };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform
            {
                Algorithm = "http://www.w3.org/2000/09/xmldsig#enveloped-signature"
            });
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();

            xmldoc.DocumentElement?.AppendChild(signedXml.GetXml());
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Validates the digital signature in the license using the public key found in the certificate
    /// </summary>
    /// <param name="license"></param>
    /// <param name="publicKeyXmlContent"></param>
    /// <returns></returns>
    public static bool ValidateSignature(XmlDocument license, string publicKeyXmlContent)
    {
        try
        {
            using var rsa = RSA.Create();
            rsa.FromXmlString(publicKeyXmlContent);
            return VerifyXml(license, rsa);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
	/// For convenience, the SignedXml class defines a new constructor that allows verifying an XML digital
	/// signature, provided that you know the key that was used to construct the signature. 
	/// </summary>
	/// <param name="xmlDoc"></param>
	/// <param name="key"></param>
	/// <returns>Indicating success or failure</returns>
	private static bool VerifyXml(XmlDocument xmlDoc, AsymmetricAlgorithm key)
    {
        try
        {
            if (xmlDoc == null)
                throw new ArgumentException(null, nameof(xmlDoc));
            if (key == null)
                throw new ArgumentException(null, nameof(key));

            // Create a new SignedXml object and pass it the xml document class
            var signedXml = new SignedXml(xmlDoc);

            // Find the "Signature" node and create a new XmlNodeList object.
            var nodeList = xmlDoc.GetElementsByTagName("Signature");

            // Throw an exception if no signature was found.
            switch (nodeList.Count)
            {
                case <= 0:
                    throw new CryptographicException("Verification failed: No Signature was found in the document.");
                // This example only supports one signature for the entire XML document.  Throw an exception 
                // if more than one signature was found.
                case >= 2:
                    throw new CryptographicException(
                        "Verification failed: More that one signature was found for the document.");
            }

            // Load the first <signature> node.  
            signedXml.LoadXml((XmlElement) nodeList[0]!);

            using var sha1 = new SHA256Managed();
            // Check the signature and return the result.
            return signedXml.CheckSignature(key);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return false;
    }
}
