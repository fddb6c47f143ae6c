// The phone: a console stand-in for the Android device. It launches the Droid assembly's main launcher activity, then reads one
// command a line from standard input and prints what the screen shows after each (see Help below).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using BraneTec.Common.core.security;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing;
using ZXing.Net.Mobile.Forms;
using AndroidApplication = Android.App.Application;
using Application = Xamarin.Forms.Application;
using Platform = Xamarin.Forms.Platform.Android.Platform;

static class Phone
{
    private const string Help = "commands: screen | tap TEXT | swipe up|down|left|right | back | flyout | scan TEXT | net on|off | push KEY JSON | open | quit";

    private static readonly Assembly Droid = Assembly.Load("WFMScheduleManager.Droid");
    private static readonly Looper Loop = Looper.MainLooper;
    private static int _httpInFlight;

    static void Main()
    {
        Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
        DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(l =>
        {
            if (l.Name == "HttpHandlerDiagnosticListener")
                l.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref _httpInFlight);
                    if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref _httpInFlight);
                }), name => name is "System.Net.Http.Request" or "System.Net.Http.Response");
        }));
        var launcher = Droid.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        AndroidApplication.Context.StartActivity(new Intent(AndroidApplication.Context, launcher) { Action = Intent.ActionMain });
        Settle();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = Unescape(line.Trim());
            var command = line.Split(' ', 2)[0];
            var arg = line.Length > command.Length ? line.Substring(command.Length + 1).Trim() : "";
            if (command == "quit")
                break;
            try
            {
                var problem = command switch
                {
                    "screen" => null,
                    "tap" => Loop.Invoke(() => Tap(arg)),
                    "swipe" => Loop.Invoke(() => Swipe(Enum.Parse<SwipeDirection>(arg, true))),
                    "back" => Loop.Invoke(Back),
                    "flyout" => Loop.Invoke(Flyout),
                    "scan" => Loop.Invoke(() => Scan(arg)),
                    "net" => Loop.Invoke(() => Net(arg == "on")),
                    "push" => Push(arg),
                    "open" => Open(),
                    _ => Help
                };
                if (problem != null)
                    Console.WriteLine("! " + problem);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
            Settle();
            Console.Write(Loop.Invoke(Screen, false));
        }
    }

    /// <summary>Waits (at most 15 s) until the looper has been quiet for half a second with no HTTP request in flight, no
    /// web view of the page loading, no activity indicator on screen running and the screen unchanged over that time.</summary>
    private static void Settle()
    {
        var watch = Stopwatch.StartNew();
        var last = "";
        while (watch.Elapsed < TimeSpan.FromSeconds(15))
        {
            Thread.Sleep(50);
            if (Loop.Quiet < TimeSpan.FromMilliseconds(500) || _httpInFlight > 0 ||
                Loop.Invoke(() => WebViews(Platform.OnScreen(false, true)).Any(w => w.IsLoading) ||
                                   Platform.OnScreen().OfType<ActivityIndicator>().Any(a => a.IsRunning), false))
                continue;
            var screen = Loop.Invoke(Screen, false);
            if (screen == last)
                return;
            last = screen;
            Thread.Sleep(450);
        }
    }

    private static Shell Shell => Application.Current?.MainPage as Shell;

    private static List<Element> OnScreen() => Platform.OnScreen().Concat(Platform.OnScreen(true)).ToList();

    private static IEnumerable<Android.Webkit.WebView> WebViews(IEnumerable<Element> elements) =>
        elements.OfType<Xamarin.Forms.WebView>().Select(v => Platform.GetRenderer(v)?.NativeView).OfType<Android.Webkit.WebView>();

    private static List<Element> FlyoutItems() => Platform.FlyoutShown()
        ? ((IShellController)Shell).GenerateFlyoutGrouping().SelectMany(g => g).ToList()
        : new List<Element>();

    private static List<ShellSection> Tabs()
    {
        var item = Shell?.CurrentItem;
        var sections = item == null ? new List<ShellSection>() : ((IShellItemController)item).GetItems().ToList();
        return sections.Count > 1 && Shell.GetTabBarIsVisible(Shell.CurrentPage) ? sections : new List<ShellSection>();
    }

    // ---- what the screen shows

    private static string Screen()
    {
        var s = new StringBuilder();
        s.AppendLine("route: " + Shell?.CurrentState?.Location?.OriginalString);
        var page = Shell?.CurrentPage;
        if (page != null && Shell.GetNavBarIsVisible(page) && !string.IsNullOrEmpty(page.Title))
            s.AppendLine("title: " + Escape(page.Title));
        foreach (var e in Platform.OnScreen())
            if (Shown(e) is { } text)
                s.AppendLine("  " + text);
        var tabs = Tabs();
        if (tabs.Count > 0)
            s.AppendLine("tabs: " + string.Join(" | ", tabs.Select(t => (t == Shell.CurrentItem.CurrentItem ? "*" : "") + Escape(t.Title))));
        if (Platform.FlyoutShown())
        {
            s.AppendLine("flyout:");
            foreach (var e in Platform.OnScreen(true))
                if (Shown(e) is { } text)
                    s.AppendLine("  " + text);
            foreach (var item in FlyoutItems())
                s.AppendLine("  item: " + string.Join(" ", FlyoutKeys(item).Where(k => k != null)));
        }
        foreach (var dialog in Forms.Dialogs)
            s.AppendLine($"dialog: {Escape(dialog.Text)} [{string.Join("] [", dialog.Buttons.Select(Escape))}]");
        foreach (var toast in ToastExtensions.Visible)
            s.AppendLine("toast: " + Escape(toast.Message));
        if (Forms.Context is Android.App.Activity activity)
        {
            var window = activity.Window;
            s.AppendLine($"status bar: {window.StatusBarColor?.ToString() ?? "default"}{(window.Flags.HasFlag(Android.Views.WindowManagerFlags.Fullscreen) ? " (hidden)" : "")}");
            if (!window.TitleBarVisible)
                s.AppendLine("title bar: hidden");
            s.AppendLine("orientation: " + activity.RequestedOrientation);
        }
        var shade = NotificationManager.FromContext(AndroidApplication.Context);
        lock (shade)
            foreach (var n in shade.Posted.Values)
                s.AppendLine($"notification: {Escape(n.Title)} | {Escape(n.Text)}");
        foreach (var web in WebViews(OnScreen()))
        {
            s.AppendLine($"web: {web.Url} (HTTP {web.HttpStatus})");
            foreach (var line in (web.PageText ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                s.AppendLine("  | " + Escape(line));
            foreach (var item in web.ClickableItems)
                s.AppendLine("  click: " + Escape(item));
        }
        return s.AppendLine("---").ToString();
    }

    /// <summary>How an element shows on screen: a label's text (and whether it is bold), [a button], (an image), an entry's text with its colours.</summary>
    private static string Shown(Element e) => e switch
    {
        Label l when Text(l) is { Length: > 0 } t => Escape(t) + (l.FontAttributes.HasFlag(FontAttributes.Bold) ? " (bold)" : ""),
        Button b => "[" + Escape(b.Text is { Length: > 0 } ? b.Text : File(b.ImageSource)) + "]" + (b.IsEnabled ? "" : " (disabled)"),
        ImageButton b => "[" + File(b.Source) + "]",
        Image i when File(i.Source) is { } f => "(" + f + ")",
        Entry or Editor => $"entry: {Escape(((InputView)e).Text ?? "")}{(e is Entry { Placeholder: { Length: > 0 } p } ? " (" + Escape(p) + ")" : "")}" +
                           (Platform.GetRenderer((VisualElement)e)?.NativeView is Android.Widget.EditText x ? $" text {x.TextColor} on {x.BackgroundColor}" : ""),
        ActivityIndicator { IsRunning: true } => "(busy)",
        ZXingScannerView { IsScanning: true } => "(camera)",
        _ => null
    };

    private static string Text(Element e) => e is Label l ? l.FormattedText?.ToString() ?? l.Text : null;

    private static string File(ImageSource source) => (source as FileImageSource)?.File;

    private static string[] FlyoutKeys(Element item) => item switch
    {
        BaseShellItem i => new[] { Escape(File(i.FlyoutIcon)), Escape(i.Title) },
        MenuItem m => new[] { Escape(File(m.IconImageSource)), Escape(m.Text) },
        _ => Array.Empty<string>()
    };

    /// <summary>Icon-font glyphs (the private use area) are shown as \uXXXX.</summary>
    private static string Escape(string text) =>
        text == null ? null : Regex.Replace(text, "[\uE000-\uF8FF]", m => $"\\u{(int)m.Value[0]:X4}");

    private static string Unescape(string text) =>
        Regex.Replace(text, @"\\u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());

    // ---- commands (on the looper)

    private static string Tap(string text)
    {
        var dialog = Forms.Dialogs.FirstOrDefault(d => d.Buttons.Contains(text));
        if (dialog.Answer != null)
        {
            dialog.Answer(text);
            return null;
        }
        var item = FlyoutItems().FirstOrDefault(i => FlyoutKeys(i).Contains(Escape(text)));
        if (item != null)
        {
            ((IShellController)Shell).OnFlyoutItemSelected(item);
            return null;
        }
        var tab = Tabs().FirstOrDefault(t => t.Title == text);
        if (tab != null)
        {
            ((IShellItemController)Shell.CurrentItem).ProposeSection(tab, true);
            return null;
        }
        var elements = OnScreen();
        var target = Targets(elements).FirstOrDefault(t => t.Key == text);
        if (target.Tap != null)
        {
            target.Tap();
            return null;
        }
        return WebViews(elements).Any(w => w.Click(text)) ? null : "nothing to tap: " + Escape(text);
    }

    /// <summary>What a tap can reach: buttons by text, command parameter or image file; labels and images through the
    /// nearest enabled ancestor with a tap gesture.</summary>
    private static IEnumerable<(string Key, Action Tap)> Targets(IEnumerable<Element> elements)
    {
        foreach (var e in elements)
        {
            if (e is Button b)
            {
                foreach (var key in new[] { b.Text, b.CommandParameter?.ToString(), File(b.ImageSource) })
                    yield return (key, ((IButtonController)b).SendClicked);
                continue;
            }
            if (e is ImageButton ib)
            {
                yield return (File(ib.Source), ((IButtonController)ib).SendClicked);
                continue;
            }
            var text = Text(e) ?? (e is Image i ? File(i.Source) : null);
            if (text == null)
                continue;
            for (var v = e; v != null && v is not Page; v = v.Parent)
                if (v is View { IsEnabled: true } view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps)
                {
                    // Every tap recognizer on that view fires, whatever its NumberOfTapsRequired,
                    // whereas one real tap fires only the recognizers that need a single tap.
                    yield return (text, () => taps.ForEach(t => t.SendTapped(view)));
                    break;
                }
        }
    }

    /// <summary>The first view on screen with a swipe gesture for that direction gets it; web views on screen also feel the
    /// finger (down, then up 300 px further) for vertical swipes.</summary>
    private static string Swipe(SwipeDirection direction)
    {
        var elements = OnScreen();
        var done = false;
        foreach (var view in elements.OfType<View>())
        {
            var swipes = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(r => r.Direction.HasFlag(direction)).ToList();
            foreach (var r in swipes)
            {
                var distance = r.Threshold + 100.0;
                var (x, y) = direction switch
                {
                    SwipeDirection.Left => (-distance, 0.0), SwipeDirection.Right => (distance, 0.0),
                    SwipeDirection.Up => (0.0, -distance), _ => (0.0, distance)
                };
                ((ISwipeGestureController)r).SendSwipe(view, x, y);
                ((ISwipeGestureController)r).DetectSwipe(view, direction);
                done = true;
            }
            if (done)
                break;
        }
        if (direction is SwipeDirection.Up or SwipeDirection.Down)
            foreach (var web in WebViews(elements))
            {
                var from = direction == SwipeDirection.Up ? 1200f : 900f;
                // Unlike a real finger, which sends move events between touching down and lifting,
                // only a Down and an Up event at x = 540 are dispatched: Up goes from y 1200 to
                // 900, Down from 900 to 1200.
                web.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Down, 540, from));
                web.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(Android.Views.MotionEventActions.Up, 540, 2100 - from));
                done = true;
            }
        return done ? null : "nothing to swipe " + direction.ToString().ToLowerInvariant();
    }

    private static string Back()
    {
        if (Forms.Dialogs.LastOrDefault() is { Answer: not null } dialog)
            dialog.Answer(dialog.Buttons.LastOrDefault());
        else if (Shell is { FlyoutIsPresented: true, FlyoutBehavior: FlyoutBehavior.Flyout })
            Shell.FlyoutIsPresented = false;
        else if (Application.Current?.MainPage?.SendBackButtonPressed() != true)
            return "back: nothing to go back to (the app would close)";
        return null;
    }

    private static string Flyout()
    {
        var behavior = Platform.CurrentFlyoutBehavior();
        if (behavior != FlyoutBehavior.Flyout)
            return behavior == FlyoutBehavior.Locked ? "the flyout is locked open" : "no flyout on this page";
        Shell.FlyoutIsPresented = !Shell.FlyoutIsPresented;
        return null;
    }

    /// <summary>The camera sees a QR code holding text: its frame's luminance goes to the scanner view on screen.</summary>
    private static string Scan(string text)
    {
        var scanner = OnScreen().OfType<ZXingScannerView>().FirstOrDefault();
        if (scanner == null)
            return "no camera view on screen";
        var writer = new BarcodeWriterGeneric
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 480, Height = 480, Margin = 4, CharacterSet = "UTF-8" }
        };
        var matrix = writer.Encode(text);
        var n = matrix.Width; // a QR code's frame is square
        // as a camera keeps delivering frames, the code is handed on turned by a quarter more until one reads
        for (var turn = 0; turn < 4; turn++)
        {
            // Unlike a real camera frame, this one holds only the code and its margin, one
            // luminance byte per pixel: 0 for a dark module and 255 for a light one.
            var frame = new byte[n * n];
            for (var y = 0; y < n; y++)
            for (var x = 0; x < n; x++)
            {
                var (u, v) = turn switch { 0 => (x, y), 1 => (y, n - 1 - x), 2 => (n - 1 - x, n - 1 - y), _ => (n - 1 - y, x) };
                frame[y * n + x] = matrix[u, v] ? (byte)0 : (byte)255;
            }
            if (scanner.ProcessFrame(frame, n, n) != null)
                return null;
        }
        return "the scanner read nothing";
    }

    private static string Net(bool on)
    {
        Xamarin.Essentials.Connectivity.SetNetworkAccess(on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
        return null;
    }

    /// <summary>Firebase delivers a data message: KEY's value is the JSON (read as the head's class of that name) encrypted
    /// as the server does; the JSON's Title and Description make the notification.</summary>
    private static string Push(string arg)
    {
        var parts = arg.Split(' ', 2);
        if (parts.Length < 2)
            return "push KEY JSON";
        var (key, json) = (parts[0], parts[1]);
        var type = Droid.GetTypes().FirstOrDefault(t => t.Name == key);
        var message = type != null ? JsonConvert.DeserializeObject(json, type) : JObject.Parse(json);
        var fields = JObject.Parse(json);
        var intent = new Intent("com.google.firebase.MESSAGING_EVENT")
            .PutExtra(key, CryptFunctions.Current.EStringFromObject(message))
            .PutExtra(FirebaseMessagingService.TitleKey, (string)fields["Title"])
            .PutExtra(FirebaseMessagingService.BodyKey, (string)fields["Description"]);
        return FirebaseMessagingService.Deliver(intent).Wait(TimeSpan.FromSeconds(15)) ? null : "the push service is still busy";
    }

    /// <summary>The user taps the last notification posted: it goes away if it auto-cancels, and its intent is sent.</summary>
    private static string Open()
    {
        var shade = NotificationManager.FromContext(AndroidApplication.Context);
        Notification notification;
        lock (shade)
        {
            if (shade.LastId is not int id || !shade.Posted.TryGetValue(id, out notification))
                return "no notification";
            if (notification.AutoCancel)
                shade.Cancel(id);
        }
        notification.ContentIntent?.Send();
        return null;
    }

    private sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnNext(T value) => next(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
