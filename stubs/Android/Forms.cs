// Stand-in for Xamarin.Forms.Platform.Android (the Android platform assembly of Xamarin.Forms), run headless: Forms.Init installs
// the platform services on the main looper; FormsAppCompatActivity shows the application, keeps Shell's current page created
// (the part of the Shell renderer the app relies on) and gives the elements on screen their registered renderers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public enum AndroidTitleBarVisibility
    {
        Default,
        Never
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>Open alerts and action sheets: their text, their buttons, and how to answer with a button's text.</summary>
        public static List<(string Text, string[] Buttons, Action<string> Answer)> Dialogs { get; } = new();

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Looper.MainLooper.Idle += Platform.Android.Platform.Update;
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, Page.AlertSignalName, (_, a) =>
                Show($"{a.Title}: {a.Message}", new[] { a.Accept, a.Cancel }, b => a.SetResult(b == a.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, Page.ActionSheetSignalName, (_, a) =>
                Show(a.Title, a.Buttons.Append(a.Destruction).Append(a.Cancel).ToArray(), a.SetResult));
        }

        private static void Show(string text, string[] buttons, Action<string> answer)
        {
            (string, string[], Action<string>) dialog = default;
            dialog = (text, buttons.Where(b => b != null).ToArray(), b => { Dialogs.Remove(dialog); answer(b); });
            Dialogs.Add(dialog);
        }

        public static void SetTitleBarVisibility(Activity activity, AndroidTitleBarVisibility visibility) =>
            activity.Window.TitleBarVisible = visibility != AndroidTitleBarVisibility.Never;

        private sealed class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient Http = new();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The theme is fixed at Light in this stub, where Xamarin.Forms on Android reads the
            /// system night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Header => 14, NamedSize.Title => 24, NamedSize.Subtitle => 16,
                NamedSize.Caption => 12, _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

            /// <summary>
            /// Isolated storage always throws in this stub, unlike Xamarin.Forms on Android, which
            /// hands back the application's store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");

            /// <summary>
            /// Opening a URI is only logged in this stub; Xamarin.Forms on Android starts a view
            /// intent for it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Android.Util.Log.Debug("Forms", "open " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => Android.Util.Log.Debug("Forms", "quit");

            /// <summary>No layout engine here: every native view measures the same.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(40, 40));
        }

        /// <summary>Animation frames every 16 ms on the looper while animations run (not counted as work).</summary>
        private sealed class LooperTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer ??= new Timer(_ => Looper.MainLooper.Post(() => SendSignals(), false), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>A 1080x1920 phone at density 2.75, portrait.</summary>
        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Screen size and density are fixed in this stub, while Xamarin.Forms on Android reads
            /// them from the device display.
            /// </summary>
            public override Size PixelScreenSize => new(1080, 1920);
            public override Size ScaledScreenSize => new(1080 / ScalingFactor, 1920 / ScalingFactor);
            public override double ScalingFactor => 2.75;
        }
    }

    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
