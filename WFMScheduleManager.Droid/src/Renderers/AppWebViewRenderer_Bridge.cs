/*
 * Exposes the object that page JavaScript calls as jsBridge and forwards its two methods to the
 * element's change actions. It reaches the renderer through a weak reference, so calls that arrive
 * after the renderer is collected are dropped.
 */
using System;
using Android.Webkit;
using Java.Interop;

namespace WFMScheduleManager.Droid.Renderers
{
    /// <summary>
    /// WebView Renderer partial
    /// </summary>
    public partial class AppWebViewRenderer
    {
        private class JsBridge : Java.Lang.Object
        {
            private readonly WeakReference<AppWebViewRenderer> _appWebViewRenderer;

            public JsBridge(AppWebViewRenderer renderer)
            {
                _appWebViewRenderer = new WeakReference<AppWebViewRenderer>(renderer);
            }

            /// <summary>
            /// JavascriptInterface and Export make this method callable from JavaScript as
            /// jsBridge.invokeAction1; the injected invokeCSharpAction function passes the page's
            /// data string to it.
            /// </summary>
            [JavascriptInterface]
            [Export("invokeAction1")]
            public void InvokeAction1(string data)
            {
                if (_appWebViewRenderer != null && _appWebViewRenderer.TryGetTarget(out var renderer))
                    renderer.BaseElement.InvokeChangeAction1(data);
            }
            [JavascriptInterface]
            [Export("invokeAction2")]
            public void InvokeAction2(string data)
            {
                if (_appWebViewRenderer != null && _appWebViewRenderer.TryGetTarget(out var renderer))
                    renderer.BaseElement.InvokeChangeAction2(data);
            }
        }
    }
}
