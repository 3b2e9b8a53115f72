// Stand-in for a phone's UI thread (Android's main looper): a single-threaded SynchronizationContext with a queue and timers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace HeadlessForms
{
    /// <summary>
    /// The "main thread": callbacks posted here run one at a time on the thread that pumps the loop.
    /// It counts pending async-void work so a caller can pump until the app has settled.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        class Timer
        {
            public TimeSpan Interval;
            public TimeSpan Due;
            public Func<bool> Callback;
        }

        readonly object _gate = new object();
        readonly object _pumpLock = new object();
        readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<Timer> _timers = new List<Timer>();
        readonly List<Exception> _errors = new List<Exception>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        static readonly TimeSpan QuietTime = TimeSpan.FromMilliseconds(100);
        static readonly TimeSpan MaxWait = TimeSpan.FromMilliseconds(20);
        TimeSpan _lastCallback;
        int _pendingOperations;
        Thread _thread;

        public MainLoop()
        {
            _thread = Thread.CurrentThread;
        }

        /// <summary>Called to find out whether the loop should stop waiting (e.g. an alert waits for an answer).</summary>
        public Func<bool> IsWaitingForAnswer { get; set; }

        /// <summary>Called on the loop when nothing is queued (like a frame being drawn); returns true when it did work.</summary>
        public Func<bool> Idle { get; set; }

        public bool IsQuitting { get; private set; }

        public int PendingOperations => Volatile.Read(ref _pendingOperations);

        /// <summary>True on the thread that pumps (or last pumped) the loop.</summary>
        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Quit()
        {
            lock (_gate)
            {
                IsQuitting = true;
                Monitor.PulseAll(_gate);
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_gate)
            {
                _queue.Enqueue((d, state));
                Monitor.PulseAll(_gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }, state);
                done.Wait();
                if (error != null)
                    ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref _pendingOperations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _pendingOperations);
            lock (_gate)
                Monitor.PulseAll(_gate);
        }

        /// <summary>Calls callback on the loop after interval, again and again while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_gate)
            {
                _timers.Add(new Timer { Interval = interval, Due = _clock.Elapsed + interval, Callback = callback });
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Posts action to the loop.</summary>
        public void BeginInvoke(Action action)
        {
            Post(_ => action(), null);
        }

        /// <summary>Starts work on the loop; it counts as pending until its task completes. Call a pump method to run it.</summary>
        public Task Run(Func<Task> work)
        {
            var result = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            OperationStarted();
            Post(async _ =>
            {
                try
                {
                    await work();
                    result.SetResult(null);
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
                finally
                {
                    OperationCompleted();
                }
            }, null);
            return result.Task;
        }

        /// <summary>Starts action on the loop. Call a pump method to run it.</summary>
        public Task Run(Action action)
        {
            return Run(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Pumps until no callback is queued, no timer is due, no async-void operation or HTTP request is pending
        /// and no callback has come for 100 ms, or an answer is awaited, or max has elapsed. Returns true when settled.
        /// </summary>
        public bool RunUntilSettled(TimeSpan max)
        {
            return Pump(() => PendingOperations == 0 && _clock.Elapsed - _lastCallback >= QuietTime, max);
        }

        /// <summary>Pumps for the given time (stops early when an answer is awaited or the loop quits).</summary>
        public void RunFor(TimeSpan time)
        {
            Pump(() => false, time);
        }

        /// <summary>Pumps until done() is true with nothing queued, or an answer is awaited, or max has elapsed (TimeSpan.MaxValue: no limit).</summary>
        public bool Pump(Func<bool> done, TimeSpan max)
        {
            var deadline = max == TimeSpan.MaxValue ? max : _clock.Elapsed + max;
            lock (_pumpLock)
            {
                var previousContext = Current;
                _thread = Thread.CurrentThread;
                SetSynchronizationContext(this);
                try
                {
                    while (true)
                    {
                        if (IsQuitting || (IsWaitingForAnswer?.Invoke() ?? false))
                            return false;
                        if (RunOne())
                            continue;
                        if (RunIdle())
                            continue;
                        if (done())
                            return true;
                        lock (_gate)
                        {
                            var now = _clock.Elapsed;
                            if (now >= deadline)
                                return false;
                            if (_queue.Count > 0 || IsQuitting)
                                continue;
                            var wait = deadline - now;
                            foreach (var timer in _timers)
                            {
                                if (timer.Due - now < wait)
                                    wait = timer.Due - now;
                            }
                            if (wait > MaxWait)
                                wait = MaxWait;
                            if (wait > TimeSpan.Zero)
                                Monitor.Wait(_gate, wait);
                        }
                    }
                }
                finally
                {
                    SetSynchronizationContext(previousContext);
                }
            }
        }

        /// <summary>Takes the exceptions that escaped callbacks since the last call.</summary>
        public List<Exception> TakeErrors()
        {
            lock (_gate)
            {
                var errors = new List<Exception>(_errors);
                _errors.Clear();
                return errors;
            }
        }

        bool RunIdle()
        {
            try
            {
                return Idle?.Invoke() ?? false;
            }
            catch (Exception e)
            {
                lock (_gate)
                    _errors.Add(e);
                return false;
            }
        }

        bool RunOne()
        {
            SendOrPostCallback callback = null;
            object state = null;
            Timer dueTimer = null;
            lock (_gate)
            {
                var now = _clock.Elapsed;
                foreach (var timer in _timers)
                {
                    if (timer.Due <= now && (dueTimer == null || timer.Due < dueTimer.Due))
                        dueTimer = timer;
                }
                if (dueTimer != null)
                    _timers.Remove(dueTimer);
                else if (_queue.Count > 0)
                    (callback, state) = _queue.Dequeue();
                else
                    return false;
            }
            try
            {
                if (dueTimer != null)
                {
                    if (dueTimer.Callback())
                    {
                        lock (_gate)
                        {
                            dueTimer.Due = _clock.Elapsed + dueTimer.Interval;
                            _timers.Add(dueTimer);
                        }
                    }
                }
                else
                {
                    _lastCallback = _clock.Elapsed;
                    callback(state);
                }
            }
            catch (Exception e)
            {
                lock (_gate)
                    _errors.Add(e);
            }
            return true;
        }
    }
}
