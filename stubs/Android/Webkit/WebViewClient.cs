// Stand-in for Android.Webkit (Xamarin.Android): the web view's client and the request, error, response, SSL-error handler,
// value callback and JavascriptInterface types its callbacks take.
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Net.Http;

namespace Android.Webkit
{
    /// <summary>Called on the Forms main loop; the defaults do nothing, except an SSL error, which cancels the load.</summary>
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnPageCommitVisible(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) => handler.Cancel();
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    internal class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url) => Url = Android.Net.Uri.Parse(url);

        public Android.Net.Uri Url { get; }
    }

    public enum ClientError
    {
        Unknown = -1,
        HostLookup = -2,
        Connect = -6,
        Timeout = -8,
        BadUrl = -12
    }

    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(ClientError errorCode, string description)
        {
            ErrorCode = errorCode;
            Description = description;
        }

        public ClientError ErrorCode { get; }

        public string Description { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        internal WebResourceResponse(int statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public int StatusCode { get; }

        public string ReasonPhrase { get; }
    }

    /// <summary>The client's answer to an untrusted certificate: Proceed accepts it and continues the load, Cancel aborts it.</summary>
    public class SslErrorHandler : Java.Lang.Object
    {
        private readonly TaskCompletionSource<bool> _answer;

        internal SslErrorHandler(TaskCompletionSource<bool> answer) => _answer = answer;

        public void Proceed() => _answer.TrySetResult(true);

        public void Cancel() => _answer.TrySetResult(false);
    }

    public interface IValueCallback
    {
        /// <summary>The script's result as JSON text (its ToString()).</summary>
        void OnReceiveValue(Java.Lang.Object value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }
}
