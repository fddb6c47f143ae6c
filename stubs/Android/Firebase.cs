// Stand-in for Xamarin.Firebase.Messaging (Firebase Cloud Messaging on Android): this phone's token, and delivery of a data
// message to the app's messaging service the way FCM does it (HandleIntent, which hands a RemoteMessage to OnMessageReceived).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>This phone's registration token; the app's service hears OnNewToken when it is first made.</summary>
        public Task<object> GetToken()
        {
            var made = false;
            var token = Android.Provider.Settings.Stored("fcm_token", () => { made = true; return "fcm:" + Guid.NewGuid().ToString("N"); });
            if (made)
                FirebaseMessagingService.Run(s => s.OnNewToken(token));
            return Task.FromResult<object>(token);
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification)
        {
            Data = data;
            _notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification
        {
            public string Title { get; set; }
            public string Body { get; set; }
        }
    }

    public class FirebaseMessagingService : Context
    {
        public const string TitleKey = "gcm.notification.title";
        public const string BodyKey = "gcm.notification.body";

        /// <summary>Builds the RemoteMessage from the intent's extras (notification keys apart from data) and hands it on.</summary>
        public virtual void HandleIntent(Intent intent)
        {
            var extras = intent.Extras;
            if (extras == null)
                return;
            var data = extras.KeySet().Where(k => !k.StartsWith("gcm.") && !k.StartsWith("google."))
                .ToDictionary(k => k, k => extras.GetString(k));
            var title = extras.GetString(TitleKey);
            var body = extras.GetString(BodyKey);
            var notification = title == null && body == null ? null : new RemoteMessage.Notification { Title = title, Body = body };
            OnMessageReceived(new RemoteMessage(data, notification));
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        /// <summary>FCM's side: delivers a message intent to a new instance of the app's service on a worker thread;
        /// completes when the service's async work has ended.</summary>
        public static Task Deliver(Intent intent) => Run(s => s.HandleIntent(intent));

        internal static Task Run(Action<FirebaseMessagingService> call)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types)
                .FirstOrDefault(t => t.IsSubclassOf(typeof(FirebaseMessagingService)) && !t.IsAbstract &&
                    t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>()
                        .Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            if (type == null)
                return Task.CompletedTask;
            var context = new WorkerContext();
            return Task.Run(() =>
            {
                context.OperationStarted();
                context.Run(() => call((FirebaseMessagingService)Activator.CreateInstance(type)));
                context.OperationCompleted();
                return context.Done.Task;
            });
        }

        private static IEnumerable<Type> Types(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        /// <summary>A service thread's context: continuations go to the pool; what async void throws is logged.</summary>
        private sealed class WorkerContext : SynchronizationContext
        {
            private int _operations;

            public TaskCompletionSource Done { get; } = new();

            public override void OperationStarted() => Interlocked.Increment(ref _operations);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref _operations) == 0)
                    Done.TrySetResult();
            }

            public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Run(() => d(state)));

            public void Run(Action work)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try { work(); }
                catch (Exception e) { Android.Util.Log.Error("FirebaseMessagingService", e.ToString()); }
                finally { SetSynchronizationContext(previous); }
            }
        }
    }
}
