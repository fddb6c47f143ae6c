/*
 * Renders the shared AppWebView on Android and links page events and page JavaScript back to the
 * cross-platform element. OnElementChanged reloads the current page with an API-Token header taken
 * from the element, replaces the jsBridge interface, and installs a custom WebViewClient and touch
 * listener. At each page start, the client injects two JavaScript functions that forward calls to
 * jsBridge. It reports load failures to the element's HttpStatus callback as HTTP status codes and
 * lets the element decide on unknown certificates. It signals OnFinalReady once a page with a
 * certificate becomes visible.
 */
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using BraneTec.Common;
using BraneTec.Common.core.events;
using BraneTec.Common.core.security;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Data;
using BraneTec.Common.Services.Identity;
using System;
using System.Collections.Generic;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using WFMScheduleManager.Droid.Renderers;

[assembly: ExportRenderer(typeof(AppWebView), typeof(AppWebViewRenderer))]
namespace WFMScheduleManager.Droid.Renderers
{
    /// <summary>
    /// WebView Renderer
    /// </summary>
    public partial class AppWebViewRenderer : WebViewRenderer
    {
        private readonly Context _context;

        /// <summary>
        /// The renderer's current element typed as AppWebView; it is null while no element is
        /// attached, which is why several callers use the null-conditional operator.
        /// </summary>
        private AppWebView BaseElement => (AppWebView)Element;


        /// <summary>
        /// javascript functions for handling web events
        /// </summary>
        private readonly string[] _javascriptFunctions = new[]
        {
            "function invokeCSharpAction(data){jsBridge.invokeAction1(data);}",
            "function invokeCodeAction1(data){jsBridge.invokeAction2(data);}"
        };

        public AppWebViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        /// <summary>
        /// Element Changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // A new client is built on every element change, holding this renderer and the script
            // list; it is installed only after the JavaScript interface below is in place.
            var webViewClient = new AppWebViewClient(this, _javascriptFunctions);
            // The header makes the reloaded page's requests carry the element's API token;
            // BaseElement is null when the element is being removed, hence the null-conditional
            // read.
            var headers = new Dictionary<string, string>
            {
                { "API-Token", BaseElement?.Token }
            };

            // Reloads the current page with the header; before anything has loaded, Url is null
            // and nothing is reloaded, nor is anything when the element is removed.
            if (Control.Url != null && e.NewElement != null)
                Control.LoadUrl(Control.Url, headers);

            // The old element is released first: removing the interface by name before adding it
            // again leaves only one jsBridge object exposed to pages, and the old element's
            // Cleanup runs.
            if (e.OldElement != null)
            {
                // Unsubscribe
                Control.RemoveJavascriptInterface("jsBridge");
                ((AppWebView)e.OldElement).Cleanup();
            }

            // The bridge holds the renderer only weakly; Android makes an added interface visible
            // to pages from the next page load on, and the injected functions call it.
            if (e.NewElement != null)
            {
                // Subscribe
                Control.AddJavascriptInterface(new JsBridge(this), "jsBridge");
            }

            Control.SetWebViewClient(webViewClient);
            // The listener gets the element current at this point so vertical swipes reach it; it
            // hands every touch on to the WebView.
            Control.SetOnTouchListener(new AppWebOnTouchListener(BaseElement));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Element cleanup also runs on disposal, so the element is released even when the
                // renderer is torn down without an element change.
                BaseElement?.Cleanup();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Element Property Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Source changes trigger extra work; every other property is handled by the base
            // renderer alone.
            if (!"Source".Equals(e.PropertyName))
                return;

            var headers = new Dictionary<string, string>
            {
                { "API-Token", BaseElement.Token }
            };

            // The base renderer has already handled the new Source; this loads the control's
            // current URL once more, now with the token header attached.
            if (Control.Url != null)
                Control.LoadUrl(Control.Url, headers);

        }

        /// <summary>
        /// WebVIew Client
        /// </summary>
        private class AppWebViewClient : FormsWebViewClient
        {
            private const string Tag = "AppWebViewClient";
            private readonly AppWebViewRenderer _renderer;
            /// <summary>
            /// These are the function definitions shared with the renderer, injected into every
            /// page as it starts loading.
            /// </summary>
            private readonly string[] _javascripts;


            public AppWebViewClient(AppWebViewRenderer renderer, string[] javascripts) : base(renderer)
            {
                _renderer = renderer;
                _javascripts = javascripts;
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                //Execute any first, set of JS functions as part of page loading here.
                foreach (var item in _javascripts)
                {
                    //evaluate each item as javascript
                    var javascript = "javascript: " + item;
                    // Each entry runs as a javascript: URL without a result callback; the first
                    // one defines invokeCSharpAction(data), which calls
                    // jsBridge.invokeAction1(data) and so ends in JsBridge.InvokeAction1.
                    view.EvaluateJavascript(javascript, null);
                }
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
            }

            public override void OnPageCommitVisible(Android.Webkit.WebView view, string url)
            {
                // The certificate is set for pages loaded over HTTPS and for certificates accepted
                // in OnReceivedSslError, so OnFinalReady fires only for pages that have one.
                if (view.Certificate != null) 
                    _renderer.BaseElement?.OnFinalReady();
                base.OnPageCommitVisible(view, url);
            }

            public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request,
                Android.Webkit.WebResourceError error)
            {
                try
                {
                    // Failures without a request URL, and failures for localhost, are not reported
                    // to the element.
                    if (request?.Url == null)
                        return;
                    if (request.Url?.Host != null && "localhost".Equals(request.Url.Host))
                        return;

                    // WebView client errors map onto HTTP codes: a timeout becomes 408
                    // RequestTimeout, a bad URL becomes 400 BadRequest, and any other error
                    // becomes 503 ServiceUnavailable.
                    switch (error.ErrorCode)
                    {
                        case ClientError.Timeout:
                            SendHttpStatus(new HttpStatusEventArgs(HttpStatusCode.RequestTimeout));
                            break;
                        case ClientError.BadUrl:
                            SendHttpStatus(new HttpStatusEventArgs(HttpStatusCode.BadRequest));
                            break;

                        default:
                            SendHttpStatus(new HttpStatusEventArgs(HttpStatusCode.ServiceUnavailable));
                            break;
                    }

                }
                catch
                {
                    // An exception while inspecting the request is also reported as 503, so the
                    // element still learns of the failure.
                    SendHttpStatus(new HttpStatusEventArgs(HttpStatusCode.ServiceUnavailable));
                }
            }

            public override void OnReceivedHttpError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request,
                Android.Webkit.WebResourceResponse response)
            {
                // The response status passes through unchanged; for example, a 404 response
                // becomes HttpStatusCode.NotFound.
                var code = response.StatusCode;
                SendHttpStatus(new HttpStatusEventArgs((HttpStatusCode)code));
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, SslError error)
            {
                if (_renderer.BaseElement.ShouldTrustUnknownCertificate == null)
                    return;

                // The element's callback decides on the SSL error and receives the failing URL
                // together with its certificate.
                var certificate = new Certificate(error.Url, error.Certificate);
                var trusted = _renderer.BaseElement.ShouldTrustUnknownCertificate(certificate);
                if (trusted)
                {
                    // Storing the accepted certificate on the view lets OnPageCommitVisible see it
                    // and fire OnFinalReady.
                    view.Certificate = error.Certificate;
                    handler.Proceed();
                    return;
                }

                handler.Cancel();
            }

            /// <summary>
            /// Exceptions thrown by the element's HttpStatus handler are logged and swallowed, so
            /// they do not escape the WebView callbacks.
            /// </summary>
            private void SendHttpStatus(HttpStatusEventArgs args)
            {
                try
                {
                    _renderer.BaseElement.HttpStatus?.Invoke(args);
                }
                catch (Exception e)
                {
                    Log.Debug(Tag, "SendHttpStatus: " + e.Message);
                }
            }
        }

    }
}
