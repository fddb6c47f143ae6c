// Stand-in for Android.OS (Xamarin.Android): bundles, the build version, and the main looper — the one UI thread, whose
// synchronization context runs queued work in order and logs what an async void method throws.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values;

        public Bundle() => _values = new Dictionary<string, object>();

        public Bundle(Bundle other) => _values = new Dictionary<string, object>(other._values);

        public ICollection<string> KeySet() => _values.Keys;

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;

        public void PutString(string key, string value) => _values[key] = value;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>Android 11 (as the phone's Essentials reports): the notification code's API 26+ branch runs.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<(Action Work, bool Counts)> _queue = new();
        private readonly Thread _thread;
        private readonly Stopwatch _sinceWork = Stopwatch.StartNew();

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>Time since the last counted work item ended while nothing is queued; zero while busy.</summary>
        public TimeSpan Quiet => _queue.Count == 0 && !_running ? _sinceWork.Elapsed : TimeSpan.Zero;

        /// <summary>Runs on the loop whenever its queue empties after counted work.</summary>
        public event Action Idle;

        private volatile bool _running;

        /// <summary>Queues work; uncounted work (animation ticks) does not reset <see cref="Quiet"/>.</summary>
        public void Post(Action work, bool counts = true) => _queue.Add((work, counts));

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
                d(state);
            else
                Invoke(() => d(state));
        }

        /// <summary>Runs work on the loop and waits for it (not from the loop itself).</summary>
        public void Invoke(Action work) => Invoke(() => { work(); return 0; });

        public T Invoke<T>(Func<T> work, bool counts = true)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            }, counts);
            return done.Task.GetAwaiter().GetResult();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (work, counts) in _queue.GetConsumingEnumerable())
            {
                if (counts)
                    _running = true;
                Run(work);
                if (!counts)
                    continue;
                if (_queue.Count == 0)
                    Run(() => Idle?.Invoke());
                _sinceWork.Restart();
                _running = false;
            }
        }

        private static void Run(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                Android.Util.Log.Error("Looper", e.ToString());
            }
        }
    }
}
