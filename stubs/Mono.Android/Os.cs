// Stands in for Android.OS of Mono.Android: Bundle, the main thread's Looper and Handler, and the Build values.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    /// <summary>
    /// A thread that runs the messages posted to it, one after another, with a synchronization context that posts
    /// back to it (so awaits continue there). The main looper is the app's UI thread.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Lazy<Looper> _mainLooper = new Lazy<Looper>(() => new Looper("main"));
        [ThreadStatic]
        static Looper _myLooper;

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        Looper(string name)
        {
            Thread = new Thread(Loop) { Name = name, IsBackground = true };
            Thread.Start();
        }

        public static Looper MainLooper => _mainLooper.Value;

        public static Looper MyLooper() => _myLooper;

        public Thread Thread { get; }

        internal void Post(Action action) => _queue.Add(action);

        void Loop()
        {
            _myLooper = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// The phone's build values. The fingerprint comes from NODEV2_BUILD_FINGERPRINT (brand/product/device:release/
    /// id/incremental:type/tags, default a phone's); the device name and the release are read from it.
    /// </summary>
    public static class Build
    {
        public static string Fingerprint =>
            Environment.GetEnvironmentVariable("NODEV2_BUILD_FINGERPRINT") ?? "google/sunfish/sunfish:11/RQ3A.211001.001/7641976:user/release-keys";

        public static string Device => Fingerprint.Split('/')[2].Split(':')[0];

        public static class VERSION
        {
            public static string Release => Fingerprint.Split(':')[1].Split('/')[0];
        }
    }
}
