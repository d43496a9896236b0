#region using

using Obtanix.DataAccess;
using Obtanix.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess.Serialization;

#endregion

namespace Obtanix.ToolKit.Tool
{
    #region Page visibility controller factory

    /// <summary>
    /// Builds all page controllers for pages which are visibility controlled
    /// </summary>
    internal class PageContainersVisibilityControllerFactory
    {
        /// <summary>
        /// Every controller registers with the registry here, except the home page controller,
        /// which is added without being registered.
        /// </summary>
        public static IEnumerable<IPageContainerVisibilityController> Build(
            IEnumerable<PageContainersVisibilityConfiguration> pageContainersVisibilityConfigurations,
            IEnumerable<Guid> guids,
            ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            ToolDocument toolDocument)
        {
            List<IPageContainerVisibilityController> pageVisibilityControllers = new List<IPageContainerVisibilityController>();

            // If the configurations exist for the home page we need the special home page controller
            if (toolDocument != null && guids.Any(guid => guid == toolDocument.ToolHomePage.Guid))
            {
                // Added before the per-configuration controllers, so it comes first in the
                // returned sequence.
                pageVisibilityControllers.Add(new ToolHomePageVisibilityController(toolDocument));
            }

            foreach (PageContainersVisibilityConfiguration pageContainerVisibilityConfiguration in pageContainersVisibilityConfigurations)
            {
                var pageVisibilityController = new PageContainerVisibilityController(pageContainerVisibilityConfiguration);
                pageVisibilityControllers.Add(pageVisibilityController);

                pageVisibilityController.Register(registry, pollingGroupProvider);
            }

            return pageVisibilityControllers;
        }
    }

    #endregion

    #region Page visibility context controller

    /// <summary>
    /// Watches one configuration's parameter and raises PageContainerVisibilityChanged only when a
    /// page's visibility differs from the cached value.
    /// </summary>
    public class PageContainerVisibilityController : IPageContainerVisibilityController,
                                                     IDisposable,
                                                     IParameterDocumentUser,
                                                     IParameterDocumentUserRegistryUser,
                                                     IDeviceAssociate
    {
        private readonly PageContainersVisibilityConfiguration _pageContainersVisibilityConfiguration;
        private Dictionary<Guid, bool> _pageContainersVisibilityCache;
        private Action<Guid, bool> _pageContainerVisibilityChanged;
        private ParameterDocumentUserRegistry _registry;
        private IBasicParameter _parameter;
        private ISession _session;
        private IParameterPollingGroup _pollingGroup;

        public PageContainerVisibilityController(PageContainersVisibilityConfiguration pagesVisibilityConfiguration)
        {
            _pageContainersVisibilityConfiguration = pagesVisibilityConfiguration;
        }

        #region Life cycle

        /// <summary>
        /// Disposes the page visibility controller releasing all resources it has acquired from other clients.
        /// </summary>
        public void Dispose()
        {
            if (_registry != null)
            {
                Unregister(_registry);
                _registry = null;
            }

            ClearCommunicationsListeners();
        }

        #endregion

        #region IPageContainerVisibilityController

        /// <summary>
        /// Event triggered when page visibility changes.
        /// </summary>
        public event Action<Guid, bool> PageContainerVisibilityChanged
        {
            // A handler that is already subscribed is ignored, so it is not called twice for each
            // change.
            add
            {
                if (_pageContainerVisibilityChanged != null && 
                    Array.IndexOf(_pageContainerVisibilityChanged.GetInvocationList(), value) >= 0)
                {
                    return;
                }
                _pageContainerVisibilityChanged += value;

                // A new subscriber immediately gets the current state of every page: the cached
                // live value where one exists, otherwise the unvalued default.
                foreach (KeyValuePair<Guid, bool> pageUnvaluedVisibility in _pageContainersVisibilityConfiguration.GetUnvaluedPageVisibilities())
                {
                    if (_pageContainersVisibilityCache != null && _pageContainersVisibilityCache.ContainsKey(pageUnvaluedVisibility.Key))
                    {
                        value(pageUnvaluedVisibility.Key, _pageContainersVisibilityCache[pageUnvaluedVisibility.Key]);
                    }
                    else
                    {
                        value(pageUnvaluedVisibility.Key, pageUnvaluedVisibility.Value);
                    }
                }
            }

            remove => _pageContainerVisibilityChanged -= value;
        }

        #endregion

        #region IDeviceAssociate

        /// <summary>
        /// The device this context operates on.
        /// </summary>
        public DeviceName DeviceName
        {
            get => _pageContainersVisibilityConfiguration.ToolParameterName.DeviceName;

            // The device is fixed by the configuration's ToolParameterName.
            set => throw new NotSupportedException();
        }

        #endregion

        #region IParameterDocumentUser

        /// <summary>
        /// Receive a notification that parameters are available from a device.
        /// </summary>
        /// <param name="parameterDocument">The document containing the parameters.</param>
        /// <param name="pollingGroupProvider">Provides access to the different polling groups.</param>
        public void ParametersAvailable(IParameterDocument parameterDocument, IParameterPollingGroupProvider pollingGroupProvider)
        {
            // A missing parameter and a parameter whose type cannot be used are both handled the
            // same way, as unavailable, so pages fall back to the "<Value Unavailable>" setting.
            _parameter = parameterDocument.Parameter(_pageContainersVisibilityConfiguration.ToolParameterName.ParameterName);

            if (_parameter == null)
            {
                // The parameter was not found in the device so make sure the updated visibility display is correct
                SignalPageVisibilityChangedUsingUnvaluedValues();
            }
            else
            {
                // Check if the lower types are compatible 
                if (_pageContainersVisibilityConfiguration.MakeWorkingMapsCompatible(_parameter.Descriptor))
                {
                    // Reuses the security-level path to pick a polling group and start receiving
                    // values.
                    SecurityLevelChanged(pollingGroupProvider);
                }
                else
                {
                    // If not, treat this as if the parameter is not available
                    _parameter = null;
                    SignalPageVisibilityChangedUsingUnvaluedValues();
                }
            }

            // Subscribing to session disposal lets the cache and working maps be cleared when the
            // device context goes away.
            _session = parameterDocument.Session;
            if (_session != null)
            {
                // We are flushing cached page visibility here because the device context could have changed.
                _session.Disposed += SessionDisposed;
            }
        }

        /// <summary>
        /// Receive a notification that parameters are no longer available from a device.
        /// </summary>
        /// <param name="pollingGroupProvider">Provides access to the different polling groups.</param>
        public void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
        {
            ClearCommunicationsListeners();
        }

        /// <summary>
        /// Receive a notification that the security level has changed.
        /// </summary>
        /// <param name="pollingGroupProvider">Provides access to the different polling groups.</param>
        public void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
        {
            // Remove cached values in case we are going out of scope of parameter visibility
            _pageContainersVisibilityCache = null;

            // With no usable parameter there is nothing to poll. The cache has already been
            // cleared, so pages stay on their unvalued defaults.
            if (_parameter == null) return;

            // Retrieve the polling group to use for the parameter and assign our request
            _pollingGroup = pollingGroupProvider.GetParameterPollingGroup(_pageContainersVisibilityConfiguration.UpdatePriority);

            // Register to get parameter value updates
            if (_parameter.IsReadRestricted)
            {
                // A parameter that cannot be read at the current security level is treated as
                // valueless.
                GoToVisCtrlInactiveState();
            }
            else
            {
                // Continuous mode polls the parameter repeatedly; otherwise a single read is
                // requested. Either way, new values arrive through ValueUpdated.
                _parameter.ValueUpdated += ValueUpdated;
                if (_pageContainersVisibilityConfiguration.UpdateContinuously)
                {
                    _pollingGroup.Add(_parameter, this);
                }
                else
                {
                    _parameter.UpdateValue();
                }
            }
        }

        #endregion

        #region IParameterDocumentUserRegistryUser

        /// <summary>
        /// Register this client with the given registry.
        /// </summary>
        /// <param name="registry">The registry to register with.</param>
        /// <param name="pollingGroupProvider">The polling group provider.</param>
        public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _registry = registry;
            _registry.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        /// <summary>
        /// Unregister this client from the given registry.
        /// </summary>
        /// <param name="registry">The registry to unregister from.</param>
        public void Unregister(ParameterDocumentUserRegistry registry)
        {
            // Uses the stored _registry rather than the registry argument, so Register must have
            // been called first.
            _registry.UnregisterParameterDocumentUser(this);
        }

        #endregion

        private void ValueUpdated(IUpdateValue parameter)
        {
            // The value is matched by its text form, so the map keys must equal
            // TextValue.ToString(), for example "True" or an enumeration element's ToString().
            if (_parameter.IsReadRestricted || !_parameter.IsValued) return;

            foreach (KeyValuePair<Guid, bool> pair in _pageContainersVisibilityConfiguration
                                                                .GetValuedPageVisibilities(_parameter.TextValue.ToString()))
            {
                UpdatePageContainerVisibility(pair);
            }
        }

        /// <summary>
        /// The first value seen for a page always raises the event. After that, the event is raised
        /// only when the value changes.
        /// </summary>
        private void UpdatePageContainerVisibility(KeyValuePair<Guid, bool> guidVisiblePair)
        {
            if (_pageContainersVisibilityCache == null)
            {
                _pageContainersVisibilityCache = new Dictionary<Guid, bool>();
            }

            if (_pageContainersVisibilityCache.ContainsKey(guidVisiblePair.Key))
            {
                if (_pageContainersVisibilityCache[guidVisiblePair.Key] != guidVisiblePair.Value)
                {
                    _pageContainersVisibilityCache[guidVisiblePair.Key] = guidVisiblePair.Value;
                    SignalPageVisibilityChanged(guidVisiblePair.Key, guidVisiblePair.Value);
                }
            }
            else
            {
                _pageContainersVisibilityCache.Add(guidVisiblePair.Key, guidVisiblePair.Value);
                SignalPageVisibilityChanged(guidVisiblePair.Key, guidVisiblePair.Value);
            }
        }

        private void SignalPageVisibilityChanged(Guid guid, bool isVisible)
        {
            _pageContainerVisibilityChanged?.Invoke(guid, isVisible);
        }

        private void GoToVisCtrlInactiveState()
        {
            foreach (var pageUnvaluedVisibility in _pageContainersVisibilityConfiguration.GetUnvaluedPageVisibilities())
            {
                SignalPageVisibilityChanged(pageUnvaluedVisibility.Key, pageUnvaluedVisibility.Value);
            }
        }
        
        /// <summary>
        /// Runs once per session, because the handler unsubscribes itself here.
        /// </summary>
        private void SessionDisposed(ISession session)
        {
            _pageContainersVisibilityCache = null;

            // Destroy the working maps as this context is no longer available, this way if we revive, we need to refill them
            _pageContainersVisibilityConfiguration.ResetWorkingMaps();

            GoToVisCtrlInactiveState();

            if (_session != null)
            {
                _session.Disposed -= SessionDisposed;
                _session = null;
            }
        }

        /// <summary>
        /// Also clears the cache, so the next value received re-signals every page.
        /// </summary>
        private void ClearCommunicationsListeners()
        {
            _pageContainersVisibilityCache = null;

            if (_pollingGroup != null && _parameter != null)
            {
                _pollingGroup.Remove(_parameter, this);
                _pollingGroup = null;
            }

            if (_parameter != null)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }
        }

        private void SignalPageVisibilityChangedUsingUnvaluedValues()
        {
            foreach (var pageUnvaluedVisibility in _pageContainersVisibilityConfiguration
                                                        .GetUnvaluedPageVisibilities())
            {
                SignalPageVisibilityChanged(pageUnvaluedVisibility.Key, pageUnvaluedVisibility.Value);
            }
        }
    }

    #endregion
}
