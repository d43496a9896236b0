using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
    /// <summary>
    /// The application's side of connecting: the connection panel hands it the network the user
    /// chose, or the user's cancel, and asks whether the configuration panel is shown.
    /// </summary>
    public interface IConnectionViewModel
    {
        bool ShowingConfigurationPanel { get; }

        void CancelConnectionConfiguration();

        void DeviceConnectionRequested(INetwork network);
    }
}
