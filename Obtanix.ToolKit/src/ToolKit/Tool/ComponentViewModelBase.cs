/*
 * Shared base of component view models. It subscribes to the descriptor's PropertyChanged in the
 * constructor and passes each change to DescriptorPropertyChanged until disposed. It also raises
 * its own PropertyChanged and resolves services through the given provider. The help view model is
 * created on first read through CreateHelpInformationViewModel, and its IsHelpAvailable changes
 * are relayed as this object's. Dispose unhooks both subscriptions and disposes the help view
 * model. After that, no help view model is created and no descriptor change is passed on.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Base of the view models of a tool's components: follows the descriptor's property changes,
    /// raises its own, and owns the help popup of the component.
    /// </summary>
    public abstract partial class ComponentViewModelBase : ToolControlViewModelBase, INotifyPropertyChanged, IDisposable, IServiceProvider
    {
        private HelpInformationDescriptorViewModel _helpInformationDescriptorViewModel;
        /// <summary>
        /// A separate flag, so that a null result is remembered too and
        /// CreateHelpInformationViewModel is not called again.
        /// </summary>
        private bool _helpInformationDescriptorViewModelCreated;
        private bool _isHelpPopupOpen;

        protected ComponentViewModelBase(INotifyPropertyChanged descriptor, IServiceProvider serviceProvider)
        {
            Descriptor = descriptor;
            ServiceProvider = serviceProvider;
            if (Descriptor != null)
            {
                Descriptor.PropertyChanged += OnDescriptorPropertyChanged;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The descriptor this view model presents.
        /// </summary>
        public INotifyPropertyChanged Descriptor { get; private set; }

        public IServiceProvider ServiceProvider { get; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Made on first use by CreateHelpInformationViewModel; null for a component without help.
        /// </summary>
        public HelpInformationDescriptorViewModel HelpInformationDescriptorViewModel
        {
            get
            {
                // Not created after Dispose: a help view model made then would never be unhooked
                // or disposed.
                if (!_helpInformationDescriptorViewModelCreated && !IsDisposed)
                {
                    _helpInformationDescriptorViewModelCreated = true;
                    _helpInformationDescriptorViewModel = CreateHelpInformationViewModel();
                    if (_helpInformationDescriptorViewModel != null)
                    {
                        _helpInformationDescriptorViewModel.PropertyChanged += HelpInformationPropertyChanged;
                    }
                }
                return _helpInformationDescriptorViewModel;
            }
        }

        /// <summary>
        /// False when there is no help view model.
        /// </summary>
        public bool IsHelpAvailable => HelpInformationDescriptorViewModel?.IsHelpAvailable ?? false;

        public bool IsHelpPopupOpen
        {
            get { return _isHelpPopupOpen; }
            set
            {
                if (_isHelpPopupOpen == value)
                {
                    return;
                }
                _isHelpPopupOpen = value;
                SignalPropertyChanged(nameof(IsHelpPopupOpen));
            }
        }

        public object GetService(Type serviceType)
        {
            // Null when there is no service provider.
            return ServiceProvider?.GetService(serviceType);
        }

        public virtual void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            // Set first, so that OnDescriptorPropertyChanged and the help getter stop acting
            // immediately.
            IsDisposed = true;
            if (Descriptor != null)
            {
                Descriptor.PropertyChanged -= OnDescriptorPropertyChanged;
            }
            if (_helpInformationDescriptorViewModel != null)
            {
                _helpInformationDescriptorViewModel.PropertyChanged -= HelpInformationPropertyChanged;
                _helpInformationDescriptorViewModel.Dispose();
                _helpInformationDescriptorViewModel = null;
            }
        }

        /// <summary>
        /// The help shown for the component; null when it has none.
        /// </summary>
        protected virtual HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            return null;
        }

        /// <summary>
        /// Called for each property change of the descriptor.
        /// </summary>
        protected virtual void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
        }

        protected void SignalPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SignalPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The expression must be a plain member access such as () => Title. Any other shape
            // makes the cast throw InvalidCastException.
            SignalPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        private void OnDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change that arrives after Dispose is ignored.
            if (!IsDisposed)
            {
                DescriptorPropertyChanged(e);
            }
        }

        private void HelpInformationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsHelpAvailable is relayed; other help property changes stay with the help view
            // model.
            if (e.PropertyName == nameof(IsHelpAvailable))
            {
                SignalPropertyChanged(nameof(IsHelpAvailable));
            }
        }
    }
}
