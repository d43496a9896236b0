using System;
using System.ComponentModel;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A component view model that uses the parameters of one of the tool's devices: it registers
    /// with the page's registry, which tells it when the parameter document of its device comes
    /// and goes and when the session's security changes. The device is the descriptor's
    /// DeviceName unless one is set.
    /// </summary>
    public abstract class ParameterDocumentUserViewModel : ComponentViewModelBase, IParameterDocumentUser, IParameterDocumentUserRegistryUser
    {
        private DeviceName _deviceName;
        private bool _tabStop;

        protected ParameterDocumentUserViewModel(INotifyPropertyChanged descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider)
        {
            Registry = registry;
            PollingGroupProvider = pollingGroupProvider;
        }

        public DeviceName DeviceName
        {
            get { return _deviceName ?? GetDescriptorProperty<DeviceName>(nameof(DeviceName)); }
            set { _deviceName = value; }
        }

        /// <summary>
        /// Whether the control takes part in keyboard navigation; only a control with a usable value
        /// does.
        /// </summary>
        public bool TabStop
        {
            get { return _tabStop; }
            protected set
            {
                if (_tabStop == value)
                {
                    return;
                }
                _tabStop = value;
                SignalPropertyChanged(nameof(TabStop));
            }
        }

        protected ParameterDocumentUserRegistry Registry { get; }

        protected ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }

        public abstract void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroupProvider pollingGroupProvider);

        public abstract void ParametersUnavailable(IParameterPollingGroupProvider pollingGroupProvider);

        public abstract void SecurityLevelChanged(IParameterPollingGroupProvider pollingGroupProvider);

        public virtual void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            registry?.RegisterParameterDocumentUser(this, pollingGroupProvider);
        }

        public virtual void Unregister(ParameterDocumentUserRegistry registry)
        {
            registry?.UnregisterParameterDocumentUser(this);
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            Unregister(Registry);
            base.Dispose();
        }

        /// <summary>
        /// Registers this view model itself with the registry; a subclass calls it once its own
        /// fields are set, since the registry may hand over the parameter document at once. (Register
        /// is for registering again later, with the parts a subclass adds.)
        /// </summary>
        protected virtual void Initialize()
        {
            Registry?.RegisterParameterDocumentUser(this, PollingGroupProvider);
        }

        /// <summary>
        /// Reads a property of the descriptor by name (descriptors of all kinds name their
        /// parameter, device and update options alike); default when it has none.
        /// </summary>
        protected T GetDescriptorProperty<T>(string propertyName, T defaultValue = default(T))
        {
            if (Descriptor == null)
            {
                return defaultValue;
            }
            PropertyDescriptor property = TypeDescriptor.GetProperties(Descriptor).Find(propertyName, false);
            if (property != null && property.GetValue(Descriptor) is T value)
            {
                return value;
            }
            return defaultValue;
        }
    }
}
