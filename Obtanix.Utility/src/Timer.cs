using System;
using System.Threading;

namespace Obtanix.Utility
{
    /// <summary>
    /// A timer that runs its callback on a synchronization context (or on a pool thread when
    /// there is none) and hands exceptions thrown by the callback to an exception callback.
    /// It fires once per <see cref="Start"/> unless <see cref="AutoReset"/> is set.
    /// </summary>
    public sealed class Timer : IDisposable
    {
        private readonly Action _elapsed;
        private readonly Action<Exception> _exception;
        private readonly object _lock = new object();
        private System.Threading.Timer _timer;
        private int _generation;
        private double _interval = 100;

        public Timer(Action elapsed, Action<Exception> exception, SynchronizationContext synchronizingObject)
        {
            _elapsed = elapsed ?? throw new ArgumentNullException(nameof(elapsed));
            _exception = exception;
            SynchronizingObject = synchronizingObject;
            _timer = new System.Threading.Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>Milliseconds between <see cref="Start"/> and the callback.</summary>
        public double Interval
        {
            get => _interval;
            set
            {
                if (value <= 0 || double.IsNaN(value))
                    throw new ArgumentOutOfRangeException(nameof(value), "The interval must be positive.");
                lock (_lock)
                {
                    _interval = value;
                    if (Enabled)
                        Arm();
                }
            }
        }

        /// <summary>When true the callback repeats every interval until <see cref="Stop"/>.</summary>
        public bool AutoReset { get; set; }

        public bool Enabled { get; private set; }

        public bool IsDisposed { get; private set; }

        /// <summary>The context the callback is posted to; null runs it on a pool thread.</summary>
        public SynchronizationContext SynchronizingObject { get; set; }

        /// <summary>Starts, or restarts, the interval.</summary>
        public void Start()
        {
            lock (_lock)
            {
                if (IsDisposed) throw new ObjectDisposedException(nameof(Timer));
                Enabled = true;
                Arm();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                Enabled = false;
                _generation++;
                _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void Arm()
        {
            _generation++;
            long due = (long)Math.Ceiling(_interval);
            _timer.Change(due, AutoReset ? due : Timeout.Infinite);
        }

        private void TimerCallback(object state)
        {
            int generation;
            lock (_lock)
            {
                if (!Enabled || IsDisposed) return;
                generation = _generation;
                if (!AutoReset) Enabled = false;
            }
            var context = SynchronizingObject;
            if (context != null)
                context.Post(_ => Run(generation), null);
            else
                Run(generation);
        }

        private void Run(int generation)
        {
            lock (_lock)
            {
                // A Stop or restart after the tick was queued cancels this run.
                if (IsDisposed || generation != _generation) return;
            }
            try
            {
                _elapsed();
            }
            catch (Exception ex)
            {
                if (_exception != null)
                    _exception(ex);
                else
                    System.Diagnostics.Trace.WriteLine("Timer callback failed: " + ex, "Obtanix.Utility.Timer");
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (IsDisposed) return;
                IsDisposed = true;
                Enabled = false;
                _generation++;
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
