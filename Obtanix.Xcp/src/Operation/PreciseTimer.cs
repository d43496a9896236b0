using System;
using System.Threading;
using Obtanix.Utility;
using Timer = Obtanix.Utility.Timer;

namespace Obtanix.Xcp.Operation
{
    
    /// <summary>
    /// Implements a class where arbitrarily small intervals can be
    /// honored. The way this class honors small intervals is that it runs out all
    /// intervals smaller than the system timer resolution using a tight
    /// loop. 
    /// CAUTION: This could possibly stay at 100% CPU for these small intervals.
    /// </summary>
    public sealed class PreciseTimer : IDisposable
    {
        private readonly TimeSpan _interval;
        private Timer _timer;
        private readonly SynchronizationContext _synchronizingObject;
        private readonly System.Diagnostics.Stopwatch _stopWatch = new System.Diagnostics.Stopwatch();

        // cannot configure this. it is based according to author's system.
        private readonly TimeSpan _systemTimerResolution = TimeSpan.FromMilliseconds(30);

        public PreciseTimer(TimeSpan interval, Action<PreciseTimer> elapsedAction, SynchronizationContext synchronizingObject)
        {
            _interval = interval;
            Elapsed += elapsedAction;
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            Stop();
        }

        public event Action<PreciseTimer> Elapsed;

        public void Start()
        {
            // A second Start while the timer is running is ignored, so the first deadline still
            // stands.
            if (IsRunning)
            {
                return;
            }
                
            // The whole interval is measured from here, so the wait on the coarse timer and the
            // spin add up to the exact interval.
            _stopWatch.Restart();

            // exit immediately if the interval is so small it is unrecognizable
            if (_interval < _systemTimerResolution)
            {
                RunOutRemainingTime();
                IndicateElapsed();
                return;
            }

            // honor the portion of time that is recognizable by the system timer. the remainder
            // we will run out manually
            _timer =
                new Timer(TimerElapsed, null, _synchronizingObject)
                {
                    Interval = (_interval - _systemTimerResolution).TotalMilliseconds
                };
            _timer.Start();
        }

        private void RunOutRemainingTime()
        {
            while (_stopWatch.Elapsed < _interval)
            {
                Thread.SpinWait(1);
            }
        }

        private void TimerElapsed()
        {
            // Ignores a tick that arrives after Stop.
            if (!IsRunning)
            {
                return;
            }

            // The timer is disposed before the callback so that a Start called from inside Elapsed
            // creates a fresh timer.
            DisposeTimer();
            RunOutRemainingTime();
            IndicateElapsed();
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            DisposeTimer();
        }

        public bool IsRunning
        {
            get { return _timer != null; }
        }

        private void IndicateElapsed()
        {
            if (Elapsed != null)
                Elapsed(this);
        }

        private void DisposeTimer()
        {
            _timer.Dispose();
            _timer = null;
        }
    }
}
