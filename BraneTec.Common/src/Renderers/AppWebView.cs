/*
 * Extends the Xamarin.Forms WebView with several hooks for page code. It offers two string
 * callbacks, each set once until Cleanup clears them. It has public raisers for its ready and
 * vertical-swipe events, and a helper that calls a JavaScript function. It also exposes a Token
 * taken from the identity service, which Splat resolves when the view is built.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using BraneTec.Common.Services.Identity;
using System.Net.Http;
using BraneTec.Common.core.config;
using BraneTec.Common.core.security;
using BraneTec.Common.core.extensions;
using Newtonsoft.Json;
using BraneTec.Common.core;
using Splat;

namespace BraneTec.Common.Renderers
{
    public class AppWebView : WebView
    {
        /// <summary>
        /// Each slot holds at most one callback; Register only fills an empty slot.
        /// </summary>
        private Action<string> _changeAction1;
        private Action<string> _changeAction2;

        public ShouldTrustCertificate ShouldTrustUnknownCertificate { get; set; }
        public HttpStatus HttpStatus { get; set; }

        public event EventHandler PageStarted;
        public event EventHandler FinalReady;
        public event EventHandler SwipeVertical;
        public void OnFinalReady()
        {
           FinalReady?.Invoke(this, null);
        }

        public void OnSwipeVertical()
        {
            SwipeVertical?.Invoke(this, null);
        }

        public string Url { get; set; }

        private IIdentityService IdentityService { get; } =
            Locator.Current.GetService<IIdentityService>();

        private bool _isViewEnabled = true;

        public bool IsViewEnabled
        {
            get => _isViewEnabled;
            set => _isViewEnabled = value;
        }

        /// <summary>
        /// Read anew on each access, so it follows whatever profile the identity service holds at
        /// that moment.
        /// </summary>
        public string Token => IdentityService.ViewToken;

        /// <summary>
        /// Only the first callback sticks: a second registration is ignored until Cleanup clears
        /// the slot, so a reused page must call Cleanup before registering again.
        /// </summary>
        public void RegisterChangeAction1(Action<string> callback)
        {
            if (_changeAction1 == null)
                _changeAction1 = callback;
        }

        public void RegisterChangeAction2(Action<string> callback)
        {
            if (_changeAction2 == null)
                _changeAction2 = callback;
        }

        /// <summary>
        /// Clears both slots so that new callbacks can be registered.
        /// </summary>
        public void Cleanup()
        {
            _changeAction1 = null;
            _changeAction2 = null;
        }

        public void InvokeChangeAction1(string data)
        {
            _changeAction1?.Invoke(data);
        }

        public void InvokeChangeAction2(string data)
        {
            _changeAction2?.Invoke(data);
        }

        /// <summary>
        /// Calls the page's function with the data as its argument
        /// </summary>
        public Task<string> Eval(string function, string data)
        {
            // The data is spliced in as it stands, so it must already be a JavaScript literal:
            // Eval("show", "'a'") runs show('a').
            return EvaluateJavaScriptAsync($"{function}({data})");
        }
    }
}
