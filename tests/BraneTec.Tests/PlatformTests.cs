using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Views;
using BraneTec.Common.Controls;
using BraneTec.Common.core.platform;
using BraneTec.Common.core.utils;
using BraneTec.Common.Models;
using BraneTec.Common.Renderers;
using WFMScheduleManager.Droid;
using WFMScheduleManager.Droid.platform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AndroidApp = Android.App.Application;

namespace BraneTec.Tests
{
    /// <summary>
    /// The Android head's platform notifier and entry/editor renderers on the Android stand-in, in this process.
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// xUnit builds a new PlatformTests for each test, so this constructor runs before every
        /// test method.
        /// </summary>
        public PlatformTests()
        {
            Assembly.Load("WFMScheduleManager.Droid"); // loaded before Forms.Init registers its renderers; Init runs once
            Looper.MainLooper.Invoke(() => Forms.Init(AndroidApp.Context, null));
        }

        [Fact]
        public void TheHostIdFollowsTheDevicesAndroidIdAndIsOneFallbackIdWithoutANotifier()
        {
            // HostIdOn changes XDG_DATA_HOME for the whole process, so the old value is kept here
            // and put back in finally.
            var home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointing XDG_DATA_HOME at a folder and then reading the host id acts like a device
            // whose data lives in that folder.
            Guid HostIdOn(string folder)
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
                return HostEnvironment.GetHostId();
            }
            try
            {
                var (a, b) = (Directory.CreateTempSubdirectory("phone-a-").FullName, Directory.CreateTempSubdirectory("phone-b-").FullName);
                // With a null notifier, two different folders give the same id, so there is one
                // fallback id whatever the folder.
                DependencyService.RegisterSingleton<IPlatformNotifier>(null);
                var fallback = HostIdOn(a);
                Assert.Equal(fallback, HostIdOn(b));

                // With the real notifier, the id differs from the fallback, differs between the
                // two folders, and is the same again when folder a is read a second time.
                DependencyService.Register<IPlatformNotifier, PlatformNotifier>();
                var id = HostIdOn(a);
                Assert.NotEqual(fallback, id);
                Assert.NotEqual(id, HostIdOn(b));
                Assert.Equal(id, HostIdOn(a));
                // The host token is the Android id read from the secure settings.
                Assert.Equal(Settings.Secure.GetString(AndroidApp.Context.ContentResolver, Settings.Secure.AndroidId), new PlatformNotifier().GetHostToken());

                var token = new PlatformNotifier().GetGoogleToken();
                Assert.StartsWith("fcm:", token);
                // The token may be stored after the call returns, so the preference is polled up
                // to 50 times, 100 ms apart, about five seconds in all.
                for (var i = 0; i < 50 && Preferences.Get("TokenFirebase", null) != token; i++)
                    Thread.Sleep(100);
                Assert.Equal(token, Preferences.Get("TokenFirebase", null));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            }
        }

        [Fact]
        public void TheNotifierSetsTheWindowsBarsFlagsTitleOrientationAndTheme()
        {
            var activity = new MainActivity();
            // Setting MainActivity.Instance by reflection makes the notifier act on this
            // activity's window.
            typeof(MainActivity).GetProperty(nameof(MainActivity.Instance))!.SetValue(null, activity);
            var window = activity.Window;
            var notifier = new PlatformNotifier();

            notifier.SetStatusBarColor(Color.FromHex("#2E5C8A"));
            notifier.SetNavigationBarColor(Color.White, Color.FromHex("#676767"));
            // The navigation bar takes the first colour and the title the second; colours print as
            // upper-case hex with a leading #.
            Assert.Equal(("#2E5C8A", "#FFFFFF", "#676767"), (window.StatusBarColor.ToString(), window.NavigationBarColor.ToString(), window.TitleColor.ToString()));

            notifier.SetStatusBar(false);
            // The flags must equal Fullscreen exactly, and showing the bar replaces that with
            // ForceNotFullscreen rather than adding to it.
            Assert.Equal(WindowManagerFlags.Fullscreen, window.Flags);
            notifier.SetStatusBar(true);
            Assert.Equal(WindowManagerFlags.ForceNotFullscreen, window.Flags);

            notifier.SetActionBar(false);
            Assert.False(window.TitleBarVisible);
            // Called without arguments, SetActionBar shows the title bar and SetDeviceOrientation
            // locks Portrait.
            notifier.SetActionBar();
            Assert.True(window.TitleBarVisible);

            notifier.SetDeviceOrientation(false);
            Assert.Equal(ScreenOrientation.Sensor, activity.RequestedOrientation);
            notifier.SetDeviceOrientation();
            Assert.Equal(ScreenOrientation.Portrait, activity.RequestedOrientation);

            notifier.ApplyTheme("Dark");
            var theme = activity.ThemeResId;
            notifier.ApplyTheme("MainTheme");
            Assert.NotEqual(0, theme);
            Assert.Equal(theme, activity.ThemeResId);
        }

        [Fact]
        public void TheShiftLinePlacesItsActivitiesByTheWidthItIsLaidOutAt()
        {
            var bounds = Looper.MainLooper.Invoke(() =>
            {
                var start = DateTime.Today.AddHours(9);
                var line = new ShiftLineControl
                {
                    PersonDay = new PersonDayTemplate
                    {
                        ShiftStartTime = start, ShiftEndTime = start.AddHours(8),
                        ActivityDay = { new ActivityDayTemplate { StartTime = start.AddHours(2), EndTime = start.AddHours(4), BackgroundColor = "#00ff00" } }
                    }
                };
                // Worked example: the shift is 8 hours and the line is 400 wide, so each hour is
                // 50 px. The activity starts 2 hours in, at x 100, runs 2 hours, for a width of
                // 100, and takes the line's full height of 20.
                line.Layout(new Rectangle(0, 0, 400, 20));
                // The line's first child is an AbsoluteLayout with one view per activity, and its
                // first child is the only activity here.
                return AbsoluteLayout.GetLayoutBounds(((AbsoluteLayout)line.Children[0]).Children[0]);
            });
            Assert.Equal(new Rectangle(100, 0, 100, 20), bounds);
        }

        [Fact]
        public void RennovanEntriesAndEditorsShowGreyTextWhileDisabled()
        {
            // Each case pairs a factory with a text colour and the hex expected while enabled;
            // Color.Default shows as black.
            foreach (var (create, colour, expected) in new (Func<InputView>, Color, string)[]
                     {
                         (() => new RennovanEntry(), Color.Navy, "#000080"), (() => new RennovanEditor(), Color.Navy, "#000080"),
                         (() => new RennovanEntry(), Color.Default, "#000000"), (() => new RennovanEditor(), Color.Default, "#000000")
                     })
            {
                var shown = Looper.MainLooper.Invoke(() =>
                {
                    var view = create();
                    view.TextColor = colour;
                    // The Forms registrar gives the renderer type for the view, which is why the
                    // Droid assembly has to be loaded before Forms.Init.
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerTypeForObject(view), Forms.Context);
                    renderer.SetElement(view);
                    var control = (Android.Widget.EditText)renderer.NativeView;
                    // The colour is read while enabled, while disabled and after enabling again:
                    // disabled shows #888888, and enabling again must bring back the first colour.
                    var colours = $"{control.TextColor}";
                    view.IsEnabled = false;
                    colours += $", {control.TextColor}";
                    view.IsEnabled = true;
                    return colours + $", {control.TextColor}";
                });
                Assert.Equal($"{expected}, #888888, {expected}", shown);
            }
        }
    }

    /// <summary>
    /// The status bar colour and orientation the PIN page sets, as the phone shows them.
    /// </summary>
    [Collection("server")]
    public class PlatformPhoneTests
    {
        private readonly ServerFixture _server;

        public PlatformPhoneTests(ServerFixture server) => _server = server;

        [Fact]
        public void ThePinPageLocksPortraitAndShowsTheStatusBarColourOfTheSignedInIdentity()
        {
            using var phone = new PhoneSession(_server);
            var screen = phone.Send("screen");
            // Before registration the PIN page sets a status bar whose alpha is zero.
            Assert.Contains("status bar: #00000000", screen);
            Assert.Contains("orientation: Portrait", screen);

            phone.Register(_server, "Олег", "8642");
            phone.Send("flyout");
            // After registering, signing out from the flyout returns to the PIN page, which now
            // sets the status bar colour of the signed-in identity and still locks Portrait.
            screen = phone.Send("tap Выход");
            Assert.Contains("route: //login", screen);
            Assert.Contains("status bar: #2E5C8A", screen);
            Assert.Contains("orientation: Portrait", screen);
        }
    }
}
