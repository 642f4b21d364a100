// Stand-in for MAUI's UI thread: one loop that runs posted work, async continuations, timers and
// MainThread calls in order on the thread that pumps it. The host and the tests pump it; it counts the
// async void handlers still running, so "idle" means every tap has been handled (or waits on a dialog).
using System.Collections.Concurrent;

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRepeating { get; set; }
        bool IsRunning { get; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public sealed class UiLoop : IDispatcher
    {
        public static UiLoop Current { get; private set; } = new();

        /// <summary>A new app gets a new UI thread: work and timers of an earlier app are dropped.</summary>
        internal static void Reset() => Current = new UiLoop();

        private readonly BlockingCollection<Action> _queue = new();
        private readonly List<Timer> _timers = new();
        private readonly Context _context;
        private int _pending;
        private Thread? _thread;

        private UiLoop() { _context = new Context(this); }

        /// <summary>Async void methods still running (handlers, OnAppearing ...).</summary>
        public int PendingOperations => Volatile.Read(ref _pending);

        /// <summary>Handlers waiting for the user's answer to a dialog.</summary>
        public int WaitingOnUser { get; internal set; }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        public bool Dispatch(Action action) { _queue.Add(action); return true; }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            var t = new Timer(this) { Interval = delay, IsRepeating = false };
            t.Tick += (_, _) => action();
            t.Start();
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        /// <summary>Runs an action on the loop now (the host's input) and returns once it has run.</summary>
        public void Invoke(Action action) { Dispatch(action); Pump(TimeSpan.Zero); }

        /// <summary>Runs queued work and due timers for the given time.</summary>
        public void Pump(TimeSpan duration) => RunUntil(() => false, duration);

        /// <summary>Runs queued work until every handler has finished or waits on a dialog (or the timeout passes).</summary>
        public bool RunUntilIdle(TimeSpan? timeout = null) =>
            RunUntil(() => _queue.Count == 0 && PendingOperations <= WaitingOnUser, timeout ?? TimeSpan.FromSeconds(30));

        public bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_context);
            _thread = Thread.CurrentThread;
            var end = DateTime.UtcNow + timeout;
            try
            {
                while (true)
                {
                    RunDueTimers();
                    while (_queue.TryTake(out var work)) { work(); RunDueTimers(); }
                    if (done()) return true;
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return false;
                    var wait = NextTimerDue() - DateTime.UtcNow;
                    if (wait > left) wait = left;
                    if (wait > TimeSpan.FromMilliseconds(50)) wait = TimeSpan.FromMilliseconds(50);
                    if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
                    if (_queue.TryTake(out var next, wait)) { next(); }
                }
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        private DateTime NextTimerDue()
        {
            lock (_timers) return _timers.Count == 0 ? DateTime.MaxValue : _timers.Min(t => t.Due);
        }

        private void RunDueTimers()
        {
            List<Timer> due;
            lock (_timers) due = _timers.Where(t => t.Due <= DateTime.UtcNow).ToList();
            foreach (var t in due) t.Fire();
        }

        private sealed class Context : SynchronizationContext
        {
            private readonly UiLoop _loop;
            public Context(UiLoop loop) { _loop = loop; }
            public override void Post(SendOrPostCallback d, object? state) => _loop._queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object? state)
            {
                if (Thread.CurrentThread == _loop._thread) d(state);
                else { using var done = new ManualResetEventSlim(); _loop._queue.Add(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
            }
            public override void OperationStarted() => Interlocked.Increment(ref _loop._pending);
            public override void OperationCompleted() => Interlocked.Decrement(ref _loop._pending);
            public override SynchronizationContext CreateCopy() => this;
        }

        private sealed class Timer : IDispatcherTimer
        {
            private readonly UiLoop _loop;
            internal DateTime Due;
            public Timer(UiLoop loop) { _loop = loop; }
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning { get; private set; }
            public event EventHandler? Tick;

            public void Start()
            {
                Due = DateTime.UtcNow + Interval;
                IsRunning = true;
                lock (_loop._timers) if (!_loop._timers.Contains(this)) _loop._timers.Add(this);
            }

            public void Stop()
            {
                IsRunning = false;
                lock (_loop._timers) _loop._timers.Remove(this);
            }

            internal void Fire()
            {
                if (IsRepeating) Due = DateTime.UtcNow + Interval; else Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    using Microsoft.Maui.Dispatching;

    public static class MainThread
    {
        public static bool IsMainThread => !UiLoop.Current.IsDispatchRequired;

        /// <summary>As in MAUI: runs the action at once when called on the main thread, otherwise posts it.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else UiLoop.Current.Dispatch(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) =>
            InvokeOnMainThreadAsync(() => { action(); return Task.CompletedTask; });

        public static Task InvokeOnMainThreadAsync(Func<Task> action)
        {
            if (IsMainThread) return action();
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            UiLoop.Current.Dispatch(async () =>
            {
                try { await action(); tcs.SetResult(); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task;
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiLoop.Current.Dispatch(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task;
        }
    }
}
