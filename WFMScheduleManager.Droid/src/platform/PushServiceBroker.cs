/*
 * Receives Firebase Cloud Messaging traffic for the app and stores each new registration token in
 * Preferences. Messages with a notification payload become local notifications whose tap reopens
 * MainActivity, carrying one recognized data entry. HandleIntent reads the same recognized keys
 * from delivered intents, decrypts them into EventInfo records, saves those not yet stored, and
 * announces them through MessagingCenter when a user is signed in. Both paths match the same key
 * names: PersonAssignmentPushInfo, WorkflowControlSetPushEvent and PersonActivityTrigger.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Firebase.Messaging;
using Splat;
using BraneTec.Common;
using BraneTec.Common.core.events;
using BraneTec.Common.core.security;
using BraneTec.Common.Models;
using BraneTec.Common.Services.Data;
using BraneTec.Common.Services.Identity;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using AndroidApp = Android.App.Application;
using ApplicationCore = Xamarin.Forms.Application;

namespace WFMScheduleManager.Droid.platform
{
    /// <summary>
    /// Exported false keeps other apps from starting the service, and the intent filter routes
    /// Firebase messaging events to it.
    /// </summary>
    [Service(Exported = false, Name = "kz.vellelia.wfmschedulemanager.PushServiceBroker")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushServiceBroker : FirebaseMessagingService
    {
        private const string Tag = "PushServiceBroker";
        private const string NotificationChannelId = "WFMScheduleManager_notification_channel";
        private const int NotificationIcon = 2131165387;
        // The application context, used only when building the pending intent below API 31.
        readonly Context _context;

        public PushServiceBroker()
        {
            _context = AndroidApp.Context;
        }

        public override void OnNewToken(string token)
        {
            try
            {
                base.OnNewToken(token);
                // The token is kept under the TokenFirebase key, replacing any earlier value;
                // failures are logged, not rethrown.
                Preferences.Set("TokenFirebase", token);
            }
            catch (Exception e)
            {
                Log.Debug(Tag, "OnNewToken: " + e.Message);
            }
            
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Title and body come from the notification payload, and the data map is forwarded
                // so the tap can carry an entry; any exception here is logged and no notification
                // is shown.
                var title = message.GetNotification().Title;
                var body = message.GetNotification().Body;
                SendNotification(body, title, message.Data);
            }
            catch (Exception e)
            {
                Log.Debug(Tag, "OnMessageReceived: " + e.Message);
            }
        }

        // Being async void, the method returns to Firebase at the first await, so saving and
        // broadcasting finish after HandleIntent has returned.
        public override async void HandleIntent(Intent intent)
        {
            base.HandleIntent(intent);

            if (intent.Extras == null)
                return;

            var events = new List<EventInfo>();

            // Every extra is read as a string; each recognized key is decrypted into its push
            // model, and a value that yields no object is skipped.
            foreach (var key in intent.Extras.KeySet())
            {
                var value = intent.Extras.GetString(key);

                switch (key)
                {
                    case "PersonAssignmentPushInfo":
                        var personAssignment = CryptFunctions.Current.ObjectFromEString<PersonAssignmentPushInfo>(value, true);
                        if (personAssignment != null) {
                            // Context keeps the value as received, still encrypted, while the
                            // other fields come from the decrypted object; InsertDate records the
                            // UTC time of receipt.
                            events.Add(new EventInfo {
                                EventId = personAssignment.MessageId,
                                EventType = personAssignment.PushEventType,
                                Context = value, Title = personAssignment.Title,
                                Description = personAssignment.Description,
                                StartDate = personAssignment.ScheduleStartDate,
                                EndDate = personAssignment.ScheduleEndDate,
                                InsertDate = DateTime.UtcNow,
                                Status = true
                            });
                        }
                        break;
                    case "WorkflowControlSetPushEvent":
                        var workflowControlSetChange = CryptFunctions.Current.ObjectFromEString<WorkflowControlSetPushEvent>(value, true);
                        if (workflowControlSetChange != null) {
                            events.Add(new EventInfo
                            {
                                EventId = workflowControlSetChange.MessageId,
                                EventType = workflowControlSetChange.PushEventType,
                                Context = value, Title = workflowControlSetChange.Title,
                                Description = workflowControlSetChange.Description,
                                StartDate = workflowControlSetChange.ScheduleStartDate,
                                EndDate = workflowControlSetChange.ScheduleEndDate,
                                InsertDate = DateTime.UtcNow,
                                Status = true
                            });
                        }
                        break;
                    // PersonActivityTrigger is recognized here but produces no event.
                    case "PersonActivityTrigger":
                        break;

                }
            }

            // Falls back to a new LocalDb when no database service is registered with the Splat
            // locator.
            var db = Locator.Current.GetService<IDatabaseService>() ??  new LocalDb();
            var identityService = Locator.Current.GetService<IIdentityService>();
           
            foreach (var info in events)
            {
                // EventId removes duplicates: an event whose id is already stored is neither saved
                // again nor broadcast, so a redelivered message with the same MessageId changes
                // nothing.
                var saved = await db.GetEventAsync(info.EventId);
                if (saved == null)
                {
                    await db.SaveEventAsync(info);
                    // The property pattern is false when no identity service is registered, so
                    // before sign-in events are only saved, not announced.
                    if(identityService is {IsAuthenticated: true})
                        MessagingCenter.Send((BraneTec.Common.App)ApplicationCore.Current, "EventInfo", info);
                }
            }
        }

        async void SendNotification(string body, string title, IDictionary<string, string> data)
        {
            try
            {
                // No notification is built when the data map is missing or empty.
                if (data != null && data.Count > 0)
                {
                    Intent intent = new Intent(this, typeof(MainActivity));
                    // ClearTop closes activities above an existing MainActivity, so the tap
                    // returns to that instance.
                    intent.AddFlags(ActivityFlags.ClearTop);

                    PendingIntent pendingIntent;
                    // API 31 and later require an explicit mutability flag on pending intents, so
                    // Mutable is used there; older versions get OneShot, which lets the intent be
                    // sent only once.
                    if ((int) Build.VERSION.SdkInt >= 31) {
                        pendingIntent = PendingIntent.GetActivity(this, 100, intent, PendingIntentFlags.Mutable);
                    }
                    else {
                        pendingIntent = PendingIntent.GetActivity(_context, 100, intent, PendingIntentFlags.OneShot);
                    }

                    //Android 7.1 (API 25) and below
                    if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                    {
                        // Below API 26 no channel is needed, and the intent carries no data extra.
                        var builder = new Notification.Builder(this)
                            .SetContentTitle(title)
                            .SetSmallIcon(NotificationIcon)
                            .SetContentText(body)
                            .SetAutoCancel(true)
                            .SetContentIntent(pendingIntent);

                        var notificationManager = NotificationManager.FromContext(this);
                        // The fixed id 100, here and in the branch below, means a new notification
                        // replaces the one already shown.
                        notificationManager?.Notify(100, builder.Build());
                    }
                    //Android 8.0 (API 26) and above       
                    else
                    {
                        // This keeps the last recognized key in the data map's enumeration order.
                        // For example, data holding PersonAssignmentPushInfo and an unrelated key
                        // yields PersonAssignmentPushInfo, while data with no recognized key
                        // yields no notification at all.
                        var hasKey = false;
                        var dataKey = string.Empty;
                        foreach (var key in data.Keys)
                        {
                            switch (key)
                            {
                                case "PersonAssignmentPushInfo":
                                    dataKey = key;
                                    hasKey = true;
                                    break;
                                case "WorkflowControlSetPushEvent":
                                    dataKey = key;
                                    hasKey = true;
                                    break;
                                case "PersonActivityTrigger":
                                    dataKey = key;
                                    hasKey = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                        if (hasKey)
                        {
                            intent.PutExtra(dataKey, data[dataKey]);
                            // The pending intent made above copied the intent without the extra: update it.
                            pendingIntent = PendingIntent.GetActivity(this, 100, intent, PendingIntentFlags.UpdateCurrent | ((int) Build.VERSION.SdkInt >= 31 ? PendingIntentFlags.Mutable : PendingIntentFlags.OneShot));
                            var builder = new Notification.Builder(this, NotificationChannelId)
                                .SetContentTitle(title)
                                .SetSmallIcon(NotificationIcon)
                                .SetContentText(body)
                                .SetAutoCancel(true)
                                .SetContentIntent(pendingIntent)
                                .SetChannelId(NotificationChannelId);

                            // The channel is re-created on each message; creating a channel id
                            // that already exists does not add a second channel.
                            var channel = new NotificationChannel(NotificationChannelId, "FCM Notifications", NotificationImportance.High)
                            {
                                Description = "Firebase Cloud Messages appear in this channel"
                            };

                            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                            notificationManager?.CreateNotificationChannel(channel);
                            notificationManager?.Notify(100, builder.Build());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures while building or posting the notification are logged and dropped.
                Log.Debug(Tag, "SendNotifications: " + e.Message);
            }

        }
    }
}
