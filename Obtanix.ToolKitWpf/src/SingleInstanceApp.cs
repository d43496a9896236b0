using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// Keeps one running copy per id. A later launch with a file argument sends its first argument
    /// to the running copy over a named pipe and exits if told to; with no arguments, or if the
    /// hand-off fails, it starts as a copy of its own.
    /// </summary>
    internal class SingleInstanceApp
    {
        #region Inner Types

        private const string DieMessage = "Die";
        private const string LiveMessage = "LiveOn";

        #endregion

        #region Fields

        /// <summary>
        /// Static so the mutex stays referenced for the life of the process; later launches see
        /// createdNew as false while it is held open.
        /// </summary>
        private static Mutex _mutex;
        private readonly Guid _id;
        private readonly StartupEventArgs _startupArgs;
        private NamedPipeServerStream _pipeServer;

        #endregion

        #region Event

        public event Action<StartupEventArgs> ApplicationStarts;

        public event Action<AnotherAppInstanceEventArgs> AnotherInstanceAttemptsToStart;

        #endregion

        #region Constructors and Destructor

        public SingleInstanceApp(Guid id, StartupEventArgs args)
        {
            _id = id;
            _startupArgs = args;
        }

        /// <summary>
        /// Nulling the field marks the instance disposed, which the connection callback checks
        /// before doing anything.
        /// </summary>
        public void Dispose()
        {
            _pipeServer?.Dispose();

            _pipeServer = null;
        }

        public bool IsDisposed => _pipeServer == null;

        #endregion

        #region Methods

        public void Run()
        {
            // Check if app is running
            _mutex = new Mutex(false, "Global\\{" + _id + "}", out var createdNew);
            // The Global\ prefix shares the mutex across all sessions on the machine, so
            // createdNew is false when a copy runs in any session.
            if (createdNew)
            {
                // If this is the only instance, start normally
                StartAppNormally();
            }
            else
            {
                // If no command line arguments, start normally
                if (_startupArgs.Args.Length == 0)
                {
                    StartAppNormally();
                }
                else
                {
                    // There are commandline args, try to open them in the previously opened instance
                    // Connect to the previously opened instance
                    using (var pipeClient = new NamedPipeClientStream(".", _id.ToString(), PipeDirection.InOut))
                    {
                        try
                        {
                            // Waits up to 3000 ms for the running copy's pipe; a timeout or any
                            // failure in the exchange lands in the catch, which starts this copy
                            // normally.
                            pipeClient.Connect(3000);
                            var stream = new StreamString(pipeClient);
                            stream.WriteString(_startupArgs.Args[0]);

                            // This side writes the file name, then blocks for one reply:
                            // DieMessage ends this process, LiveMessage lets it start as well.
                            var response = stream.ReadString();
                            switch (response)
                            {
                            case DieMessage:
                                Environment.Exit(0);
                                break;
                            case LiveMessage:
                                StartAppNormally();
                                break;
                            }
                        }
                        catch
                        {
                            StartAppNormally();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Startup handlers run before the server listens, so later launches can hand over files
        /// only after they return.
        /// </summary>
        private void StartAppNormally()
        {
            ApplicationStarts?.Invoke(_startupArgs);
            StartServer();
        }

        private void StartServer()
        {
            var security = new PipeSecurity();

            // Access rules needed for Windows 7 and 8
            try
            {
                // Built-in users may read and write the pipe; the current user, the creator owner
                // and LocalSystem get full control.
                security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadData | PipeAccessRights.WriteData | PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow));
                security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
                security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
                security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

                // Create the new async pipe 
                _pipeServer = new NamedPipeServerStream(_id.ToString(), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, security);

                // Wait for a connection
                _pipeServer.BeginWaitForConnection(ConnectionRequested, _pipeServer);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Unable to start SingleInstanceApp named pipe server. " + ex);
                Trace.WriteLine("Access Rules Granted:");
                foreach (PipeAccessRule item in security.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    Trace.WriteLine(item.IdentityReference?.Value);
                }
            }
        }

        /// <summary>
        /// Each server instance serves one request: read a file name, raise the event, reply, then
        /// dispose and open a fresh instance for the next launch.
        /// </summary>
        private void ConnectionRequested(IAsyncResult asyncResult)
        {
            // After Dispose the pending wait still completes into this callback; returning here
            // ends the listen loop instead of restarting it.
            if (IsDisposed)
            {
                return;
            }

            // Get the pipe
            using (var pipeServer = (NamedPipeServerStream)asyncResult.AsyncState)
            {
                try
                {
                    // End waiting for the connection
                    pipeServer.EndWaitForConnection(asyncResult);

                    // Read data and prevent access to it until the pipe is released
                    var streamString = new StreamString(pipeServer);
                    // Handlers may set Terminate; the reply is chosen from it only after all
                    // handlers have run.
                    var eventArgs = new AnotherAppInstanceEventArgs(streamString.ReadString());

                    // Notify other instance is requested to open a file
                    AnotherInstanceAttemptsToStart?.Invoke(eventArgs);

                    // Respond to the open request
                    streamString.WriteString(eventArgs.Terminate ? DieMessage : LiveMessage);
                }
                catch (IOException exception)
                {
                    // error when main window is closing
                    Trace.WriteLine(exception.Message);
                }
                catch (ObjectDisposedException objectDisposedException)
                {
                    // This is called once when main window is closed
                    Trace.WriteLine(objectDisposedException.Message);
                }
            }

            // Listen for the next request
            StartServer();
        }

        #endregion
        /// <summary>
        /// Returns a handler that restores and raises w on its dispatcher thread, so it can be
        /// invoked from any thread.
        /// </summary>
        public static EventHandler BringToFrontWhenCalled(Window w)
        {
            return (obj, e) =>
            {
                if (w != null)
                {
                    w.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (w.WindowState == WindowState.Minimized)
                            w.WindowState = WindowState.Normal;

                        // Trick to bring to front (well to the top of the z-order but lower than the topmost windows)
                        // Store the old value, do a switch, and put it back.
                        // This is something like the old Win32
                        // SetWindowPos(m_Window, HWND_TOP, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
                        bool top = w.Topmost;
                        // Setting Topmost and restoring it lifts the window above other
                        // non-topmost windows without leaving it topmost.
                        w.Topmost = true;
                        w.Topmost = top;
                    }));
                }
            };
        }
    }

    /// <summary>
    /// FileName is the first command-line argument of the launch that was handed over.
    /// </summary>
    public class AnotherAppInstanceEventArgs
    {
        public AnotherAppInstanceEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public bool Terminate { get; set; }
    }
}
