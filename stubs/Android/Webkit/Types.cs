// Stand-ins for the Xamarin.Android types the web view's callers name: Android.Net.Uri, Android.Net.Http.SslError and
// SslCertificate (wrapping the server's X509 certificate), Android.Graphics.Bitmap and Java.Interop.ExportAttribute.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Host => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri.Host : null;

        public override string ToString() => _text;
    }
}

namespace Android.Net.Http
{
    public class SslCertificate : Java.Lang.Object
    {
        public SslCertificate(X509Certificate2 certificate) => X509Certificate = certificate;

        public X509Certificate2 X509Certificate { get; }
    }

    public class SslError : Java.Lang.Object
    {
        public SslError(string url, SslCertificate certificate)
        {
            Url = url;
            Certificate = certificate;
        }

        public string Url { get; }

        public SslCertificate Certificate { get; }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Java.Interop
{
    /// <summary>Exports the method to Java (here: to the page's script) under this name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}
