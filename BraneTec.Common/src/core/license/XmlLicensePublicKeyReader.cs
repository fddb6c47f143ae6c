/*
 * Reads as text the assembly's embedded resource named after this class's namespace plus
 * ".Pub.xml", and throws InvalidOperationException when that resource is missing.
 */
using System;
using System.IO;

namespace BraneTec.Common.core.license;

public class XmlLicensePublicKeyReader
{
    public string GetXmlPublicKey()
    {
        using (var sr = new StreamReader(
                   typeof(XmlLicensePublicKeyReader).Assembly.GetManifestResourceStream(typeof(XmlLicensePublicKeyReader).Namespace + ".Pub.xml") ??
                   throw new InvalidOperationException()))
        {
            return sr.ReadToEnd();
        }
    }
}
