/*
 * Pairs the preserve-settings view with a view model whose two flags mirror
 * WpfApplicationProperties.Singleton.PreserveDeviceSettings. The mapping is PreserveAll as (true,
 * false), PreserveNonDefaults as (true, true), and DoNotPreserve or any other value as (false,
 * false). Each setter writes the combined option straight back to the singleton, so the stored
 * option follows the checkboxes immediately.
 */
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// Interaction logic for PreserveSettingsView.xaml
    /// </summary>
    public partial class PreserveSettingsView : UserControl
    {
        public PreserveSettingsView()
        {
            InitializeComponent();
        }
    }

    public class PreserveSettingsViewModel : INotifyPropertyChanged
    {
        private bool _preserveSettings;
        private bool _preserveNonDefaultSettingsOnly;

        public event PropertyChangedEventHandler PropertyChanged;

        public PreserveSettingsViewModel()
        {
            InitializePreserveSettingsOptions();
        }

        /// <summary>
        /// Each setter writes back to the singleton during initialisation as well. For
        /// PreserveNonDefaults, setting PreserveSettings first briefly stores PreserveAll, because
        /// the non-default flag is still false; the next assignment then stores
        /// PreserveNonDefaults.
        /// </summary>
        private void InitializePreserveSettingsOptions()
        {
            switch (WpfApplicationProperties.Singleton.PreserveDeviceSettings)
            {
                case ToolKit.ApplicationProperties.SettingsPreservationOption.PreserveAll:
                    PreserveSettings = true;
                    PreserveNonDefaultSettingsOnly = false;
                    break;

                case ToolKit.ApplicationProperties.SettingsPreservationOption.PreserveNonDefaults:
                    PreserveSettings = true;
                    PreserveNonDefaultSettingsOnly = true;
                    break;

                case ToolKit.ApplicationProperties.SettingsPreservationOption.DoNotPreserve:
                default:
                    PreserveSettings = false;
                    PreserveNonDefaultSettingsOnly = false;
                    break;
            }
        }

        public bool PreserveSettings
        {
            get { return _preserveSettings; }
            set
            {
                _preserveSettings = value;
                // Clearing the main flag forces the non-default flag off. That nested setter
                // stores DoNotPreserve and raises its own notification before this setter does.
                if (!_preserveSettings)
                {
                    PreserveNonDefaultSettingsOnly = false;
                }
                UpdatePreserveDeviceSettingsOption();
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Setting this to true while PreserveSettings is false keeps the flag but still stores
        /// DoNotPreserve.
        /// </summary>
        public bool PreserveNonDefaultSettingsOnly
        {
            get { return _preserveNonDefaultSettingsOnly; }
            set
            {
                _preserveNonDefaultSettingsOnly = value;
                UpdatePreserveDeviceSettingsOption();
                NotifyPropertyChanged();
            }
        }

        private void UpdatePreserveDeviceSettingsOption()
        {
            if (PreserveSettings)
            {
                WpfApplicationProperties.Singleton.PreserveDeviceSettings = PreserveNonDefaultSettingsOnly ? ToolKit.ApplicationProperties.SettingsPreservationOption.PreserveNonDefaults : ToolKit.ApplicationProperties.SettingsPreservationOption.PreserveAll;
            }
            else
            {
                WpfApplicationProperties.Singleton.PreserveDeviceSettings = ToolKit.ApplicationProperties.SettingsPreservationOption.DoNotPreserve;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass no argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
