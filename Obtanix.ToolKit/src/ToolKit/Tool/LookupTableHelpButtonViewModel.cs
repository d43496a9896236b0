/*
 * Wraps an array data view model as a help button, passing its descriptor to the base and reusing
 * its help information for the popup.
 */
using System;

namespace Obtanix.ToolKit.Tool
{
    public class LookupTableHelpButtonViewModel : ComponentViewModelBase
    {
        private ArrayDataViewModel _arrayDataViewModel;

        public LookupTableHelpButtonViewModel(ArrayDataViewModel arrayDataiewModel, IServiceProvider serviceProvider)
            : base(arrayDataiewModel.Descriptor, serviceProvider)
        {
            _arrayDataViewModel = arrayDataiewModel;
        }

        /// <summary>
        /// True only while undisposed, help exists and the popup is closed; ShowHelp does not check
        /// this itself.
        /// </summary>
        public bool CanShowHelp() => !IsDisposed && (IsHelpAvailable && !IsHelpPopupOpen);

        public void ShowHelp() => IsHelpPopupOpen = true;

        /// <summary>
        /// Hands back the wrapped model's help view model rather than building one.
        /// </summary>
        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel() => _arrayDataViewModel.HelpInformationDescriptorViewModel;
    }
}
