/*
 * Runs a buffered editing panel. Its controls read and write device parameters through
 * _bufferedRegistry, a registry the panel owns. The page's registry is used only to learn when
 * each device's document comes and goes. UpdateForwarders keeps one DeviceDocumentForwarder per
 * device name found among the panel's nodes. Each forwarder wraps the device document in a
 * BufferedParameterDocument and offers it to the panel's registry. Written values stay in those
 * documents until Apply writes them or Cancel drops them. PendingChanged recomputes
 * HasPendingValues, which drives the Apply and Cancel buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// View model of a buffered editing panel: its controls edit the devices' parameters through
    /// a registry of its own, whose documents hold the values written (BufferedParameterDocument)
    /// until the user applies them, which writes them to the devices, or cancels them. The panel
    /// takes the documents of the devices its controls name from the page's registry.
    /// </summary>
    public class BufferedEditingViewModel : ComponentViewModelBase, IContainerViewModel
    {
        /// <summary>
        /// Shown each time the write callback reports a failure, titled with the panel's title.
        /// </summary>
        private const string WriteFailedMessage = "One or more values could not be written to the device.";

        private readonly BufferedEditingViewDescriptor _descriptor;
        /// <summary>
        /// The page's registry, which supplies the device documents. If it is null, no forwarder is
        /// registered and the panel's controls get no documents.
        /// </summary>
        private readonly ParameterDocumentUserRegistry _registry;
        private readonly ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProvider;
        /// <summary>
        /// Owned by the panel and disposed with it. Controls find their documents here, never in
        /// the page's registry.
        /// </summary>
        private readonly ParameterDocumentUserRegistry _bufferedRegistry = new ParameterDocumentUserRegistry();
        private readonly ContainerNodeChildren _children;
        /// <summary>
        /// Keyed by device name, so each device has one forwarder however many controls name it.
        /// </summary>
        private readonly Dictionary<DeviceName, DeviceDocumentForwarder> _forwarders = new Dictionary<DeviceName, DeviceDocumentForwarder>();
        private bool _hasPendingValues;

        public BufferedEditingViewModel(BufferedEditingViewDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider)
        {
            _descriptor = descriptor;
            _registry = registry;
            _pollingGroupProvider = pollingGroupProvider;
            _children = new ContainerNodeChildren(descriptor);
            // Adding, removing or changing a node can change the set of device names, so the
            // forwarders are rebuilt then. Dispose unsubscribes this handler.
            descriptor.SubGraphChanged += DescriptorSubGraphChanged;
            // Builds the forwarders for the controls present at construction.
            UpdateForwarders();
        }

        public event Action<IControlDescriptor> ChildAdded
        {
            add { _children.AddChildAddedHandler(value); }
            remove { _children.RemoveChildAddedHandler(value); }
        }

        public event Action<IControlDescriptor> ChildRemoved
        {
            add { _children.ChildRemoved += value; }
            remove { _children.ChildRemoved -= value; }
        }

        /// <summary>
        /// The panel always shows its own controls.
        /// </summary>
        event Action<IToolGraphNode> IContainerViewModel.ContainerNodeChanged
        {
            // Subscriptions are discarded and never raised, because ContainerNode is always the
            // descriptor.
            add { }
            remove { }
        }

        event Action<IToolGraphNode> IContainerViewModel.ContainerNodeLoaded
        {
            // Also never raised, since LoadingContainerNode is always false.
            add { }
            remove { }
        }

        public IToolGraphNode ContainerNode => _descriptor;

        public bool LoadingContainerNode => false;

        /// <summary>
        /// Returns -1 when no ILayoutVersionProvider service is available.
        /// </summary>
        public int LayoutVersion => GetService(typeof(ILayoutVersionProvider)) is ILayoutVersionProvider layoutVersionProvider ? layoutVersionProvider.LayoutVersion : -1;

        /// <summary>
        /// The registry the panel's controls get their (buffered) parameters through.
        /// </summary>
        public ParameterDocumentUserRegistry ParameterDocumentUserRegistry => _bufferedRegistry;

        public ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider => _pollingGroupProvider;

        public LocalizedString Title => _descriptor.Title;

        /// <summary>
        /// Returns the search matches only when the highlighted property is the title. Otherwise it
        /// is null, and the title shows no highlighting.
        /// </summary>
        public MatchCollection HighlightedTitleText =>
            _descriptor.HighlightedProperty?.PropertyName == nameof(Title) ? _descriptor.HighlightedProperty.MatchingTextValues : null;

        /// <summary>
        /// True while values written in the panel wait to be applied.
        /// </summary>
        public bool HasPendingValues
        {
            get { return _hasPendingValues; }
            private set
            {
                // Signals only on a real change, because PendingChanged recomputes the value
                // often.
                if (_hasPendingValues == value)
                {
                    return;
                }
                _hasPendingValues = value;
                SignalPropertyChanged(nameof(HasPendingValues));
            }
        }

        public bool CanApply() => HasPendingValues;

        /// <summary>
        /// Writes the values held by the panel to the devices.
        /// </summary>
        public void Apply()
        {
            // Looked up once for all documents. Without the service, write failures are not shown.
            var userInteraction = GetService(typeof(IUserInteraction)) as IUserInteraction;
            // Forwarders whose device document is unavailable have no buffered document and are
            // skipped.
            foreach (var document in _forwarders.Values.Select(forwarder => forwarder.BufferedDocument).Where(document => document != null))
            {
                // The callback only reports failures; a successful write shows no message.
                document.Apply(succeeded =>
                {
                    if (!succeeded)
                    {
                        userInteraction?.DisplayError(Title?.ToString(), WriteFailedMessage);
                    }
                });
            }
            // Recomputed from the documents' HasPendingValues once the writes have been started.
            PendingChanged();
        }

        public bool CanCancel() => HasPendingValues;

        /// <summary>
        /// Drops the values held by the panel; the controls show the devices' values again.
        /// </summary>
        public void Cancel()
        {
            foreach (var document in _forwarders.Values.Select(forwarder => forwarder.BufferedDocument).Where(document => document != null))
            {
                // Each document drops its held values, so the controls read the device values
                // again.
                document.Cancel();
            }
            PendingChanged();
        }

        public override void Dispose()
        {
            // A second call does nothing.
            if (IsDisposed)
            {
                return;
            }
            // Order matters. First stop rebuilding forwarders, then unregister them from the
            // page's registry so it stops calling them, and only then dispose the panel's registry
            // that they feed.
            _descriptor.SubGraphChanged -= DescriptorSubGraphChanged;
            foreach (var forwarder in _forwarders.Values)
            {
                _registry?.UnregisterParameterDocumentUser(forwarder);
            }
            _forwarders.Clear();
            _bufferedRegistry.Dispose();
            _children.Dispose();
            base.Dispose();
        }

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            // No help view model when the descriptor has no help node. The description is read
            // from the descriptor each time it is needed.
            return _descriptor.HelpInformation == null
                ? null
                : new HelpInformationDescriptorViewModel(_descriptor.HelpInformation, ServiceProvider, () => _descriptor.HelpInformation.Description);
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // A title change is relayed under this object's Title. A highlight change is relayed
            // as HighlightedTitleText, which is derived from it.
            if (e.PropertyName == nameof(BufferedEditingViewDescriptor.Title))
            {
                SignalPropertyChanged(nameof(Title));
            }
            else if (e.PropertyName == nameof(BufferedEditingViewDescriptor.HighlightedProperty))
            {
                SignalPropertyChanged(nameof(HighlightedTitleText));
            }
        }

        private void DescriptorSubGraphChanged(IToolGraphNode node, NodeChangeType changeType)
        {
            // Only these three change types rebuild the forwarders. A property change covers a
            // control that now names another device.
            if (changeType == NodeChangeType.Added || changeType == NodeChangeType.Removed || changeType == NodeChangeType.PropertyChanged)
            {
                UpdateForwarders();
            }
        }

        /// <summary>
        /// One forwarder per device the panel's controls name takes that device's document from the
        /// page's registry and hands it, buffered, to the panel's registry.
        /// </summary>
        private void UpdateForwarders()
        {
            // Collects device names from every IDeviceAssociate in the panel's graph, and
            // duplicates collapse in the set. For example, controls naming A, A and B give {A, B}.
            var deviceNames = new HashSet<DeviceName>(_descriptor.GetAllNodesInGraph<IDeviceAssociate>().Select(control => control.DeviceName));
            // ToList copies the keys first, because the dictionary is changed inside the loop.
            foreach (var deviceName in _forwarders.Keys.Where(name => !deviceNames.Contains(name)).ToList())
            {
                // Unregistering stops the page's registry from calling this forwarder.
                _registry?.UnregisterParameterDocumentUser(_forwarders[deviceName]);
                _forwarders.Remove(deviceName);
            }
            // Example: with forwarders for {A, C} and names {A, B}, C was removed above and B is
            // added here. A keeps its forwarder and its held values.
            foreach (var deviceName in deviceNames.Where(name => !_forwarders.ContainsKey(name)))
            {
                var forwarder = new DeviceDocumentForwarder(deviceName, _bufferedRegistry, PendingChanged);
                _forwarders.Add(deviceName, forwarder);
                // The forwarder is stored before it is registered. If the registry offers the
                // document at once, PendingChanged already sees this forwarder.
                _registry?.RegisterParameterDocumentUser(forwarder, _pollingGroupProvider);
            }
        }

        private void PendingChanged()
        {
            // True if any document holds a value. A forwarder without a document counts as holding
            // none.
            HasPendingValues = _forwarders.Values.Any(forwarder => forwarder.BufferedDocument?.HasPendingValues ?? false);
        }

        /// <summary>
        /// Takes the document of one device from the page's registry and gives it, buffered, to the
        /// panel's registry, as long as the device is there.
        /// </summary>
        private sealed class DeviceDocumentForwarder : IParameterDocumentUser
        {
            private readonly ParameterDocumentUserRegistry _bufferedRegistry;
            private readonly Action _pendingChanged;

            public DeviceDocumentForwarder(DeviceName deviceName, ParameterDocumentUserRegistry bufferedRegistry, Action pendingChanged)
            {
                DeviceName = deviceName;
                _bufferedRegistry = bufferedRegistry;
                _pendingChanged = pendingChanged;
            }

            public DeviceName DeviceName { get; set; }

            /// <summary>
            /// Null while the device's document is unavailable.
            /// </summary>
            public BufferedParameterDocument BufferedDocument { get; private set; }

            public void ParametersAvailable(IParameterDocument parameterDocument, IParameterPollingGroupProvider pollingGroupProvider)
            {
                // When the same document is offered again, the buffer and its held values are
                // kept.
                if (BufferedDocument?.Document == parameterDocument)
                {
                    return;
                }
                // A different document replaces the old buffer, which is withdrawn from the
                // panel's registry and disposed first.
                Release();
                BufferedDocument = new BufferedParameterDocument(parameterDocument, _pendingChanged);
                // The panel's controls get the buffered document, not the device's own.
                _bufferedRegistry.ParametersAvailable(BufferedDocument);
            }

            public void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider)
            {
                Release();
                // Recomputed because the dropped buffer no longer counts toward HasPendingValues.
                _pendingChanged();
            }

            /// <summary>
            /// The panel's registry follows the security of the device's session itself.
            /// </summary>
            public void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider)
            {
            }

            private void Release()
            {
                if (BufferedDocument != null)
                {
                    // The panel's registry is told before the buffer is disposed and cleared.
                    _bufferedRegistry.ParametersUnavailable(BufferedDocument);
                    BufferedDocument.Dispose();
                    BufferedDocument = null;
                }
            }
        }
    }
}
