namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Provides an interface to gain access to the HostSurfaceManager.
    /// </summary>
    public interface IHostSurfaceManagerProvider
    {
        #region Properties
        /// <summary>
        /// Manager of the design host surfaces, reachable without knowing the owner.
        /// </summary>
        HostSurfaceManager HostSurfaceManager { get; }
        #endregion
    }
}
