/*
 * Exposes one array parameter to a grid view: it reads the elements as text values, writes single
 * elements back, and reports per-element write constraints to an info panel service. The base
 * class finds the parameter through GetParameter and ParameterIsCompatible, and ParameterAssigned
 * caches it as _arrayParameter. Until then, the constraint, editing and maximum members return
 * null, false or double.MinValue, or do nothing. Value changes, unassignment and security-level
 * changes all raise ValueUpdated. A write stores its element index in _indexToWrite, which
 * WriteValueToParameter then reads.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public class ArrayDataViewModel : SingleParameterComponentViewModel
    {
        #region constructor

        public ArrayDataViewModel (ArrayGridDescriptor descriptor, ParameterDocumentUserRegistry registry,
                                   ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
                                   IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base (descriptor, registry, pollingGroupProvider, serviceProvider, userInteraction)
        {
            _arrayGridDescriptor = descriptor;

            Initialize();
        }

        #endregion

        #region IDisposable implementation

        public override void Dispose()
        {
            // Clearing the delegate before base disposal drops every subscriber, so callbacks
            // raised later invoke nothing.
            _valueUpdated = null;
            base.Dispose();
        }

        #endregion

        #region public interface

        public event Action ValueUpdated
        {
            add
            {
                _valueUpdated += value;

                // A new subscriber is called at once when a value already exists, so it need not
                // wait for the next update; other subscribers are not invoked here.
                if (IsValued)
                {
                    value?.Invoke();
                }
            }
            remove
            {
                _valueUpdated -= value;
            }
        }

        public bool IsValued
        {
            // A missing parameter counts as not valued.
            get { return Parameter != null && Parameter.IsValued; }
        }

        public TextValue[] ArrayValues
        {
            get
            {
                if (IsValued)
                    return Parameter.TextValue.Elements;
                // An empty array rather than null lets callers iterate without a null check.
                return new TextValue[0];
            }
        }

        /// <summary>
        /// Exposing the method as a delegate lets a binding pass the per-index lookup to the view.
        /// </summary>
        public Func<uint, IWriteConstraint> GetWriteConstraintProperty
        {
            get
            {
                return GetWriteConstraint;
            }
        }

        public IWriteConstraint GetWriteConstraint (uint valueIndex)
        {
            if (_arrayParameter == null)
                return null;

            return _arrayParameter.GetWriteConstraint (valueIndex);
        }

        public Action<uint> DisplayWriteConstraintProperty
        {
            get
            {
                return DisplayWriteConstraint;
            }
        }

        public void DisplayWriteConstraint (uint index)
        {
            var infoPanelService = GetService (typeof (IWriteConstraintChangeService)) as IWriteConstraintChangeService;
            if (infoPanelService != null && _arrayParameter != null)
            {
                // The constraint text is formatted with the descriptor's number format and the
                // current culture.
                infoPanelService.WriteConstraintChanged (_arrayParameter.GetWriteConstraintString (index, _arrayGridDescriptor.NumberFormat.ToString(), System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        public Action ClearWriteConstraintProperty
        {
            get
            {
                return ClearWriteConstraint;
            }
        }

        public void ClearWriteConstraint()
        {
            var infoPanelService = GetService (typeof (IWriteConstraintChangeService)) as IWriteConstraintChangeService;
            if (infoPanelService != null && _arrayParameter != null)
            {
                // An empty string clears the panel; as with DisplayWriteConstraint, nothing is
                // sent without both the service and a cached array parameter.
                infoPanelService.WriteConstraintChanged (string.Empty);
            }
        }

        public bool AllowEditing
        {
            // Editing needs a cached array parameter that is writeable and not write-restricted.
            get { return _arrayParameter != null && !_arrayParameter.IsWriteRestricted && _arrayParameter.IsWriteable; }
        }

        public Func<uint, double> GetMaximumValueProp
        {
            get { return GetMaximumValue; }
        }

        public double GetMaximumValue(uint valueIndex)
        {
            // With no cached parameter the lowest double is returned instead of a real maximum.
            if (_arrayParameter == null)
                return double.MinValue;

            return _arrayParameter.GetWriteConstraint (valueIndex).Maximum.AsDouble();
        }

        #endregion

        #region SingleParameterComponentViewModel overrides

        protected override bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
        {
            // Only parameters whose data type descriptor is an array descriptor are accepted.
            return parameter.Descriptor.DataTypeDescriptor is IArrayDescriptor;
        }

        protected override IBasicOrArrayParameter GetParameter(IParameterDocument paramDocument)
        {
            if (ParameterName != null)
                return paramDocument.GetArrayParameter(ParameterName);
            return null;
        }

        protected override void ParameterAssigned (IBasicOrArrayParameter parameter)
        {
            var arrayParameter = parameter as IArrayParameter;
            if (arrayParameter != null)
            {
                // A parameter that is not an IArrayParameter leaves the earlier cached value in
                // place.
                _arrayParameter = arrayParameter;
            }
        }

        protected override void ParameterUnassigned ()
        {
            // Subscribers are told so they re-read IsValued and ArrayValues.
            _valueUpdated?.Invoke();
        }

        protected override void SecurityLevelChanged()
        {
            base.SecurityLevelChanged();
            _valueUpdated?.Invoke();
            // These strings must match the property names exactly for bindings to refresh.
            SignalPropertyChanged ("AllowEditing");
            SignalPropertyChanged ("GetWriteConstraintProperty");
        }

        protected override void SetValue (IBasicOrArrayParameter parameter)
        {
            base.SetValue(parameter);
            _valueUpdated?.Invoke();
        }

        protected override void WriteValueToParameter (TextValue value)
        {
            // Only the element at _indexToWrite is written, as a one-element array, with
            // WriteFinished as the completion callback.
            _arrayParameter.WriteValues (_indexToWrite, new TextValue[]{value}, WriteFinished, null);
        }

        #endregion

        #region ArrayDataViewModel interface

        public void WriteValue (uint index, double value)
        {
            // The index must be stored before the write is handed on, because
            // WriteValueToParameter reads it.
            _indexToWrite = index;
            IsUserChangingValue = true;
            // ToString uses the current culture, so 2.5 becomes "2,5" where the comma is the
            // decimal separator.
            WriteValue(new TextValue (value.ToString()));
        }

        #endregion

        #region protected

        protected override HelpInformationDescriptorViewModel CreateHelpInformationViewModel()
        {
            return new HelpInformationDescriptorViewModel (_arrayGridDescriptor.HelpInformation, ServiceProvider,
                () =>
            {
                if (_arrayGridDescriptor.HelpInformation != null)
                {
                    // Each call reads the current Parameter, so the description follows whichever
                    // parameter is assigned at that time.
                    return _arrayGridDescriptor.HelpInformation.UseSidDescription ?
                        _arrayGridDescriptor.HelpInformation.GetSidDescription(Parameter?.Descriptor?.Description) : _arrayGridDescriptor.HelpInformation.Description;
                }
                else
                {
                    return null;
                }
            });
        }

        #endregion

        #region private

        private readonly ArrayGridDescriptor _arrayGridDescriptor;
        private IArrayParameter         _arrayParameter;
        /// <summary>
        /// Shared between WriteValue and WriteValueToParameter; it holds the index of the most
        /// recent write.
        /// </summary>
        private uint                    _indexToWrite;
        private Action                  _valueUpdated;

        #endregion
    }
}
