using System;
using System.Collections.Generic;
using System.Threading;

namespace Obtanix.Tests
{
    /// <summary>Runs posted callbacks on the test's thread, only when the test pumps it.</summary>
    internal sealed class PumpContext : SynchronizationContext
    {
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> _queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue)
            {
                _queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
        }

        /// <summary>Runs everything posted, including what the callbacks post.</summary>
        public void Pump()
        {
            for (int i = 0; i < 10000; i++)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }
                    item = _queue.Dequeue();
                }
                item.Key(item.Value);
            }
        }

        /// <summary>Pumps until the condition holds (work arrives from other threads); false after the time-out.</summary>
        public bool PumpUntil(Func<bool> condition, int timeoutMs = 30000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                Pump();
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(5);
            }
            return condition();
        }
    }
}
