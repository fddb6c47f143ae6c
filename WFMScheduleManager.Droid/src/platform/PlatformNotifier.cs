/*
 * Provides Android's platform notifier by reading device identity and the Firebase push token, and
 * by adjusting the activity's theme, status bar, navigation bar, title bar and orientation. Every
 * display setting goes through the static MainActivity.Instance, so these calls depend on that
 * activity having been set. Window changes use null-conditional calls, so a missing window makes
 * them do nothing. Failures while reading identifiers are logged under one tag and replaced by
 * fallback values instead of being thrown.
 */
using Android.Content;
using Android.Content.Res;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Firebase.Messaging;
using BraneTec.Common.core.platform;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

namespace WFMScheduleManager.Droid.platform
{
    public class PlatformNotifier : IPlatformNotifier
    {
        private const string Tag = "PlatformNotifier";
        private const int AppThemeStyle = 2131755243;

        /// <summary>
        /// Returns the Android ID, or "NoName" if reading it throws.
        /// </summary>
        public string GetHostToken()
        {
            try
            {
                // A null result from the resolver is passed back unchanged; only an exception
                // leads to the fallback.
                return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
            }
            catch(Exception e)
            {
                Log.Debug(Tag, "GetHostId: " + e.Message);
            }
            return "NoName";
        }

        /// <summary>
        /// Blocks the calling thread until Firebase returns the token; any failure yields an empty
        /// string.
        /// </summary>
        public string GetGoogleToken()
        {
            try
            {
                // Result waits on the Firebase task and casts the returned Java object to string;
                // a failed task or a failed cast is caught below.
                return (string)FirebaseMessaging.Instance.GetToken().Result;
            }
            catch (Exception e)
            {
                Log.Debug(Tag, "GetGoogleToken: " + e.Message);
            }
            return string.Empty;
        }

        public void ApplyTheme(string newTheme)
        {
            if (newTheme == "MainTheme") {
                MainActivity.Instance.SetTheme(AppThemeStyle);
                return;
            }
            MainActivity.Instance.SetTheme(AppThemeStyle);
        }

        /// <summary>
        /// The Fullscreen and ForceNotFullscreen flags are always swapped together, so only one of
        /// them stays set.
        /// </summary>
        public void SetStatusBar(bool visible)
        {
            if (!visible)
            {
                MainActivity.Instance.Window?.AddFlags(WindowManagerFlags.Fullscreen);
                // Adding Fullscreen hides the status bar, and clearing ForceNotFullscreen stops
                // the opposite flag from overriding it.
                MainActivity.Instance.Window?.ClearFlags(WindowManagerFlags.ForceNotFullscreen);                
            }
            else
            {
                MainActivity.Instance.Window?.AddFlags(WindowManagerFlags.ForceNotFullscreen);
                MainActivity.Instance.Window?.ClearFlags(WindowManagerFlags.Fullscreen);
            }
        }
        public void SetStatusBarColor(System.Drawing.Color color)
        {
            MainActivity.Instance.Window?.SetStatusBarColor(color.ToPlatformColor());
        }
       
        public void SetNavigationBarColor(System.Drawing.Color background, System.Drawing.Color foreground)
        {
            MainActivity.Instance.Window?.SetNavigationBarColor(background.ToPlatformColor());
            // Only the background reaches the navigation bar; the foreground colour is applied to
            // the window's title.
            MainActivity.Instance.Window?.SetTitleColor(foreground.ToPlatformColor());
        }
        

        public void SetActionBar(bool visible = true)
        {           
           // Never hides the Forms title bar, and Default restores its usual visibility.
           Xamarin.Forms.Forms.SetTitleBarVisibility(MainActivity.Instance, visible ? Xamarin.Forms.AndroidTitleBarVisibility.Default : Xamarin.Forms.AndroidTitleBarVisibility.Never);         
        }

        /// <summary>
        /// False lets the sensor choose the orientation rather than fixing landscape.
        /// </summary>
        public void SetDeviceOrientation(bool isPortrait = true)
        {
            MainActivity.Instance.RequestedOrientation = isPortrait ? Android.Content.PM.ScreenOrientation.Portrait : Android.Content.PM.ScreenOrientation.Sensor;
        }
    }
}
