/*
 * Turns a DoubleValueSourceDescriptor into a live number: a constant, the bound parameter's text
 * read as a double, or, with mappings, the Value of the child view model chosen by that text. One
 * child view model is built per mapping, keyed by the mapping's descriptor, and a change in any
 * child's Value makes this one recompute, so mappings can nest to any depth. The constructor
 * builds the children before the first SetValue. Changes to the descriptor's source, device,
 * parameter or mapping list tear all children down, then re-register and rebuild them. Value is
 * signaled only when it really changes, with NaN counted as equal to NaN.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    public class DoubleValueSourceViewModel : SingleParameterComponentViewModel
    {
        private DoubleValueSourceDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        private double _value;
        /// <summary>
        /// Keyed by each mapping's descriptor rather than its string key, so SetValue can match the
        /// descriptor that GetValueMappingValue returns.
        /// </summary>
        private ValueMappingCollection<DoubleValueSourceDescriptor, DoubleValueSourceViewModel> _valueMappings = new ValueMappingCollection<DoubleValueSourceDescriptor, DoubleValueSourceViewModel>();

        public DoubleValueSourceViewModel(
            DoubleValueSourceDescriptor valueSourceDescriptor,
            ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
            IServiceProvider serviceProvider,
            IUserInteraction userInteraction
        ) : base(valueSourceDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _descriptor = valueSourceDescriptor;
            _userInteraction = userInteraction;
            // Children are built before the first value is computed, because a mapped value reads
            // them.
            Initialize();
            InitializeValueMappings();
            SetValue();
        }
        public override void Dispose()
        {
            base.Dispose();

            // Children and the collection handler are only built while mappings are in use, so
            // only then are they released here.
            if(_descriptor.UsesMappings)
            {
                foreach(var valueMapping in _valueMappings)
                {
                    valueMapping.Value.PropertyChanged -= ValueMappingPropertyChanged;
                    valueMapping.Value.Dispose();
                }
                _descriptor.ValueMappings.CollectionChanged -= DescriptorValueMappingsChanged;
            }
        }
        public double Value
        {
            get { return _value; }
        }
        protected override void ParameterAssigned(IBasicOrArrayParameter parameter)
        {
            SetValue();
        }
        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            return _descriptor.CompatibleDescriptorFilter(parameter.Descriptor);
        }
        protected override void ParameterUnassigned()
        {
            SetValue();
        }
        protected override void OnStatusChanged(ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);
            SetValue();
        }
        protected override void SetValue(IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);
            SetValue();
        }
        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // The UsesMappings setter also signals ValueMappings, so turning mappings on or off
            // passes through this branch.
            if (e.PropertyName.Equals(nameof(DoubleValueSourceDescriptor.Source)) ||
                e.PropertyName.Equals(nameof(DoubleValueSourceDescriptor.DeviceName)) ||
                e.PropertyName.Equals(nameof(DoubleValueSourceDescriptor.ParameterName)) ||
                e.PropertyName.Equals(nameof(DoubleValueSourceDescriptor.ValueMappings))
            )
            {
                // Registration is dropped first because the parameter, or how it is read, may have
                // changed; each child is unsubscribed, unregistered and disposed so none keeps
                // listening.
                if(Registry.IsRegistered(this))
                {
                    Registry.UnregisterParameterDocumentUser(this);
                }
                foreach (var valueMapping in _valueMappings)
                {
                    valueMapping.Value.PropertyChanged -= ValueMappingPropertyChanged;
                    valueMapping.Value.Unregister(Registry);
                    valueMapping.Value.Dispose();
                }
                _valueMappings.Clear();
                if(_descriptor.ValueMappings != null)
                {
                    // Removed before InitializeValueMappings can attach it again, so the handler
                    // is never attached twice.
                    _descriptor.ValueMappings.CollectionChanged -= DescriptorValueMappingsChanged;
                }
                
                // For a None source nothing is registered and no children are built.
                if(_descriptor.Source != ValueSource.None)
                {
                    Registry.RegisterParameterDocumentUser(this, PollingGroupProvider);
                    InitializeValueMappings();
                }

                SetValue();
            }

            if(e.PropertyName.Equals(nameof(DoubleValueSourceDescriptor.ConstantValue)))
            {
                SetValue();
            }
        }
        public override void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // Matches the None check in DescriptorPropertyChanged: a source that binds nothing is
            // not registered.
            if(_descriptor.Source == ValueSource.None)
            {
                return;
            }

            base.Register(registry, pollingGroupProvider);
        }
        private void SetValue()
        {
            double newValue;
            if (_descriptor.Source.Equals(ValueSource.Constant))
            {
                newValue = System.Convert.ToDouble(_descriptor.ConstantValue);
                SetConnectedState();
            }
            else if (Parameter == null || !Parameter.IsValued)
            {
                newValue = Double.NaN;
            }
            else if (_descriptor.UsesMappings)
            {
                // Example: with mappings Red to constant 1, Green to constant 2 and Else to
                // constant 0, the text Green returns the Green descriptor, whose child holds 2, so
                // Value becomes 2, and the text Blue gives 0 through Else. If no child matches, as
                // with no Else mapping, the result is NaN.
                var selectedMapping = _valueMappings.FirstOrDefault(vm => vm.Key == _descriptor.GetValueMappingValue(Parameter.TextValue.AsString(), Parameter.Descriptor));
                newValue = selectedMapping == null ? Double.NaN : selectedMapping.Value.Value;
            }
            else
            {
                newValue = Parameter.TextValue.AsDouble();
            }

            // NaN never equals NaN, so without the second test each recompute while the parameter
            // is unvalued would signal Value again.
            if (_value == newValue || (Double.IsNaN(_value) && Double.IsNaN(newValue)))
            {
                return;
            }

            _value = newValue;
            SignalPropertyChanged(nameof(Value));
        }

        private void InitializeValueMappings()
        {
            if (_descriptor.UsesMappings)
            {
                foreach(var valueMapping in _descriptor.ValueMappings)
                {
                    AddValueMapping(valueMapping.Value);
                }
                _descriptor.ValueMappings.CollectionChanged += DescriptorValueMappingsChanged;
            }
        }

        private void DescriptorValueMappingsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(e.NewItems != null)
            {
                // Children for new mappings are appended at the end of the child list, whatever
                // index the mapping took in the descriptor's list.
                foreach(ValueMapping<string, DoubleValueSourceDescriptor> newMapping in e.NewItems)
                {
                    AddValueMapping(newMapping.Value);
                }
            }

            if(e.OldItems != null)
            {
                foreach(ValueMapping<string, DoubleValueSourceDescriptor> oldMapping in e.OldItems)
                {
                    // The child is found by the removed mapping's descriptor, the same key
                    // AddValueMapping used; a Replace event carries both lists, so it adds the new
                    // child and removes the old one.
                    var removedViewModel = _valueMappings.FirstOrDefault(mapping => mapping.Key == oldMapping.Value);
                    if(removedViewModel != null)
                    {
                        _valueMappings.Remove(removedViewModel);
                        removedViewModel.Value.PropertyChanged -= ValueMappingPropertyChanged;
                        removedViewModel.Value.Dispose();
                    }
                }
            }
        }
        private void AddValueMapping(DoubleValueSourceDescriptor descriptor)
        {
            // The child shares this view model's registry, polling groups, services and user
            // interaction, and builds children of its own if its descriptor uses mappings.
            var viewModel = new DoubleValueSourceViewModel(descriptor, Registry, PollingGroupProvider, ServiceProvider, _userInteraction);
            _valueMappings.Add(descriptor, viewModel);
            // Subscribed after construction, so the value the child computes in its own
            // constructor is not signaled to this view model.
            viewModel.PropertyChanged += ValueMappingPropertyChanged;
        }

        private void ValueMappingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A child's value change makes this view model recompute _value, which signals
            // Value only when the result differs.
            if(e.PropertyName.Equals(nameof(Value)))
            {
                SetValue();
            }
        }
    }
}
