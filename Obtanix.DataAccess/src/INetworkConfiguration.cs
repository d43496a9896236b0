namespace Obtanix.DataAccess
{
    /// <summary>Applies a script's network settings (baud rate, protocol) to a network before it connects.</summary>
    public partial interface INetworkConfiguration
    {
        void ConfigureNetwork(INetwork network);
    }
}
