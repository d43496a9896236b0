/*
 * Runs Save Values for device parameter documents, either chosen from the menu among all eligible
 * sessions or taken from one session's status bar. Both paths end in the private SaveValues, which
 * shows a status dialog and cancels the save when that dialog is not accepted. Network, binding
 * and per-session events only ask the UI to refresh, so command enablement is re-evaluated.
 * PromptToSaveValuesAndContinue lets callers offer a save before an operation and learn whether to
 * go on.
 */
namespace Obtanix.ToolKit.SaveValues
{
    using System;
    using Obtanix.DataAccess;

    /// <summary>
    /// Save Values Functionallity
    /// </summary>
    public class SaveValuesViewModel : IDisposable
    {
        private readonly INetwork _network;
        private readonly BindingCache _bindingCache;
        private readonly IUserInteraction _userInteraction;

        /// <summary>
        /// Constructor
        /// </summary>
        public SaveValuesViewModel(INetwork network, BindingCache bindingCache, IUserInteraction userInteraction)
        {
            this._network = network;
            this._bindingCache = bindingCache;
            this._userInteraction = userInteraction;
            // Session handlers are attached per session here and detached when that session is
            // disposed.
            this._network.SessionCreated += this.SessionCreated;
            this._bindingCache.BindingsChanged += this.BindingsChanged;
        }

        /// <summary>
        /// Dispose of resources associated with the SaveValuesViewModel instance
        /// </summary>
        public void Dispose()
        {
            // Only these two handlers are detached; handlers on live sessions stay until each
            // session is disposed.
            this._network.SessionCreated -= this.SessionCreated;
            this._bindingCache.BindingsChanged -= this.BindingsChanged;
        }

        /// <summary>
        /// Whether Save Values is enabled from the menu selection
        /// </summary>
        public bool CanSaveValues() => this.GetParameterDocuments().Length > 0;

        /// <summary>
        /// Whether Save Values is enabled from a session's status bar
        /// </summary>
        /// <param name="session">The session whose status bar contains the button to invoke Save Values</param>
        public bool CanSaveValues(ISession session) =>
            session.IsConnected &&
            this._bindingCache.GetDesignedDeviceName(session) != string.Empty &&
            this._network.GetDevice(session)?.ParameterDocument is IParameterDocument document &&
            document.SupportsSaveValues;

        /// <summary>
        /// Called from the menu selection
        /// </summary>
        public void SaveValues()
        {
            // An empty result informs the user instead of opening any dialog.
            var parameterDocuments = this.GetParameterDocuments();
            if (parameterDocuments is null || parameterDocuments.Length == 0)
            {
                this._userInteraction.InformUser("Unable to execute the Save Values request.", "There are no valid device connections to save values to.\nPlease refer to the communications dialog for additonal information.");
                return;
            }

            // One candidate is used without a dialog; with several the user picks one, and a
            // cancelled pick does nothing.
            var parameterDocument = this.SelectParameterDocument(parameterDocuments);
            if (!(parameterDocument is null))
            {
                this.SaveValues(parameterDocument);
            }
        }

        /// <summary>
        /// Called from a session's status bar save values button
        /// </summary>
        public void SaveValues(ISession session)
        {
            var device = this._network.GetDevice(session);
            // Uses the checks of CanSaveValues(session) except the designed device name, and
            // returns silently when any fails.
            if (!session.IsConnected || device is null || !device.ParameterDocument.SupportsSaveValues)
            {
                return;
            }
            this.SaveValues(device.ParameterDocument);
        }

        /// <summary>
        /// Collects, in session order, the documents of sessions that are connected, have a
        /// non-empty designed device name, resolve to a device with a parameter document and
        /// support Save Values; the result is never null, only possibly empty.
        /// </summary>
        private IParameterDocument[] GetParameterDocuments()
        {
            var parameterDocuments = new System.Collections.Generic.List<IParameterDocument>();
            foreach (var session in this._network.Sessions)
            {
                if (session.IsConnected && this._bindingCache.GetDesignedDeviceName(session) != string.Empty && this._network.GetDevice(session)?.ParameterDocument is IParameterDocument document)
                {
                    if (document.SupportsSaveValues)
                    {
                        parameterDocuments.Add(document);
                    }
                }
            }
            return parameterDocuments.ToArray();
        }

        private IParameterDocument SelectParameterDocument(IParameterDocument[] parameterDocuments)
        {
            if (parameterDocuments.Length == 1)
            {
                return parameterDocuments[0];
            }

            var selectDeviceModel = new SaveValuesDeviceSelectionViewModel(parameterDocuments);
            // SelectedDevice is read only after the dialog returns true.
            if (this._userInteraction.ShowDialog(selectDeviceModel))
            {
                return selectDeviceModel.SelectedDevice.ParameterDocument;
            }
            return null;
        }

        private void BindingsChanged()
        {
            this._userInteraction.RequestUIUpdate();
        }

        private void SessionCreated(ISession session)
        {
            session.Connected += this.SessionConnected;
            session.Reconnecting += this.SessionReconnecting;
            session.Disposed += this.SessionDisposed;
        }

        private void SessionDisposed(ISession session)
        {
            session.Connected -= this.SessionConnected;
            session.Reconnecting -= this.SessionReconnecting;
            session.Disposed -= this.SessionDisposed;
            this._userInteraction.RequestUIUpdate();
        }

        private void SessionReconnecting(ISession session)
        {
            this._userInteraction.RequestUIUpdate();
        }

        private void SessionConnected(ISession session, bool isReconnecting)
        {
            this._userInteraction.RequestUIUpdate();
        }

        /// <summary>
        /// Prompts to save values before continuing
        /// </summary>
        /// <returns>false if caller should cancel any subsequent related operations</returns>
        public bool PromptToSaveValuesAndContinue()
        {
            // Nothing unsaved means the caller simply continues.
            var parameterDocuments = this._network.GetParameterDocumentsWithUnsavedChanges();
            if (parameterDocuments.Length == 0)
            {
                return true;
            }

            // Cancel stops the caller, No continues without saving, and any other answer saves
            // each document in turn through its own status dialog and continues whatever those
            // dialogs return.
            var response = this._userInteraction.AskUserYesNoCancel(
                null,
                "You have changed values in the device that may not have been permanently saved.\n\nWould you like to save now?");
            if (response == UserSelection.Cancel)
            {
                return false;
            }

            if (response == UserSelection.No)
            {
                return true;
            }

            foreach (ParameterDocument parameterDocument in parameterDocuments)
            {
                this.SaveValues(parameterDocument);
            }

            return true;
        }

        private void SaveValues(IParameterDocument parameterDocument)
        {
            var viewModel = new SaveValuesStatusViewModel(parameterDocument, this._userInteraction);
            // A dialog that is not accepted cancels the document's pending save.
            if (!this._userInteraction.ShowDialog(viewModel))
            {
                parameterDocument.CancelSave();
            }
        }
    }
}
