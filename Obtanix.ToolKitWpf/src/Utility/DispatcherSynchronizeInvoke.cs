using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace Obtanix.ToolKitWpf.Utility
{
    /// <summary>
    /// ISynchronizeInvoke over a WPF dispatcher, for the view models that take a synchronizing
    /// object (the settings editors): calls from other threads run on the dispatcher's thread.
    /// </summary>
    public class DispatcherSynchronizeInvoke : ISynchronizeInvoke
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizeInvoke(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public bool InvokeRequired => !_dispatcher.CheckAccess();

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return new OperationResult(_dispatcher.BeginInvoke(method, args ?? new object[0]));
        }

        public object EndInvoke(IAsyncResult result)
        {
            var operation = ((OperationResult)result).Operation;
            operation.Wait();
            return operation.Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return InvokeRequired ? _dispatcher.Invoke(method, args ?? new object[0]) : method.DynamicInvoke(args);
        }

        private sealed class OperationResult : IAsyncResult
        {
            public OperationResult(DispatcherOperation operation)
            {
                Operation = operation;
            }

            public DispatcherOperation Operation { get; }

            public bool IsCompleted => Operation.Status == DispatcherOperationStatus.Completed || Operation.Status == DispatcherOperationStatus.Aborted;

            public WaitHandle AsyncWaitHandle => ((IAsyncResult)Operation.Task).AsyncWaitHandle;

            public object AsyncState => null;

            public bool CompletedSynchronously => false;
        }
    }
}
