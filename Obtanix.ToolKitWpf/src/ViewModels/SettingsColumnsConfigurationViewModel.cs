/*
 * Holds an editable copy of the application's default settings column configuration and writes it
 * back on save. Deep copies on load and on save mean edits do not reach the shared default until
 * SaveConfiguration runs, and later edits do not change what was saved.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obtanix.ToolKitCore.Settings;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public class SettingsColumnsConfigurationViewModel : ISettingsColumnsConfigurationViewModel, INotifyPropertyChanged
    {
        private SettingsColumnsConfiguration _columnsConfiguration;
        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsColumnsConfigurationViewModel()
        {
            _columnsConfiguration =
                WpfApplicationProperties.Singleton.DefaultSettingsColumnsConfiguration.DeepCopy();
        }

        public SettingsColumnsConfiguration ColumnsConfiguration
        {
            get { return _columnsConfiguration; }
            set
            {
                _columnsConfiguration = value;
                NotifyPropertyChanged();
            }
        }

        public virtual void SaveConfiguration()
        {
            WpfApplicationProperties.Singleton.DefaultSettingsColumnsConfiguration =
                ColumnsConfiguration.DeepCopy();
        }

        public bool CanSetDefaultColumnsConfiguration { get; private set; }

        public void SetAsDefaultColumnsConfiguration()
        {
        }

        public void RestoreDefaultColumnsConfiguration()
        {
            // Swaps in the built-in default and raises PropertyChanged through the setter. The
            // shared application default stays as it is until SaveConfiguration is called.
            ColumnsConfiguration = SettingsColumnsConfiguration.GetDefaultConfiguration();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter can call this with
        /// no argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
