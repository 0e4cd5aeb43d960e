// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.OS, with the UI thread.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }
        public void PutString(string key, string value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public bool GetBoolean(string key) => _values.TryGetValue(key, out var v) && v is bool b && b;
        internal IEnumerable<KeyValuePair<string, object>> Values => _values;
    }

    public interface IBinder : Android.Runtime.IJavaObject { }

    internal sealed class WindowToken : Java.Lang.Object, IBinder
    {
        internal static readonly WindowToken Instance = new WindowToken();
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper) { _looper = looper; }
        /// <summary>
        /// Always returns true here; Android's PostDelayed returns false when the looper is
        /// quitting and the action will not run.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Post(action, delayMillis);
            return true;
        }
    }

    /// <summary>
    /// The UI thread: runs posted actions one at a time in the order they are due, with a
    /// SynchronizationContext that brings awaited continuations back to it. It is idle when nothing is
    /// queued (delayed actions included) and no async void operation is open.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private readonly object _lock = new object();
        private readonly List<(long Due, long Seq, Action Action)> _queue = new List<(long, long, Action)>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Thread _thread;
        private long _seq;
        private int _operations;
        private bool _busy;
        private bool _quit;

        public static Looper MainLooper { get; private set; }

        /// <summary>Exceptions thrown on the UI thread and not caught by the app (a crash on Android).</summary>
        internal List<Exception> Errors { get; } = new List<Exception>();

        private Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        }

        internal static Looper StartMain()
        {
            MainLooper = new Looper();
            MainLooper._thread.Start();
            return MainLooper;
        }

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (_lock)
            {
                _queue.Add((_clock.ElapsedMilliseconds + Math.Max(0, delayMillis), _seq++, action));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown here.</summary>
        internal void Send(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        internal void Report(Exception error)
        {
            lock (_lock) Errors.Add(error);
        }

        internal void OperationStarted()
        {
            lock (_lock) _operations++;
        }

        internal void OperationCompleted()
        {
            lock (_lock)
            {
                _operations--;
                Monitor.PulseAll(_lock);
            }
        }

        internal bool WaitIdle(TimeSpan timeout)
        {
            var end = _clock.Elapsed + timeout;
            lock (_lock)
            {
                while (_busy || _queue.Count > 0 || _operations > 0)
                {
                    var left = end - _clock.Elapsed;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(_lock, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
                return true;
            }
        }

        /// <summary>
        /// Unlike Android's Quit, which returns at once, this waits up to five seconds for the UI
        /// thread to end when called from another thread.
        /// </summary>
        internal void Quit()
        {
            lock (_lock)
            {
                _quit = true;
                Monitor.PulseAll(_lock);
            }
            if (!IsCurrentThread)
                _thread.Join(TimeSpan.FromSeconds(5));
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_quit)
                            return;
                        var index = -1;
                        for (var i = 0; i < _queue.Count; i++)
                            if (index < 0 || _queue[i].Due < _queue[index].Due || (_queue[i].Due == _queue[index].Due && _queue[i].Seq < _queue[index].Seq))
                                index = i;
                        var now = _clock.ElapsedMilliseconds;
                        if (index >= 0 && _queue[index].Due <= now)
                        {
                            next = _queue[index].Action;
                            _queue.RemoveAt(index);
                            _busy = true;
                            break;
                        }
                        Monitor.Wait(_lock, index < 0 ? 1000 : (int)Math.Min(1000, _queue[index].Due - now));
                    }
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    // Unlike Android, where an uncaught exception on the main thread ends the
                    // process, the loop stores it and goes on with the next action.
                    Report(e);
                }
                lock (_lock)
                {
                    _busy = false;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        private sealed class UiSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public UiSynchronizationContext(Looper looper) { _looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _looper.Send(() => d(state));
            public override void OperationStarted() => _looper.OperationStarted();
            public override void OperationCompleted() => _looper.OperationCompleted();
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public enum BuildVersionCodes { JellyBeanMr1 = 17 }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryDownloads => "Download";
    }
}
