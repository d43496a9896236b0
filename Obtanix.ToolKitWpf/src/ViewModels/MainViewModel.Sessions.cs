using System;
using System.Diagnostics;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKitWpf.Utility;

namespace Obtanix.ToolKitWpf.ViewModels
{
    /// <summary>
    /// The requests of the sessions of the network in use, answered on the UI thread: the SID of
    /// the device's application (from the SID files, from the device, or from a file the user
    /// locates), the login of a secured device and the confirmation of an unknown host key; and
    /// the online view the devices are shown in, chosen as they connect.
    /// </summary>
    public partial class MainViewModel
    {
        /// <summary>
        /// What the ToolKit API hands the connection it asked for, consulted before the user is asked.
        /// </summary>
        private readonly ToolController _toolController = new ToolController();

        private void SessionCreated(ISession session)
        {
            session.SidRequested += SessionSidRequested;
            session.CredentialsRequested += SessionCredentialsRequested;
            session.FingerPrintConfirmationRequested += SessionFingerPrintConfirmationRequested;
            session.Connected += SessionConnected;
            session.Disposed += SessionDisposed;
        }

        private void SessionDisposed(ISession session)
        {
            session.SidRequested -= SessionSidRequested;
            session.CredentialsRequested -= SessionCredentialsRequested;
            session.FingerPrintConfirmationRequested -= SessionFingerPrintConfirmationRequested;
            session.Connected -= SessionConnected;
            session.Disposed -= SessionDisposed;
        }

        /// <summary>
        /// The user chooses the online view of a tool of several as its first device connects,
        /// and at each connection where the options say to always ask.
        /// </summary>
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            SynchronizationContextProvider.Singleton.Context.Post(state =>
            {
                var toolDocument = _fileManagementService.ToolDocument;
                if (Designing || toolDocument == null || _network == null
                    || !(WpfApplicationProperties.Singleton.AlwaysPromptForViews || (toolDocument.OnlineViews.Count > 1 && _network.ConnectedDeviceCount == 1)))
                {
                    return;
                }

                var viewSelection = new OnlineViewSelectionViewModel(toolDocument.OnlineViews.ToArray());
                if (_userInteraction.ShowDialog(viewSelection) && viewSelection.SelectedView != null)
                {
                    toolDocument.CurrentOnlineView = viewSelection.SelectedView;
                }
            }, null);
        }

        private void SessionSidRequested(ISession session)
        {
            SynchronizationContextProvider.Singleton.Context.Post(state =>
            {
                if (session.IsDisposed)
                {
                    return;
                }

                var sidProvider = (ISidDocumentProvider)GetService(typeof(ISidDocumentProvider));
                ISidDocument sidDocument = null;
                try
                {
                    sidDocument = _toolController.SidProvider?.GetSidDocument(session.ApplicationId) ?? sidProvider?.GetSidDocument(session.ApplicationId);
                }
                catch (FormatException e)
                {
                    Trace.WriteLine("The SID of " + session.ApplicationId + " could not be opened: " + e.Message);
                }

                if (sidDocument == null && session.GetSidFromDevice(sidProvider, failure => SidFailed(session, failure)))
                {
                    return;
                }

                sidDocument = sidDocument ?? ((WpfUserInteraction)_userInteraction).PromptForSid(session.ApplicationId, this);
                if (sidDocument == null)
                {
                    SidFailed(session, "no SID file was selected");
                    return;
                }

                try
                {
                    session.SidDocument = sidDocument;
                }
                catch (InvalidOperationException)
                {
                    SidFailed(session, "the SID " + sidDocument.Identifier + " does not describe the application " + session.ApplicationId);
                }
            }, null);
        }

        private void SidFailed(ISession session, string failure)
        {
            FailRequestedQuickTool();
            SynchronizationContextProvider.Singleton.Context.Post(state =>
                _userInteraction.DisplayError(_productName, "The device " + session.DeviceNetworkId + " cannot be connected: " + failure + "."), null);
        }

        private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            var credentials = _toolController.AccountSecurityCredentialsProvider?.Invoke(session);
            if (credentials != null)
            {
                credentialsSupplied(credentials);
                return;
            }

            SynchronizationContextProvider.Singleton.Context.Post(state =>
                credentialsSupplied(((WpfUserInteraction)_userInteraction).PromptForSecurityCredentials(session.Identifier)), null);
        }

        private void SessionFingerPrintConfirmationRequested(ISession session, FingerPrint fingerPrint, Action<FingerPrint> fingerPrintConfirmed)
        {
            // The provider hands back the fingerprint it was given when it has none of its own.
            var provided = _toolController.FingerprintConfirmationProvider?.Invoke(fingerPrint);
            if (provided != null && !ReferenceEquals(provided, fingerPrint))
            {
                fingerPrintConfirmed(provided);
                return;
            }

            SynchronizationContextProvider.Singleton.Context.Post(state =>
                fingerPrintConfirmed(((WpfUserInteraction)_userInteraction).PromptForFingerPrintConfirmation(fingerPrint)), null);
        }
    }
}
