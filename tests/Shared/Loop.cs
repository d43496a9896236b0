using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Xunit;

namespace Obtanix.Tests
{
    /// <summary>
    /// A synchronization context with one thread of its own, as the application's UI thread: what is
    /// posted runs there, in order; tests run their calls on it with Run.
    /// </summary>
    internal sealed class Loop : SynchronizationContext, IDisposable
    {
        private static readonly Lazy<Loop> Shared = new Lazy<Loop>(() =>
        {
            var loop = new Loop();
            SynchronizationContextProvider.Singleton.Context = loop;
            return loop;
        });

        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public Loop()
        {
            _thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var work in _work.GetConsumingEnumerable())
                {
                    try { work(); }
                    catch (Exception e) { System.Diagnostics.Trace.WriteLine(e, "Test loop"); }
                }
            }) { IsBackground = true, Name = "Test loop" };
            _thread.Start();
        }

        /// <summary>The loop that the tests of an assembly share: the program's context from its first use.</summary>
        public static Loop Instance => Shared.Value;

        public override void Post(SendOrPostCallback d, object state)
        {
            try { _work.Add(() => d(state)); }
            catch (InvalidOperationException) { } // posted by a timer after the test ended
        }

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        public void Run(Action action) => Run(() => { action(); return true; });

        public T Run<T>(Func<T> function)
        {
            if (Thread.CurrentThread == _thread)
                return function();
            var result = new TaskCompletionSource<T>();
            Post(state =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            }, null);
            return Wait(result.Task);
        }

        public static T Wait<T>(Task<T> task)
        {
            Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "Timed out after 30 s");
            return task.GetAwaiter().GetResult();
        }

        public void Dispose() => _work.CompleteAdding();
    }
}
