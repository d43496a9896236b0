/*
 * Gives a property grid a site that answers service requests, handing out the pages view model it
 * was built with and passing every other request to the wrapped provider. It reports no component
 * or container and is never in design mode; only Name can be set.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit.Navigation;

namespace Obtanix.ToolKitWpf.ToolDesigner
{
    /// <summary>
    /// Site used by the property grid that also supplies the current pages view model as a service.
    /// </summary>
    internal class PropertyGridSite : ISite, IServiceProvider
    {
        #region Constructors

        public PropertyGridSite(IServiceProvider serviceProvider, PagesViewModel pagesViewModel)
        {
            _serviceProvider = serviceProvider;
            _currentPagesViewModel = pagesViewModel;
        }

        #endregion

        #region Interface Methods

        public object GetService(Type serviceType)
        {
            // A null view model falls through to the wrapped provider, so that provider can still
            // answer a request for PagesViewModel.
            if (serviceType == typeof(PagesViewModel) && _currentPagesViewModel != null)
            {
                return _currentPagesViewModel;
            }

            return _serviceProvider.GetService(serviceType);
        }

        #endregion

        #region Class Fields

        private readonly IServiceProvider _serviceProvider;
        private readonly PagesViewModel _currentPagesViewModel;

        #endregion

        #region ISite Members

        public IComponent Component
        {
            get { return null; }
        }

        public IContainer Container
        {
            get { return null; }
        }

        public bool DesignMode
        {
            get { return false; }
        }

        public string Name { get; set; }

        #endregion
    }
}
