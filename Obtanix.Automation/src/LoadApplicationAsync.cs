/*
 * Runs one application load on a device by driving a FirmwareUpdateProcedure and answering each of
 * its requests with a fixed choice. It skips settings preservation, supplies the stored network
 * and session, acknowledges a product ID mismatch, gives a null SID document and fills in security
 * login data. Work starts inside the constructor. Each progress event edits one shared progress
 * state and posts a copy to the caller through the shared synchronization context. Every load ends
 * in LoadFinished or in Abort, and both post a last message, post the finished callback and then
 * dispose; only Abort sets Exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.ToolKit.Wizard;
using Obtanix.Xcp;

namespace Obtanix.Automation
{
    /// <summary>
    /// LoadApplicationAsync is an encapsulation layer around the FirmwareUpdateProcedure making it
    /// less complex and more easily managed.  It answers the events raised by the FirmwareUpdateProcedure
    /// and reports progress and completion of the load.
    /// </summary>
    internal class LoadApplicationAsync : IDisposable
    {
        private readonly string                 _filePath;
        /// <summary>
        /// Login data for RequestForProgrammingLogin: the provider serves a Servlink factory, while
        /// the DLL path and password serve an Xcp factory. Each public constructor sets only its
        /// own subset and leaves the rest null.
        /// </summary>
        private readonly ISecurityPasswordProvider _securityPasswordProvider;
        private readonly string                 _securityDllPath;
        private readonly string                 _password;
        private readonly INetwork               _network;
        private readonly ISession               _session;
        private readonly Action<Progress>       _progressUpdated;
        private readonly Action                 _finished;
        /// <summary>
        /// Shared progress state that each handler updates in place; it leaves the class only as
        /// copies made in SignalProgress.
        /// </summary>
        private Progress                        _currentProgress;
        /// <summary>
        /// Null before StartLoad and after Dispose; SessionSidRequested checks for null so that a
        /// SID request arriving after the load has ended is ignored.
        /// </summary>
        private FirmwareUpdateProcedure         _firmwareUpdateProcedure;

        /// <summary>
        /// Loads using a password provider for a Servlink login. The chained constructor runs
        /// first, so the file check and the session hookup are done before the provider is stored
        /// and StartLoad begins.
        /// </summary>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath,
            ISecurityPasswordProvider securityPasswordProvider, Action<Progress> progressUpdated, Action finished)
            : this(network, session, filePath, progressUpdated, finished)
        {
            _securityPasswordProvider = securityPasswordProvider;
            StartLoad();
        }

        /// <summary>
        /// Loads using a security DLL path for an Xcp login, with no password.
        /// </summary>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath, string securityDllPath,
            Action<Progress> progressUpdated, Action finished)
            : this(network, session, filePath, progressUpdated, finished)
        {
            _securityDllPath = securityDllPath;
            StartLoad();
        }

        /// <summary>
        /// Same as the DLL-path overload, and also supplies the password used when the Xcp factory
        /// reports that it requires one.
        /// </summary>
        internal LoadApplicationAsync(INetwork network, ISession session, string filePath, string securityDllPath,
            string password, Action<Progress> progressUpdated, Action finished)
            : this(network, session, filePath, progressUpdated, finished)
        {
            _securityDllPath = securityDllPath;
            _password = password;
            StartLoad();
        }

        /// <summary>
        /// Shared setup. A missing file throws ArgumentException before any session event is
        /// hooked, so a failed construction leaves no handler attached.
        /// </summary>
        private LoadApplicationAsync(INetwork network, ISession session, string filePath,
            Action<Progress> progressUpdated, Action finished)
        {
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("Invalid file path");
            }

            _network = network;
            _session = session;
            _filePath = filePath;
            _progressUpdated = progressUpdated;
            _finished = finished;

            // Stays hooked until the session aborts, when SessionDisconnected unhooks both
            // handlers.
            _session.SidRequested += SessionSidRequested;
            _session.Aborted += SessionDisconnected;
        }

        /// <summary>
        /// Disposes the procedure at most once: the null check and the reset make repeat calls from
        /// LoadFinished, Abort or the owner do nothing. Session event handlers are not touched
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (_firmwareUpdateProcedure != null)
            {
                _firmwareUpdateProcedure.Dispose();
                _firmwareUpdateProcedure = null;
            }
        }

        /// <summary>
        /// The exception (if any) for the load
        /// </summary>
        public Exception Exception { get; set; }

        private void ConnectFailed(Exception exception)
        {
            Abort(exception);
        }

        /// <summary>
        /// Reports initial progress, builds the procedure with the four completion callbacks, hooks
        /// every request and progress event, then starts it. Hooking comes before Start so handlers
        /// are in place for any event that Start raises.
        /// </summary>
        private void StartLoad()
        {
            _currentProgress.Message = "Initializing...";
            SignalProgress();

            // The procedure gets the folder that holds the file; the full file path goes to Start.
            _firmwareUpdateProcedure = new FirmwareUpdateProcedure(
                    Path.GetDirectoryName(_filePath),
                    LoadFinished,
                    LoadFailed,
                    LoadCancelled,
                    IsResettingAfterSettingLoad);

            _firmwareUpdateProcedure.FirmwareFileInvalid += InvalidApplicationFile;
            _firmwareUpdateProcedure.RequestForSettingsPreserve += PromptForPreserve;
            _firmwareUpdateProcedure.RequestForNetworkAndSession += GetNetworkAndSession;
            _firmwareUpdateProcedure.UpdateCompatibilityMismatch += ProductIdMismatch;
            _firmwareUpdateProcedure.RequestForProgrammingLogin += RequestForProgrammingLogin;
            _firmwareUpdateProcedure.RequestForSidDocument += SessionSidRequested;
            _firmwareUpdateProcedure.GettingProductInformation += GettingProductInformation;
            _firmwareUpdateProcedure.FirmwareLoadingStarted += FirmwareLoadingStarted;
            _firmwareUpdateProcedure.FirmwareLoadingStateChange += FirmwareLoadingStateChange;
            _firmwareUpdateProcedure.FirmwareWrite += FirmwareWrite;

            _firmwareUpdateProcedure.Start(_filePath);
        }

        /// <summary>
        /// Success end: posts the final message and the finished callback, then disposes. Exception
        /// is left unchanged, so the owner can tell this path from Abort.
        /// </summary>
        private void LoadFinished()
        {
            Trace("Finished loading application");
            _currentProgress.Message = "Application loaded successfully.";
            SignalProgress();
            SignalFinished();
            Dispose();
        }

        private void LoadFailed(string failureDescription)
        {
            Abort(new Exception("Failed to load application: " + failureDescription));
        }

        private void LoadCancelled()
        {
            Abort(new Exception("Failed to load application: Load was cancelled"));
        }

        /// <summary>
        /// Given to the procedure as its reset query; it always answers false.
        /// </summary>
        private bool IsResettingAfterSettingLoad()
        {
            return false;
        }

        private void InvalidApplicationFile()
        {
            Abort(new Exception("Invalid application file"));
        }

        /// <summary>
        /// Request events are answered at once with no user prompt; here the load continues without
        /// preserving settings.
        /// </summary>
        private void PromptForPreserve()
        {
            Trace("PromptForPreserve");

            _firmwareUpdateProcedure.ContinueLoadWithoutSettingsPreserve();
        }

        private void GetNetworkAndSession()
        {
            Trace("GetNetworkAndSession");

            // Hands over the network and session that were given to the constructor.
            _firmwareUpdateProcedure.ContinueLoadWithNetworkAndSession(_network, _session);
        }

        private void ProductIdMismatch()
        {
            Trace("ProductIdMismatch");

            // A product ID mismatch is acknowledged, and the load goes on instead of stopping.
            _firmwareUpdateProcedure.ContinueLoadAfterProductIdAcknowledge();
        }

        /// <summary>
        /// Fills the factory with the login data its type needs, reports progress, then runs Login.
        /// Success continues through ContinueLoadAfterSecurityLogin, and failure ends in Abort
        /// through ProgrammingLoginFailed. A factory of any other type gets no data and goes
        /// straight to Login.
        /// </summary>
        private void RequestForProgrammingLogin(IProgrammingSecurityLoginOperationFactory securityLoginOperationFactory)
        {
            Trace("RequestForProgrammingLoginCredentials");

            if (securityLoginOperationFactory is Servlink.ProgrammingSecurityLoginOperationFactory)
            {
                var servlinkSecFactory = (Servlink.ProgrammingSecurityLoginOperationFactory)securityLoginOperationFactory;

                if (_securityPasswordProvider == null)
                {
                    Abort(new Exception("Programming login required and no security password provider assigned"));
                    // The return matters here: Abort has already disposed and nulled the
                    // procedure, so the Login call below, which dereferences it, must not run.
                    return;
                }

                // The provider turns the device's seed into the key the factory sends.
                servlinkSecFactory.Key = _securityPasswordProvider.GetLogInCredentials(servlinkSecFactory.Seed);
            }
            else if (securityLoginOperationFactory is Obtanix.Xcp.ProgrammingSecurityLoginOperationFactory)
            {
                var secFactory = (Xcp.ProgrammingSecurityLoginOperationFactory)securityLoginOperationFactory;

                if (_securityDllPath == null)
                {
                    Abort(new Exception("Unable to continue programming because the path to the security dll was not assigned"));
                    return;
                }

                secFactory.SecurityDllPath = _securityDllPath;

                if (secFactory.RequiresPassword)
                {
                    // Set only when the factory asks for it; under the DLL-path-only constructor
                    // this value is null.
                    secFactory.Password = _password;
                }
            }

            _currentProgress.Message = "Logging in to the device.";
            SignalProgress();

            securityLoginOperationFactory.SecurityLoginOperation.Login(
                _firmwareUpdateProcedure.ContinueLoadAfterSecurityLogin, ProgrammingLoginFailed);
        }

        private void ProgrammingLoginFailed(string failure)
        {
            Trace("ProgrammingLoginFailed: " + failure);
            Abort(new Exception("Programming login failed: " + failure));
        }

        /// <summary>
        /// Serves both the session's SidRequested event and the procedure's RequestForSidDocument.
        /// Either way it supplies a NullSidDocument for the session's application ID.
        /// </summary>
        private void SessionSidRequested(ISession session)
        {
            Trace("SessionSidRequested - " + session.ApplicationId);
            if (_firmwareUpdateProcedure == null)
            {
                return;
            }
            _firmwareUpdateProcedure.ContinueWithSidDocument(new NullSidDocument(session.ApplicationId));
        }

        private void GettingProductInformation(long totalBytes)
        {
            _currentProgress.Message = "Getting product information.";
            // The long is narrowed to int. In the default unchecked context a total above
            // int.MaxValue keeps only its low 32 bits; for example, 5,000,000,000 becomes
            // 705,032,704.
            _currentProgress.TotalCount = (int)totalBytes;
            SignalProgress();
        }

        private void FirmwareLoadingStarted()
        {
            _currentProgress.Message = "Loading application...";
            SignalProgress();
        }

        private void FirmwareLoadingStateChange(string state)
        {
            _currentProgress.Message = state;
            SignalProgress();
        }

        private void FirmwareWrite(long byteCount)
        {
            _currentProgress.Message = "Loading application...";
            // Narrowed to int in the same way as TotalCount.
            _currentProgress.Count = (int)byteCount;
            SignalProgress();
        }

        private void SessionDisconnected(ISession session)
        {
            // Unhooking is posted to the synchronization context rather than done inside the
            // Aborted handler, so it runs later on that context.
            SynchronizationContextProvider.Singleton.Context.Post(state => StopListeningTo(session), null);
        }

        private void StopListeningTo(ISession session)
        {
            session.SidRequested -= SessionSidRequested;
            session.Aborted -= SessionDisconnected;
        }

        /// <summary>
        /// Common failure end: records the exception, shows its message as the last progress, posts
        /// finished, and disposes. Exception is set before finished is posted, so the owner's
        /// callback sees it.
        /// </summary>
        private void Abort(Exception exception)
        {
            Trace(exception.Message);
            Exception = exception;

            _currentProgress.Message = exception.Message;
            SignalProgress();
            SignalFinished();
            Dispose();
        }

        private void SignalProgress()
        {
            if (_progressUpdated != null)
            {
                // A new Progress is built and captured in a local, so that handlers changing
                // _currentProgress afterwards do not alter an update already queued. With no
                // callback, nothing is posted.
                var progressSnapshot = new Progress(_currentProgress);
                SynchronizationContextProvider.Singleton.Context.Post(state => _progressUpdated(progressSnapshot), null);
            }
        }

        private void SignalFinished()
        {
            if (_finished != null)
            {
                // Posted through the same shared context as progress; nothing happens when no
                // callback was given.
                SynchronizationContextProvider.Singleton.Context.Post(state => _finished(), null);
            }
        }

        private void Trace(string msg)
        {
            // Writes to the trace listeners, with the runtime type's full name as the category.
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
    }
}
