using System.ComponentModel;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The application's mode as the view models see it; a change raises PropertyChanged with
    /// the property's name. The application shell implements it and registers it as a service.
    /// </summary>
    public partial interface IApplicationStateService : INotifyPropertyChanged
    {
        /// <summary>
        /// True while the open tool is being designed, false in run mode.
        /// </summary>
        bool Designing { get; set; }

        bool IsQuickToolOpen { get; }

        /// <summary>
        /// True while the communications panel is shown.
        /// </summary>
        bool ConfiguringCommunications { get; set; }

        bool CanConfigureCommunications { get; }
    }
}
