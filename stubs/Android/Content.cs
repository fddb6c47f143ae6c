// Stand-in for Android.Content (Xamarin.Android): context, intents and their extras, content resolver and system services.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? Android.App.NotificationManager.Instance : null;

        /// <summary>Creates the intent's activity and runs its creation on the main looper.</summary>
        public void StartActivity(Intent intent)
        {
            var activity = (Android.App.Activity)Activator.CreateInstance(intent.Component);
            Looper.MainLooper.Post(() => activity.PerformCreate(intent));
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";

        private Bundle _extras;

        public Intent(string action = null) => Action = action;

        public Intent(Context context, Type component) => Component = component;

        /// <summary>A copy of the intent, its extras included.</summary>
        public Intent(Intent other)
        {
            Action = other.Action;
            Component = other.Component;
            Flags = other.Flags;
            _extras = other.Extras;
        }

        public string Action { get; set; }

        public Type Component { get; set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>Null while the intent carries no extras, as on Android.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (_extras ??= new Bundle()).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
        Sensor = 4
    }
}

namespace Android.Content.Res
{
    /// <summary>Namespace anchor: the head imports Android.Content.Res but uses none of its members.</summary>
    public sealed class Resources
    {
    }
}
