using System;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model for a <see cref="HelpButtonDescriptor"/> which also supplies
    /// a help popup view model.
    /// </summary>
    /// <seealso cref="Obtanix.ToolKit.Tool.ComponentViewModelBase" />
    public class HelpButtonViewModel : ComponentViewModelBase
    {
        private readonly HelpButtonDescriptor _descriptor;

        /// <inheritdoc />
        public HelpButtonViewModel(HelpButtonDescriptor descriptor, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider)
        {
            _descriptor = descriptor;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should display a border.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance should display a border; otherwise, <c>false</c>.
        /// </value>
        public bool ShowBorder
        {
            get { return _descriptor.ShowBorder; }
            set
            {
                _descriptor.ShowBorder = value;
                // The change is raised only on this view model; the descriptor is written
                // directly.
                SignalPropertyChanged(nameof(ShowBorder));
            }
        }

        /// <summary>
        /// Determines whether this instance can show the help popup.
        /// </summary>
        /// <returns><c>true</c> if this instance can show the help popup; otherwise, <c>false</c>.</returns>
        public bool CanShowHelp()
        {
            // False after disposal, when no help is available, or while the popup is already open,
            // which prevents opening it twice.
            return !IsDisposed && IsHelpAvailable && !IsHelpPopupOpen;
        }

        /// <summary>
        /// Shows the help popup.
        /// </summary>
        public void ShowHelp()
        {
            IsHelpPopupOpen = true;
        }

        /// <inheritdoc />
        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // The description is read through a delegate at the time of use, so later edits to the
            // description are seen.
            return new HelpInformationDescriptorViewModel(
                _descriptor.HelpInformation, ServiceProvider, () => _descriptor.HelpInformation.Description);
        }
    }
}
