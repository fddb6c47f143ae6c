using System;
using Android.App;
using Android.Content;
using Android.OS;
using BraneTec.Common;
using BraneTec.Common.core.platform;
using BraneTec.Common.core.security;
using WFMScheduleManager.Droid.platform;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace WFMScheduleManager.Droid
{
    /// <summary>
    /// The launcher activity: initialises Essentials and Forms, registers the platform notifier and loads the app, at the
    /// day of the push message when opened from its notification.
    /// </summary>
    [Activity(Label = "WFM Schedule Manager", Theme = "@style/MainTheme", Name = "kz.vellelia.wfmschedulemanager.MainActivity", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        private const string DayRoute = "///main/home?route=1&subroute=0";

        /// <summary>The activity last created; the platform notifier works on its window.</summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            DependencyService.Register<IPlatformNotifier, PlatformNotifier>();

            var day = PushDay<PersonAssignmentPushInfo>(Intent, "PersonAssignmentPushInfo")
                      ?? PushDay<WorkflowControlSetPushEvent>(Intent, "WorkflowControlSetPushEvent");
            LoadApplication(day == null ? new App() : new App(DayRoute, day.Value));
        }

        /// <summary>
        /// The schedule day of the push message the intent carries under key; null when there is none or it does not
        /// decrypt.
        /// </summary>
        private static DateTime? PushDay<T>(Intent intent, string key) where T : PushMessage
        {
            var value = intent?.Extras?.GetString(key);
            if (value == null)
                return null;
            try
            {
                return CryptFunctions.Current.ObjectFromEString<T>(value, true)?.ScheduleStartDate.Date;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
