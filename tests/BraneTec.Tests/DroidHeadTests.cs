/*
 * Starts Xamarin.Forms on the main looper, registers a stub identity with a random person code,
 * and runs a Kestrel server on loopback with one plain HTTP and one HTTPS endpoint, the HTTPS one
 * using a freshly made self-signed certificate. The server answers /{code} with a small HTML page
 * carrying that status code, keeps the last API-Token header and counts the requests. Each test
 * builds an AppWebView, creates its renderer from the Forms registrar and drives the native
 * Android WebView through Looper.MainLooper.Invoke. It then polls until loading stops and checks
 * status callbacks, certificate trust decisions, vertical swipes and element replacement.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Android.OS;
using Android.Views;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using BraneTec.Common.Services.Identity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace BraneTec.Tests
{
    /// <summary>
    /// Forms initialised once on the main looper as the activity does, a signed-in identity for the API-Token header, and a
    /// local server on plain HTTP and on HTTPS with a self-signed certificate this process does not trust.
    /// </summary>
    public sealed class DroidFixture : IDisposable
    {
        private readonly WebApplication _server;
        /// <summary>
        /// Incremented with Interlocked from server request threads; it is a field rather than a
        /// property so it can be passed by ref, and tests snapshot it before a load and compare
        /// after.
        /// </summary>
        public int Hits;
        public string Token;

        public DroidFixture()
        {
            Assembly.Load("WFMScheduleManager.Droid"); // loaded, as the phone loads it, before Forms.Init registers its renderers
            Looper.MainLooper.Invoke(() => Forms.Init(Android.App.Application.Context, null));
            // Registered through Splat's locator; the trusted-certificate test expects a non-empty
            // API-Token header after a load, so requests from the view carry something taken from
            // this identity.
            Locator.CurrentMutable.RegisterConstant<IIdentityService>(new IdentityServiceStub
            {
                CurrentProfile = new UserProfile { PersonCode = Guid.NewGuid() },
                UserIdentity = new UserIdentityStructure()
            });

            var request = new CertificateRequest("CN=untrusted.test", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            using var self = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // Round-tripped through a PKCS#12 export so Kestrel gets a certificate with a usable
            // private key; the one from CreateSelfSigned is disposed when the constructor ends
            // because of the using declaration.
            var certificate = X509CertificateLoader.LoadPkcs12(self.Export(X509ContentType.Pfx), null);
            // Compared later with the HashString of the certificate the view's trust callback
            // receives.
            Thumbprint = certificate.Thumbprint;

            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.ConfigureKestrel(k =>
            {
                // Port 0 lets the OS pick free ports for both endpoints; the bound addresses are
                // read back from Urls after start.
                k.Listen(IPAddress.Loopback, 0);
                k.Listen(IPAddress.Loopback, 0, l => l.UseHttps(certificate));
            });
            _server = builder.Build();
            // The int route constraint turns the path into the response status, so /401 answers
            // 401 and /200 answers 200, each with the same HTML body.
            _server.MapGet("/{code:int}", (int code, HttpRequest r) =>
            {
                Token = r.Headers["API-Token"];
                Interlocked.Increment(ref Hits);
                return Results.Content("<html><body>page</body></html>", "text/html", null, code);
            });
            // Blocks until the server listens, so Urls holds the real bound ports when Http and
            // Https are read.
            _server.StartAsync().Wait();
            Http = _server.Urls.First(u => u.StartsWith("http:"));
            Https = _server.Urls.First(u => u.StartsWith("https:"));
        }

        public string Http { get; }

        public string Https { get; }

        public string Thumbprint { get; }

        public void Dispose() => _server.DisposeAsync().AsTask().Wait();
    }

    /// <summary>
    /// Tests in one xUnit collection share a single fixture and do not run in parallel with each
    /// other, so Hits and Token are not changed by a concurrent test.
    /// </summary>
    [CollectionDefinition("droid")]
    public class DroidCollection : ICollectionFixture<DroidFixture>
    {
    }

    [Collection("droid")]
    public class DroidHeadTests
    {
        private readonly DroidFixture _f;

        public DroidHeadTests(DroidFixture fixture) => _f = fixture;

        [Fact]
        public void PageAndHttpErrorsReportTheirStatusExceptForLocalhost()
        {
            Assert.Equal(HttpStatusCode.ServiceUnavailable, Status($"http://127.0.0.1:{ClosedPort()}/"));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(_f.Http + "/401"));
            Assert.Equal(HttpStatusCode.InternalServerError, Status(_f.Http + "/500"));
            // The same refused connection, named as localhost, must raise no HttpStatus callback,
            // so the status stays null.
            Assert.Null(Status($"http://localhost:{ClosedPort()}/"));
        }

        [Fact]
        public void AnUntrustedCertificateLoadsOnlyWhenTheElementTrustsIt()
        {
            // Refuses first, then trusts, so both outcomes run against the same server.
            foreach (var trust in new[] { false, true })
            {
                // Hits counts every request since the fixture started, so a snapshot is taken and
                // only the difference is checked.
                var (ready, hits, seen) = (false, _f.Hits, (ICertificate)null);
                _f.Token = null;
                var web = Show(_f.Https + "/200", v =>
                {
                    v.ShouldTrustUnknownCertificate = c => { seen = c; return trust; };
                    v.FinalReady += (_, _) => ready = true;
                });
                Loaded(web);
                // In both rounds the callback must be asked and must receive the server's
                // certificate.
                Assert.Equal(_f.Thumbprint, seen.HashString);
                Assert.Equal(trust, ready);
                // HttpStatus is read on the looper; 0 means no response was recorded because the
                // refused certificate stopped the load.
                Assert.Equal(trust ? 200 : 0, Looper.MainLooper.Invoke(() => web.HttpStatus));
                Assert.Equal(trust ? hits + 1 : hits, _f.Hits);
                Assert.Equal(trust, !string.IsNullOrEmpty(_f.Token));
            }
        }

        [Fact]
        public void AVerticalMoveOfMoreThan25PixelsIsASwipeEitherWay()
        {
            var swipes = 0;
            var web = Show(null, v => v.SwipeVertical += (_, _) => swipes++);
            // One gesture at x 540: down at y 100, up at upY; returns how many SwipeVertical
            // events that gesture raised.
            int Swipes(float upY) => Looper.MainLooper.Invoke(() =>
            {
                var before = swipes;
                web.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Down, 540, 100));
                web.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 540, upY));
                return swipes - before;
            });
            // A move of 40 pixels down counts (140), 10 pixels does not (110), and 40 pixels up
            // counts as well (60).
            Assert.Equal(1, Swipes(140));
            Assert.Equal(0, Swipes(110));
            Assert.Equal(1, Swipes(60));
        }

        [Fact]
        public void AReplacedElementIsCleanedUpAndARemovedOneLeavesTheRendererWorking()
        {
            var calls = Looper.MainLooper.Invoke(() =>
            {
                var (old, next, calls) = (new AppWebView(), new AppWebView(), "");
                old.RegisterChangeAction1(d => calls += "old ");
                next.RegisterChangeAction1(d => calls += "next ");
                // The renderer type comes from the Forms registrar, as in Show, so the class
                // registered for AppWebView is the one tested.
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerTypeForObject(old), Forms.Context);
                renderer.SetElement(old);
                renderer.SetElement(next);
                old.InvokeChangeAction1("");
                // Only "next " may reach calls: after SetElement(next), invoking the old element's
                // action must not reach its handler.
                next.InvokeChangeAction1("");
                // Clearing the element must not throw; calls is returned only after it.
                renderer.SetElement(null);
                return calls;
            });
            Assert.Equal("next ", calls);
        }

        /// <summary>An AppWebView of the url given its renderer as the platform does, on the loop; returns the native view.</summary>
        private static Android.Webkit.WebView Show(string url, Action<AppWebView> setUp) => Looper.MainLooper.Invoke(() =>
        {
            var view = new AppWebView();
            setUp(view);
            // A null url leaves Source unset, so the swipe test gets a view that loads no page.
            if (url != null)
                view.Source = url;
            // setUp has already run, so callbacks such as the trust check and HttpStatus are
            // attached before the renderer starts the load.
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerTypeForObject(view), Forms.Context);
            renderer.SetElement(view);
            return (Android.Webkit.WebView)renderer.NativeView;
        });

        private static HttpStatusCode? Status(string url)
        {
            // Set only by the HttpStatus callback; it stays null when the view raises none.
            HttpStatusCode? status = null;
            Loaded(Show(url, v => v.HttpStatus = e => status = e.Code));
            return status;
        }

        private static void Loaded(Android.Webkit.WebView web)
        {
            // Polls at most 300 times at 100 ms, about 30 seconds; the assertion after it makes a
            // load that never ends fail the test.
            for (var i = 0; i < 300 && Looper.MainLooper.Invoke(() => web.IsLoading); i++)
                Thread.Sleep(100);
            Assert.False(Looper.MainLooper.Invoke(() => web.IsLoading));
        }

        private static int ClosedPort()
        {
            // Binding to port 0 takes a free port, and stopping frees it again, so a connection to
            // it right after is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
