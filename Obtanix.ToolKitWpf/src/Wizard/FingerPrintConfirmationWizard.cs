/*
 * Asks the user to confirm an unrecognized fingerprint on a wizard panel.
 * PromptForFingerPrintConfirmation must run first, because it creates the view model that the
 * handlers read and it hooks the wizard's buttons. Next stays disabled until the view model
 * reports CanTrust as true. Next hands the fingerprint to the callback as it is; Cancel first
 * clears its CanCache and CanTrust flags. Either button then calls Dispose, which unhooks every
 * handler.
 */
using System;
using Obtanix.DataAccess.Security;
using Obtanix.ToolKit.Security;

namespace Obtanix.ToolKitWpf.Wizard
{
    public class FingerPrintConfirmationWizard : IDisposable
    {
        private IWizardUI _wizardForm;
        private readonly Action<FingerPrint> _fingerPrintConfirmed;
        private FingerPrintViewModel _fingerPrintViewModel;
        private readonly FingerPrint _fingerPrint;

        public FingerPrintConfirmationWizard(IWizardUI wizardForm, FingerPrint fingerPrint, Action<FingerPrint> fingerPrintConfirmed)
        {
            _fingerPrint = fingerPrint;
            _wizardForm = wizardForm;
            _fingerPrintConfirmed = fingerPrintConfirmed;
        }

        /// <summary>
        /// _wizardForm is set to null, so a second call skips the button unsubscribes; removing the
        /// view model handler again has no effect.
        /// </summary>
        public void Dispose()
        {
            if (_wizardForm != null)
            {
                _wizardForm.NextButtonClicked -= NextButtonClicked;
                _wizardForm.CancelButtonClicked -= CancelButtonClicked;

                _wizardForm = null;
            }

            if (_fingerPrintViewModel != null)
            {
                _fingerPrintViewModel.PropertyChanged -= CanTrustChanged;
            }
        }

        public void PromptForFingerPrintConfirmation()
        {
            _fingerPrintViewModel = new FingerPrintViewModel(_fingerPrint);
            _fingerPrintViewModel.PropertyChanged += CanTrustChanged;

            _wizardForm.CancelButtonClicked += CancelButtonClicked;
            _wizardForm.NextButtonClicked += NextButtonClicked;
            // Disabled here so the user cannot go on until a CanTrust change enables it again.
            _wizardForm.NextButtonEnabled = false;
            _wizardForm.SwitchPanel(new FingerPrintConfirmationWizardView { DataContext = _fingerPrintViewModel }, "Unrecognized fingerprint", "Unrecognized fingerprint confirmation required.");
        }

        private void CanTrustChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, so only the trust flag drives the Next button.
            if (e.PropertyName.Equals("CanTrust"))
            {
                _wizardForm.NextButtonEnabled = _fingerPrintViewModel.CanTrust;
            }
        }
        
        private void CancelButtonClicked()
        {
            // Both flags are cleared before the callback runs, so a cancelled confirmation always
            // reports an untrusted, uncached fingerprint.
            _fingerPrintViewModel.FingerPrint.CanCache = false;
            _fingerPrintViewModel.FingerPrint.CanTrust = false;
            _fingerPrintConfirmed(_fingerPrintViewModel.FingerPrint);
            Dispose();
        }

        private void NextButtonClicked()
        {
            // Disabled first so a repeated click cannot invoke the callback a second time before
            // Dispose unhooks the button.
            _wizardForm.NextButtonEnabled = false;
            _fingerPrintConfirmed(_fingerPrintViewModel.FingerPrint);
            Dispose();
        }
    }
}
