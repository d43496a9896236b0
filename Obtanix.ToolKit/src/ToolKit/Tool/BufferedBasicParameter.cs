/*
 * Wraps a device parameter so that writes are held in one pending value instead of going to the
 * device. The control is told at once that its write finished. Apply sends the held value to the
 * wrapped parameter and Cancel drops it. Until then, reads of the value, valued state and changes
 * give the pending value priority. The wrapper subscribes to the device's updates only while it
 * has listeners of its own, and passes each device update on with itself as sender, so listeners
 * reading the value still see a held value.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// A device parameter as the controls of a buffered editing panel see it: a value written is
    /// held (and shown) until the panel applies it, which writes it to the device, or cancels it,
    /// which shows the device's value again. Everything else is the device parameter's.
    /// </summary>
    internal sealed class BufferedBasicParameter : IBasicParameter
    {
        /// <summary>
        /// Most members forward straight to this parameter.
        /// </summary>
        private readonly IBasicParameter _parameter;
        /// <summary>
        /// Called after each buffered write; Apply and Cancel do not call it.
        /// </summary>
        private readonly Action _pendingChanged;
        /// <summary>
        /// Null when nothing is held; otherwise it is what TextValue returns, and it makes IsValued
        /// and HasChanges true.
        /// </summary>
        private TextValue _pendingValue;
        /// <summary>
        /// Handlers added through the event and through SubscribeValueUpdatedNoImmediateCallback
        /// share this one delegate.
        /// </summary>
        private Action<IUpdateValue> _valueUpdated;

        public BufferedBasicParameter(IBasicParameter parameter, IParameterDocument parameterDocument, Action pendingChanged)
        {
            _parameter = parameter;
            ParameterDocument = parameterDocument;
            _pendingChanged = pendingChanged;
        }

        /// <summary>
        /// True while a value written waits for the panel's apply.
        /// </summary>
        public bool HasPendingValue => _pendingValue != null;

        public event Action<IUpdateValue> ValueUpdated
        {
            add
            {
                // Only the first listener attaches to the device. The no-callback subscription
                // keeps the device from calling back at once; the immediate call below comes from
                // this wrapper instead.
                if (_valueUpdated == null)
                {
                    _parameter.SubscribeValueUpdatedNoImmediateCallback(DeviceValueUpdated);
                }
                _valueUpdated += value;
                // Only the newly added handler gets this call, with the held value if there is
                // one, else the device's value.
                if (IsValued)
                {
                    value(this);
                }
            }
            remove
            {
                _valueUpdated -= value;
                // The device subscription is dropped when the last listener goes.
                if (_valueUpdated == null)
                {
                    _parameter.ValueUpdated -= DeviceValueUpdated;
                }
            }
        }

        public event Action Changed
        {
            // Changed handlers are attached to the device parameter itself, so they receive its
            // events directly.
            add { _parameter.Changed += value; }
            remove { _parameter.Changed -= value; }
        }

        public ParameterName Name => _parameter.Name;
        public bool IsHidden => _parameter.IsHidden;
        public bool IsValued => _pendingValue != null || _parameter.IsValued;
        public bool IsReadRestricted => _parameter.IsReadRestricted;
        public bool IsWriteRestricted => _parameter.IsWriteRestricted;
        public bool IsWriting => _parameter.IsWriting;
        public bool IsDifferentFromInitialValue => _parameter.IsDifferentFromInitialValue;
        public bool HasChanges => _pendingValue != null || _parameter.HasChanges;
        public ParameterDescriptor Descriptor => _parameter.Descriptor;
        public TextValue TextValue => _pendingValue ?? _parameter.TextValue;
        public string Units => _parameter.Units;
        public IParameterDocument ParameterDocument { get; }
        public bool IsWriteable => _parameter.IsWriteable;
        public IWriteConstraint WriteConstraint => _parameter.WriteConstraint;
        public bool IsDerived => _parameter.IsDerived;
        public ISession Session => _parameter.Session;

        public DateTime ValueUpdatedTime
        {
            get { return _parameter.ValueUpdatedTime; }
            set { _parameter.ValueUpdatedTime = value; }
        }

        /// <summary>
        /// Holds the value until the panel applies it; the write is done as far as the control is
        /// concerned.
        /// </summary>
        public void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock)
        {
            // A second write before Apply replaces the first, which is never sent.
            _pendingValue = value;
            // Success is reported without contacting the device.
            writeFinished?.Invoke(true);
            // Listeners see the new value before the panel hears of it.
            _valueUpdated?.Invoke(this);
            _pendingChanged?.Invoke();
        }

        /// <summary>
        /// Writes the held value to the device.
        /// </summary>
        public void Apply(WriteFinishedDelegate writeFinished)
        {
            // Taken into a local and cleared before the device write starts, so TextValue falls
            // back to the device's value. With nothing held, writeFinished is not called.
            var value = _pendingValue;
            if (value == null)
            {
                return;
            }
            _pendingValue = null;
            // The panel's callback runs when the device's write ends, whether or not it succeeded,
            // and listeners are then told to read the device's value again.
            _parameter.WriteValue(value, succeeded =>
            {
                writeFinished?.Invoke(succeeded);
                _valueUpdated?.Invoke(this);
            }, null);
        }

        /// <summary>
        /// Drops the held value: the device's value is shown again.
        /// </summary>
        public void Cancel()
        {
            // Nothing held means nothing to restore, so no update is raised.
            if (_pendingValue == null)
            {
                return;
            }
            _pendingValue = null;
            _valueUpdated?.Invoke(this);
        }

        public string ValueAsString(string format, IFormatProvider formatProvider)
        {
            if (_pendingValue == null)
            {
                return _parameter.ValueAsString(format, formatProvider);
            }
            // A held value is formatted by the numeric descriptor only when a format is given, the
            // value is numeric and the type is numeric; any other held value is shown as its plain
            // text.
            var numeric = Descriptor?.DataTypeDescriptor as INumericDescriptor;
            return !string.IsNullOrEmpty(format) && _pendingValue.IsNumeric && numeric != null
                ? numeric.Format(_pendingValue, format, formatProvider)
                : _pendingValue.ToString();
        }

        public bool IsValidValue(TextValue value) => _parameter.IsValidValue(value);

        public string GetWriteConstraintString(string numberFormat, IFormatProvider formatProvider) => _parameter.GetWriteConstraintString(numberFormat, formatProvider);

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user) => _parameter.AddToPollingGroup(pollingGroup, user);

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user) => _parameter.RemoveFromPollingGroup(pollingGroup, user);

        /// <summary>
        /// Same attachment rule as the event's add, but the new handler is not called at once.
        /// </summary>
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated)
        {
            if (_valueUpdated == null)
            {
                _parameter.SubscribeValueUpdatedNoImmediateCallback(DeviceValueUpdated);
            }
            _valueUpdated += valueUpdated;
        }

        public void UpdateValue() => _parameter.UpdateValue();

        public void UpdateValue(int priority) => _parameter.UpdateValue(priority);

        public void AbortReadRequest() => _parameter.AbortReadRequest();

        public void ClearChanges() => _parameter.ClearChanges();

        public void BeUnvalued() => _parameter.BeUnvalued();

        public void AbortWriteRequest() => _parameter.AbortWriteRequest();

        public bool HasSameValueAs(IParameter other) => _parameter.HasSameValueAs(other);

        public string[] GetMatchingValues(Regex regex) => _parameter.GetMatchingValues(regex);

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo) => _parameter.Export(formatter, numberFormat, cultureInfo);

        /// <summary>
        /// The clone wraps a clone of the device parameter with the same document and callback, and
        /// starts with nothing held and no listeners.
        /// </summary>
        public IBasicParameter Clone() => new BufferedBasicParameter(_parameter.Clone(), ParameterDocument, _pendingChanged);

        /// <summary>
        /// Passes this wrapper rather than the device parameter, so a handler reading TextValue
        /// still sees a held value.
        /// </summary>
        private void DeviceValueUpdated(IUpdateValue parameter)
        {
            _valueUpdated?.Invoke(this);
        }
    }
}
