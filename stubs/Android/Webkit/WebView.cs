// Stand-in for Android.Webkit.WebView (Xamarin.Android): loads pages for real with HttpClient over the machine's trust, reports
// to its WebViewClient on the Forms main loop, and runs EvaluateJavascript scripts, the page's inline scripts and its onclick
// handlers in one Jint engine per page over the AngleSharp DOM (as `document`). Url, HttpStatus, PageText, ClickableItems,
// Click and IsLoading are what the phone stand-in reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net.Http;
using Android.Views;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Java.Interop;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Jint.Runtime.Interop;
using Device = Xamarin.Forms.Device;

namespace Android.Webkit
{
    public class WebView : View
    {
        private static readonly string[] Unseen = { "head", "script", "style", "template", "noscript" };
        private static readonly string[] Inline = { "a", "b", "i", "u", "em", "strong", "span", "small", "sub", "sup", "label", "font" };

        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private WebViewClient _client = new WebViewClient();
        private CancellationTokenSource _load;
        private List<string> _pending; // scripts for the page still loading
        private IDocument _document;
        private Engine _engine;

        public WebView(Context context) : base(context)
        {
        }

        /// <summary>The URL of the most recent LoadUrl, then of the page shown (after redirects).</summary>
        public string Url { get; private set; }

        public SslCertificate Certificate { get; set; }

        /// <summary>The last page's HTTP status; 0 when it could not be fetched.</summary>
        public int HttpStatus { get; private set; }

        public bool IsLoading => _pending != null;

        /// <summary>The body's visible text, whitespace collapsed.</summary>
        public string PageText => Text(_document?.Body, null);

        /// <summary>Texts of the visible elements with onclick.</summary>
        public IList<string> ClickableItems => Clickables().Select(e => Text(e, null)).ToList();

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;

        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);

        public void LoadUrl(string url) => LoadUrl(url, null);

        /// <summary>Cancels a pending load; the fetch starts after the client's OnPageStarted has run on the loop.</summary>
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            _load?.Cancel();
            var load = _load = new CancellationTokenSource();
            var headers = additionalHttpHeaders?.ToList() ?? new List<KeyValuePair<string, string>>();
            Url = url;
            _pending = new List<string>();
            OnLoop(load, () =>
            {
                _client.OnPageStarted(this, url, null);
                Task.Run(() => Fetch(url, headers, load));
            });
        }

        /// <summary>Runs the script in the page's engine, or keeps it for the page being loaded.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var result = Evaluate(script);
            if (result != null)
                resultCallback?.OnReceiveValue(new JsonResult(result));
        }

        /// <summary>Runs the onclick handler of the visible element with this text; false if there is none.</summary>
        public bool Click(string text)
        {
            var element = Clickables().FirstOrDefault(e => Text(e, null) == text);
            if (element == null || _engine == null)
                return false;
            Run(() => _engine.Invoke(_engine.Evaluate("(function(event){" + element.GetAttribute("onclick") + "\n})"), element, new object[] { null }));
            return true;
        }

        /// <summary>The result as JSON, or null when the script was kept for the page being loaded.</summary>
        internal string Evaluate(string script)
        {
            if (script.StartsWith("javascript:"))
                script = script.Substring("javascript:".Length);
            if (_pending != null)
            {
                _pending.Add(script);
                return null;
            }
            var json = Run(() => new JsonSerializer(_engine).Serialize(_engine.Evaluate(script)));
            return json == null || json.IsUndefined() ? "null" : json.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            _load?.Cancel();
            _pending = null;
            base.Dispose(disposing);
        }

        private async Task Fetch(string url, List<KeyValuePair<string, string>> headers, CancellationTokenSource load)
        {
            X509Certificate2 certificate = null;
            var sslCancelled = false;
            using var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
                {
                    certificate = new X509Certificate2(cert);
                    if (errors == SslPolicyErrors.None)
                        return true;
                    var answer = new TaskCompletionSource<bool>();
                    OnLoop(load, () => _client.OnReceivedSslError(this, new SslErrorHandler(answer), new SslError(url, new SslCertificate(certificate))));
                    using (load.Token.Register(() => answer.TrySetResult(false)))
                        sslCancelled = !answer.Task.Result;
                    return !sslCancelled;
                }
            };
            using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = await http.SendAsync(request, load.Token);
                var html = await response.Content.ReadAsStringAsync(load.Token);
                var status = (int)response.StatusCode;
                var reason = response.ReasonPhrase;
                var shown = response.RequestMessage?.RequestUri?.AbsoluteUri ?? url;
                OnLoop(load, () => Show(shown, status, reason, html, certificate));
            }
            catch (Exception e) when (!load.IsCancellationRequested)
            {
                var error = e is OperationCanceledException ? ClientError.Timeout
                    : e is HttpRequestException h ? h.HttpRequestError == HttpRequestError.NameResolutionError ? ClientError.HostLookup : ClientError.Connect
                    : ClientError.BadUrl;
                OnLoop(load, () =>
                {
                    _pending = null;
                    HttpStatus = 0;
                    if (!sslCancelled)
                        _client.OnReceivedError(this, new WebResourceRequest(url), new WebResourceError(error, e.Message));
                });
            }
        }

        /// <summary>Builds the page and its engine: kept scripts first, then the page's inline scripts.</summary>
        private void Show(string url, int status, string reason, string html, X509Certificate2 certificate)
        {
            Url = url;
            HttpStatus = status;
            Certificate = certificate == null ? null : new SslCertificate(certificate);
            if (status >= 400)
                _client.OnReceivedHttpError(this, new WebResourceRequest(url), new WebResourceResponse(status, reason));
            _document = new HtmlParser().ParseDocument(html);
            _engine = new Engine(o => o.SetTypeResolver(new TypeResolver { MemberNameComparer = StringComparer.OrdinalIgnoreCase }));
            _engine.SetValue("window", _engine.Global).SetValue("document", _document);
            foreach (var item in _interfaces)
                _engine.SetValue(item.Key, Bridge(item.Value));
            var scripts = _pending.Concat(_document.Scripts.Where(s => s.Source == null).Select(s => s.Text)).ToList();
            _pending = null;
            foreach (var script in scripts)
                Run(() => _engine.Evaluate(script));
            _client.OnPageFinished(this, url);
            _client.OnPageCommitVisible(this, url);
        }

        /// <summary>The interface's [Export] methods as functions of one script object, called with string arguments.</summary>
        private JsValue Bridge(Java.Lang.Object target)
        {
            var bridge = new JsObject(_engine);
            foreach (var method in target.GetType().GetMethods())
            {
                var name = method.GetCustomAttribute<ExportAttribute>()?.Name;
                if (name != null)
                    bridge.Set(name, new ClrFunction(_engine, name, (_, args) => JsValue.FromObject(_engine, method.Invoke(target,
                        method.GetParameters().Select((p, i) => i < args.Length && !args[i].IsNull() && !args[i].IsUndefined() ? args[i].ToString() : null).ToArray<object>()))));
            }
            return bridge;
        }

        /// <summary>A script error is logged, as the browser's console would, and stops only that script.</summary>
        private JsValue Run(Func<JsValue> script)
        {
            try
            {
                return _engine == null ? null : script();
            }
            catch (Exception e)
            {
                Android.Util.Log.Debug("chromium", e.Message);
                return null;
            }
        }

        private List<IElement> Clickables()
        {
            var clickables = new List<IElement>();
            Text(_document?.Body, clickables);
            return clickables;
        }

        /// <summary>Visible text under the node, collecting the visible elements with onclick on the way.</summary>
        private static string Text(INode node, List<IElement> clickables)
        {
            var text = new StringBuilder();
            void Visit(INode n)
            {
                if (n.NodeType == NodeType.Text)
                    text.Append(n.TextContent);
                if (n is not IElement e || Unseen.Contains(e.LocalName) || e.HasAttribute("hidden")
                    || Regex.IsMatch(e.GetAttribute("style") ?? "", @"display\s*:\s*none"))
                    return;
                if (e.HasAttribute("onclick"))
                    clickables?.Add(e);
                var block = !Inline.Contains(e.LocalName);
                text.Append(block ? " " : "");
                foreach (var child in e.ChildNodes)
                    Visit(child);
                text.Append(block ? " " : "");
            }
            if (node != null)
                Visit(node);
            return Regex.Replace(text.ToString(), @"\s+", " ").Trim();
        }

        private static void OnLoop(CancellationTokenSource load, Action action) =>
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!load.IsCancellationRequested)
                    action();
            });

        private class JsonResult : Java.Lang.Object
        {
            private readonly string _json;

            public JsonResult(string json) => _json = json;

            public override string ToString() => _json;
        }
    }
}
