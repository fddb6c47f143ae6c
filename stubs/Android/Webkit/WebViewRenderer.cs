// Stand-in for Xamarin.Forms.Platform.Android.WebViewRenderer and FormsWebViewClient (the Android platform assembly of
// Xamarin.Forms): creates the native web view, loads a UrlWebViewSource on attach and on each Source change, and runs
// the Forms WebView's Eval / EvaluateJavaScriptAsync in the page's engine.
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new global::Android.Webkit.WebView(Context));
                Control.SetWebViewClient(new FormsWebViewClient(this));
            }
            if (e.OldElement is IWebViewController oldElement)
            {
                oldElement.EvalRequested -= OnEvalRequested;
                oldElement.EvaluateJavaScriptRequested -= OnEvaluateJavaScriptRequested;
            }
            if (e.NewElement is IWebViewController newElement)
            {
                newElement.EvalRequested += OnEvalRequested;
                newElement.EvaluateJavaScriptRequested += OnEvaluateJavaScriptRequested;
                LoadSource();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                LoadSource();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Control?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only a URL source is loaded here, whereas the real renderer also loads the HTML of an
        /// HtmlWebViewSource.
        /// </summary>
        private void LoadSource()
        {
            if (Element.Source is UrlWebViewSource source && source.Url != null)
                Control.LoadUrl(source.Url);
        }

        private void OnEvalRequested(object sender, EvalRequested e) =>
            Device.BeginInvokeOnMainThread(() => Control?.EvaluateJavascript(e.Script, null));

        private Task<string> OnEvaluateJavaScriptRequested(string script)
        {
            var result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() => result.SetResult(Control?.Evaluate(script)));
            return result.Task;
        }
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// The renderer argument is ignored and nothing is overridden, so no Navigating or
        /// Navigated event reaches the Forms WebView, unlike the real client.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer)
        {
        }
    }
}
