using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Obtanix.Automation
{
    /// <summary>
    /// A SynchronizationContext implementation which runs on a dedicated thread in an STA apartment.
    /// This emulates the unique parts of WPF's Dispatcher message loop and dispatching constructs.
    /// Must be disposed when finished being used. It is thread-safe and passes all exceptions back to the user.
    /// </summary>
    public class AutomationSynchronizationContext : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// A queued callback; CompletionSource is set only for Send, so Post callers get no result.
        /// </summary>
        private sealed class Request
        {
            public SendOrPostCallback Callback { get; }
            public object State { get; }
            public TaskCompletionSource<object> CompletionSource { get; }

            public Request(SendOrPostCallback callback, object state, TaskCompletionSource<object> completionSource = null)
            {
                Callback = callback;
                State = state;
                CompletionSource = completionSource;
            }
        }

        private readonly BlockingCollection<Request> _requests = new BlockingCollection<Request>();
        private readonly Thread _contextThread;
        /// <summary>
        /// Volatile so a Dispose on one thread is seen by Post and Send on others.
        /// </summary>
        private volatile bool _disposed = false;

        public AutomationSynchronizationContext()
        {
            //Start the message loop thread with an STA apartment
            _contextThread = new Thread(ProcessQueue) { IsBackground = true };
            // The apartment must be set before Start; once the thread is running it can no longer
            // be set.
            _contextThread.SetApartmentState(ApartmentState.STA);
            _contextThread.Start();
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // Completing adding lets GetConsumingEnumerable drain what is queued and then end the
            // loop.
            _requests.CompleteAdding();   // Stop accepting new messages
            //Let the thread finish working out any remaining messages
            if (!_contextThread.Join(5000))
            {   // Optional grace period
                try { _contextThread.Interrupt(); } catch { } // Force exit
            }
            // Disposed only once the worker has exited, since it may still be enumerating the
            // collection.
            if (!_contextThread.IsAlive)
                _requests.Dispose();
        }

        //Alerts this thread to execute the given code as soon as possible
        public override void Post(SendOrPostCallback d, object state)
        {
            if (d == null) throw new ArgumentNullException(nameof(d));

            // The early check covers most calls; Add still throws if disposal races in, which is
            // caught below.
            ThrowIfDisposed();
            try
            {
                _requests.Add(new Request(d, state));
            }
            catch (InvalidOperationException)
            {
                throw new ObjectDisposedException(nameof(AutomationSynchronizationContext), "Cannot post to a disposed context.");
            }
        }

        //Alerts this thread to execute the given code and waits for the other thread to execute it
        public override void Send(SendOrPostCallback d, object state)
        {
            if (d == null) throw new ArgumentNullException(nameof(d));

            ThrowIfDisposed();
            // A Send from the context thread would wait on a queue only it can drain, so the call
            // runs inline.
            if (Thread.CurrentThread == _contextThread)
            {
                d(state); // Avoid deadlock if called from context thread
                return;
            }

            var tcs = new TaskCompletionSource<object>();
            try
            {
                _requests.Add(new Request(d, state, tcs));  // Attach completion source
            }
            catch (InvalidOperationException)
            {
                throw new ObjectDisposedException(nameof(AutomationSynchronizationContext), "Cannot send to a disposed context.");
            }

            try
            {
                // Blocks until the worker sets the result or exception for this request.
                tcs.Task.Wait();  // Await completion
            }
            catch (AggregateException ex)
            {
                // Rethrowing resets the inner exception's stack trace to this point.
                throw ex.InnerException ?? ex;  // Preserve original exception for callers
            }
        }

        //Continually checks to see if there are any messages to process from other threads, and executes them as they are retrieved
        private void ProcessQueue()
        {
            try
            {
                // Set the current SynchronizationContext on this thread
                SetSynchronizationContext(this);

                foreach (var request in _requests.GetConsumingEnumerable())
                {
                    try
                    {
                        request.Callback(request.State);
                        request.CompletionSource?.SetResult(null);  // Signal success
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"{nameof(AutomationSynchronizationContext)}: Exception processing request: {ex}");
                        request.CompletionSource?.SetException(ex); // Signal failure
                    }
                }
            }
            catch (OperationCanceledException) { }  // Graceful exit
        }

        private void ThrowIfDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(AutomationSynchronizationContext));
        }
    }
}
