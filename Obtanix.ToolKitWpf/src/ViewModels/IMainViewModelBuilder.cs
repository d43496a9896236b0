namespace Obtanix.ToolKitWpf.ViewModels
{
    using System.ComponentModel.Design;

    /// <summary>
    /// Builds the main view model from the services, product name and startup file.
    /// </summary>
    public interface IMainViewModelBuilder
    {
        /// <summary>
        /// The method to get the main view model.
        /// </summary>
        /// <param name="serviceContainer">The service container.</param>
        /// <param name="productName">The product name.</param>
        /// <param name="fileManagementService">The file management service.</param>
        /// <param name="startupFileName">Name of the startup file to open.</param>
        /// <returns>The main view model.</returns>
        MainViewModel GetMainViewModel(
            IServiceContainer serviceContainer,
            string productName,
            FileManagementService fileManagementService,
            string startupFileName);
    }
}
