using System;
using System.ComponentModel.Design;
using System.IO;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The ToolKit library's application root: the process-wide service container through which
    /// its windows and controllers find the application's services (and register their own), and
    /// the folders the application keeps its data in.
    /// </summary>
    public class ToolKitApplication : IServiceContainer
    {
        public const string ProductName = "ToolKit";

        private static readonly Lazy<ToolKitApplication> LazySingleton = new Lazy<ToolKitApplication>(() => new ToolKitApplication());

        private readonly ServiceContainer _serviceContainer = new ServiceContainer();

        private ToolKitApplication()
        {
        }

        public static ToolKitApplication Singleton => LazySingleton.Value;

        /// <summary>
        /// %CommonApplicationData%\Obtanix\ToolKit: data shared by the machine's users.
        /// </summary>
        public static string CommonDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obtanix", ProductName);

        /// <summary>
        /// The folder the localization add-ins are loaded from.
        /// </summary>
        public static string LocalizationAddInDirectory => Path.Combine(CommonDataPath, "LocalizationAddIn");

        /// <summary>
        /// The folder of the SID files the application keeps.
        /// </summary>
        public static string SidFileCacheDirectory => ApplicationProperties.Singleton.SidFileCacheDirectory;

        public void AddService(Type serviceType, object serviceInstance)
        {
            _serviceContainer.AddService(serviceType, serviceInstance);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            _serviceContainer.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            _serviceContainer.AddService(serviceType, callback);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            _serviceContainer.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            _serviceContainer.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            _serviceContainer.RemoveService(serviceType, promote);
        }

        public object GetService(Type serviceType)
        {
            return _serviceContainer.GetService(serviceType);
        }
    }
}
