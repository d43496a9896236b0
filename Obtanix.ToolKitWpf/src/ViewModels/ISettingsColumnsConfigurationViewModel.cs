/*
 * Exposes a settable settings columns configuration, with change notification for data binding.
 */
using System.ComponentModel;
using Obtanix.ToolKitCore.Settings;

namespace Obtanix.ToolKitWpf.ViewModels
{
    public interface ISettingsColumnsConfigurationViewModel : INotifyPropertyChanged
    {
        SettingsColumnsConfiguration ColumnsConfiguration { get; set; }
    }
}
