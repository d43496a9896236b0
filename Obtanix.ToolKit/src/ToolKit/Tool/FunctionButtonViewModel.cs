/*
 * Drives a function button at runtime: once parameters are available, it resolves the button's
 * function from the parameter document, binds to the function's invoke parameter and turns button
 * presses into function writes. The button state follows that parameter: a positive integer value
 * shows a write in progress, any other value shows connected, and failures or declined
 * confirmations go back to connected. Display properties are read straight from the descriptor,
 * and highlight and status changes are signalled again for binding.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class FunctionButtonViewModel : SingleParameterComponentViewModel
    {
        private readonly FunctionButtonDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        private FunctionDescriptor _functionDescriptor;
        private IParameterDocument _parameterDocument;

        public FunctionButtonViewModel(FunctionButtonDescriptor descriptor,
                                       ParameterDocumentUserRegistry registry,
                                       ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                       IServiceProvider serviceProvider,
                                       IUserInteraction userInteraction)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;

            Initialize();
        }

        public LocalizedString ButtonText => _descriptor.ButtonText;

        /// <summary>
        /// Returns the match set only when the highlighted property is ButtonText; any other
        /// property, or none, gives null.
        /// </summary>
        public MatchCollection HighlightedButtonText => _descriptor.HighlightedProperty?.PropertyName == "ButtonText" ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        public SerializableColor TextColor => _descriptor.TextColor;

        public SerializableColor ButtonColor => _descriptor.ButtonColor;

        public SerializableFontSize FontSize => _descriptor.FontSize;

        public Animation Animation => _descriptor.Animation;

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroup)
        {
            // A name that does not resolve to a FunctionDescriptor sets an error state and skips
            // the base call, so no parameter document is stored.
            _functionDescriptor = paramDocument.FunctionDescriptor(_descriptor.ParameterName) as FunctionDescriptor;
            if (_functionDescriptor == null)
            {
                SetInErrorState(ParameterStatus.ArgumentInvalid);
                return;
            }

            _parameterDocument = paramDocument;

            // _functionDescriptor is already set at this point, and GetParameter dereferences it.
            base.ParametersAvailable(paramDocument, pollingGroup);
        }

        public override bool UpdateContinuously => true;

        public override bool ReadOnly => false;

        /// <summary>
        /// Precondition: ParametersAvailable has resolved the function descriptor and stored the
        /// document, since both are used here.
        /// </summary>
        public void Execute()
        {
            if (_functionDescriptor.RequiresConfirmation)
            {
                // The message is rebuilt from the descriptor's text and the current function
                // definition; declining reports a failed result, which only restores the connected
                // state.
                LocalizedFunctionConfirmationMessage confirmationMessage = LocalizedFunctionConfirmationMessage.Get(_descriptor.ConfirmationMessage, _functionDescriptor);

                if (!_userInteraction.AskUserYesNo(ButtonText.ToString(), confirmationMessage.ToString()))
                {
                    WriteFinished(SessionRequestResult.Fail);
                    return;
                }
            }

            // The in-progress state is set before the write is created; WriteFinished or
            // WriteFailed later return to connected if a parameter is bound.
            SetWriteInProgressState();

            new FunctionWrite(_functionDescriptor, null, WriteFinished, WriteFailed, _parameterDocument,
                              SynchronizationContextProvider.Singleton.Context);
        }

        private void WriteFinished(SessionRequestResult result)
        {
            if (Parameter != null)
            {
                SetConnectedState();
            }
        }

        private void WriteFailed(string error)
        {
            _userInteraction.DisplayError("Error", error);

            if (Parameter != null)
            {
                SetConnectedState();
            }
        }

        private bool FunctionExecuting
        {
            get
            {
                // A connected, valued invoke parameter whose text converts to a positive integer
                // counts as executing; a value of 1 gives true and 0 gives false.
                return (Status == ParameterStatus.Connected && Parameter.IsValued && Parameter.TextValue.AsInt() > 0);
            }
        }

        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            // Restricted parameters keep whatever state the value update left; otherwise
            // FunctionExecuting chooses between in progress and connected.
            SetValue(ValueAsString(parameter));

            if (Parameter.IsReadRestricted || Parameter.IsWriteRestricted)
            {
                return;
            }

            if (FunctionExecuting)
            {
                SetWriteInProgressState();
            }
            else
            {
                SetConnectedState();
            }
        }

        protected override void ParameterAssigned(IBasicOrArrayParameter parameter) { }

        protected override void ParameterUnassigned()
        {
            _parameterDocument = null;
        }

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            // Binds to the function's invoke parameter, found through the resolved function
            // descriptor.
            return paramDocument.FunctionParameter(_descriptor.ParameterName, _functionDescriptor.InvokeParameterDescriptor.Name);
        }

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Only writable parameters qualify, because Execute performs a write.
            return parameter.IsWriteable;
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The description delegate returns the SID text from the bound parameter's descriptor,
            // which may be null, when UseSidDescription is set, and the custom help text
            // otherwise.
            return new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, () => _descriptor.HelpInformation.UseSidDescription ? _descriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description) : _descriptor.HelpInformation.Description);
        }
       
        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);

            // Every status change also signals Animation, so bindings read the animation again for
            // the new state.
            SignalValueChanged();
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // HighlightedButtonText is derived from the descriptor's highlight, so its change is
            // signalled again under the view model's property name.
            if (e.PropertyName == nameof(_descriptor.HighlightedProperty))
            {
                SignalPropertyChanged(nameof(HighlightedButtonText));
            }
        }

        private void SignalValueChanged()
        {
            SignalPropertyChanged(nameof(Animation));
        }
    }
}
