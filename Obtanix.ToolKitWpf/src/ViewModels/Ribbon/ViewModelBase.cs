/*
 * Base for the ribbon view models. It holds the service provider and exposes the application
 * state, tool document, SID document and network services as protected properties, together with a
 * helper that raises PropertyChanged. Derived classes listen to these services' events and call
 * the helper to refresh their bindings.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Obtanix.ToolKit;
using Obtanix.ToolKit.Design;
using Obtanix.Sid;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ViewModels.Ribbon
{
    /// <summary>
    /// Base class for view model classes used to simplify watching for property changes
    /// and signal when properties have been updated.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private readonly IServiceProvider _serviceProvider;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ViewModelBase(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Each property queries the provider on every access instead of caching the result, so
        /// callers always get whatever the provider returns at that moment.
        /// </summary>
        protected IApplicationStateService ApplicationStateService => (IApplicationStateService)_serviceProvider.GetService(typeof(IApplicationStateService));

        protected IToolDocumentProvider ToolDocumentProvider => (IToolDocumentProvider)_serviceProvider.GetService(typeof(IToolDocumentProvider));

        protected ISidDocumentProvider SidDocumentProvider => (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));

        protected INetworkProvider NetworkProvider => (INetworkProvider)_serviceProvider.GetService(typeof(INetworkProvider));

        protected void SignalPropertyChanged(string property)
        {
            // With no subscribers, nothing is raised.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
