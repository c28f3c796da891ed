// Stands in for Mono.Android's Android.OS: Bundle, Build of the stand-in device, its storage (under the
// device folder), and the main thread's Looper and Handler (a queue of work that Looper.Loop runs on
// the main thread until Quit).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Bundle here holds nothing, unlike Android's, which stores key–value pairs.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29,
    }

    public static class Build
    {
        public static string Model => "Selvedex stand-in";
        public static string Fingerprint => "selvedex/standin/standin:10/QP1A/1:user/release-keys";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    /// <summary>The stand-in device's storage: the folder SELVEDEX_DEVICE_DIR names (by default ~/.selvedex/device).</summary>
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        internal static string DeviceDirectory
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("SELVEDEX_DEVICE_DIR");
                return string.IsNullOrEmpty(dir) ? System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".selvedex", "device") : dir;
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(DeviceDirectory, "storage", type));
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Looper
    {
        private readonly Queue<(DateTime due, Action action)> _queue = new Queue<(DateTime, Action)>();
        private readonly List<(DateTime due, Action action)> _delayed = new List<(DateTime, Action)>();
        private Thread _thread;
        private bool _quit;

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread => _thread;

        public bool IsCurrentThread => _thread == Thread.CurrentThread;

        /// <summary>
        /// Returns null on every thread other than the main one, because this stub has no
        /// per-thread loopers, unlike Android, where any thread can prepare its own.
        /// </summary>
        public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

        public static void PrepareMainLooper()
        {
            // A second call simply rebinds the main looper to the calling thread, where Android
            // throws IllegalStateException.
            MainLooper._thread = Thread.CurrentThread;
        }

        /// <summary>Runs the main queue on the calling thread, which becomes the main thread, until Quit.</summary>
        public static void Loop()
        {
            var looper = MainLooper;
            looper._thread = Thread.CurrentThread;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Android.App.Application.SynchronizationContext);
            try
            {
                while (true)
                {
                    Action next;
                    lock (looper._queue)
                    {
                        var now = DateTime.UtcNow;
                        for (var i = 0; i < looper._delayed.Count; i++)
                        {
                            if (looper._delayed[i].due <= now)
                            {
                                looper._queue.Enqueue(looper._delayed[i]);
                                looper._delayed.RemoveAt(i--);
                            }
                        }

                        if (looper._queue.Count == 0)
                        {
                            if (looper._quit)
                            {
                                looper._quit = false;
                                return;
                            }

                            var wait = 200;
                            foreach (var d in looper._delayed)
                            {
                                wait = Math.Min(wait, Math.Max(1, (int)(d.due - now).TotalMilliseconds));
                            }

                            Monitor.Wait(looper._queue, wait);
                            continue;
                        }

                        next = looper._queue.Dequeue().action;
                    }

                    next();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Lets Loop return once the work already queued has run.</summary>
        public void Quit()
        {
            // Unlike Android, whose quit drops pending messages and refuses on the main looper
            // with IllegalStateException, this stub lets the work already queued run before Loop
            // returns.
            lock (_queue)
            {
                _quit = true;
                Monitor.PulseAll(_queue);
            }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (_queue)
            {
                var due = DateTime.UtcNow.AddMilliseconds(delayMillis);
                if (delayMillis <= 0)
                {
                    _queue.Enqueue((due, action));
                }
                else
                {
                    _delayed.Add((due, action));
                }

                Monitor.PulseAll(_queue);
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public Looper Looper => _looper;

        /// <summary>
        /// Always returns true here, while Android returns false once the looper is quitting.
        /// </summary>
        public bool Post(Action action)
        {
            _looper.Enqueue(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Enqueue(action, delayMillis);
            return true;
        }
    }
}
