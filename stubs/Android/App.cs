// Stand-in for Android.App (Xamarin.Android): activities and their window, the application context, pending intents and
// notifications (the posted ones are kept so the phone can show and open them).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public int ThemeResId { get; private set; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public void SetTheme(int resId) => ThemeResId = resId;

        /// <summary>What the system does when it starts the activity: runs on the main looper.</summary>
        public void PerformCreate(Intent intent, Bundle savedInstanceState = null)
        {
            Intent = intent;
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        UpdateCurrent = 0x08000000,
        Mutable = 0x02000000
    }

    /// <summary>Holds a copy of the intent as it was when made (as Android does) and starts it when sent. As on Android, the
    /// pending intent already made for a request code and activity is handed back; UpdateCurrent puts the new intent in it.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<(int, Type), PendingIntent> Made = new();
        private readonly Context _context;
        private readonly (int, Type) _key;

        private PendingIntent(Context context, (int, Type) key, PendingIntentFlags flags)
        {
            _context = context;
            _key = key;
            Flags = flags;
        }

        public Intent Intent { get; private set; }

        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Made)
            {
                // Pending intents are keyed here on request code and component only; Android also
                // compares action, data, type and categories, so intents that differ only in
                // action share one here but not on Android.
                var key = (requestCode, intent.Component);
                if (!Made.TryGetValue(key, out var made))
                    Made[key] = made = new PendingIntent(context, key, flags);
                if (made.Intent == null || flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    made.Intent = new Intent(intent);
                return made;
            }
        }

        /// <summary>Starts the intent; a one-shot pending intent is used up.</summary>
        public void Send()
        {
            // A used one-shot pending intent only leaves the table in this stub and can still be
            // sent again, whereas Android cancels it and a later send throws.
            if (Flags.HasFlag(PendingIntentFlags.OneShot))
                lock (Made)
                    Made.Remove(_key);
            _context.StartActivity(Intent);
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public string ChannelId { get; private set; }

        public class Builder
        {
            private readonly Notification _n = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId) => _n.ChannelId = channelId;

            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { _n.ChannelId = channelId; return this; }
            public Notification Build() => _n;
        }
    }

    /// <summary>The phone's one notification shade: notifications by id, the last posted one, the channels.</summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public Dictionary<string, NotificationChannel> Channels { get; } = new();

        public SortedDictionary<int, Notification> Posted { get; } = new();

        public int? LastId { get; private set; }

        public static NotificationManager FromContext(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (this)
                Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (this)
            {
                // Notifications are kept here whatever their channel, whereas Android 8 and later
                // do not show one whose channel was never created.
                Posted[id] = notification;
                LastId = id;
            }
        }

        public void Cancel(int id)
        {
            lock (this)
                Posted.Remove(id);
        }
    }
}
