/*
 * Reads settings stored by older file formats through custom serialization and turns each into a
 * live setting of the document being read. The deserializing constructor takes the stored
 * descriptor and value, plus the target document from the streaming context. The Parameter
 * property builds the setting on first use with CreateParameter, which subclasses override for
 * their kinds of setting. ArrayParameterClassConverter forwards every IArrayParameter member to
 * that built array, so whatever holds the converter can use it as the array itself.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Formatters;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// A setting as settings files before format version 15 held it (an
    /// Obtanix.Settings.Parameter.*Parameter: its descriptor and its value). Once the file is
    /// read, Parameter is the setting it stands for, in the document being read.
    /// </summary>
    [Serializable]
    public class ParameterClassConverter : ISerializable
    {
        private readonly IParameterDescriptor _descriptor;
        private readonly object _value;
        /// <summary>
        /// Not serialized: the document comes from the streaming context of each read.
        /// </summary>
        [NonSerialized]
        private readonly IParameterDocument _document;
        /// <summary>
        /// Cached so that repeated reads of Parameter return one setting.
        /// </summary>
        [NonSerialized]
        private IParameter _parameter;

        protected ParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (IParameterDescriptor)info.GetValue("Descriptor", typeof(IParameterDescriptor));
            _value = info.GetValue("Value", typeof(object));
            // Null when the context is not a DocumentSerializationContext; CreateParameter then
            // gets no document.
            _document = (context.Context as DocumentSerializationContext)?.GetTemporary<IParameterDocument>(null, "IParameterDocument");
        }

        /// <summary>
        /// Built on first access, after deserialization, from the stored descriptor and value.
        /// </summary>
        public IParameter Parameter => _parameter ?? (_parameter = CreateParameter(_descriptor, _value, _document));

        protected virtual IParameter CreateParameter(IParameterDescriptor descriptor, object value, IParameterDocument document)
        {
            // Normalizes the stored value to a TextValue. A TextValue is kept and a FloatValue
            // becomes a TextValue of its float. Any other non-null value becomes its
            // invariant-culture text (an int 42 becomes "42", a double 1.5 becomes "1.5"), and
            // null stays null.
            var text = value as TextValue;
            if (value is FloatValue floatValue)
                text = new TextValue(floatValue.Value);
            else if (value != null && text == null)
                text = new TextValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            // The descriptor must be a ParameterDescriptor; the cast throws otherwise.
            return ParameterBuilder.CreateSettingParameter((ParameterDescriptor)descriptor, document, text);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Uses the same names the constructor reads, so written data reads back the same way.
            info.AddValue("Descriptor", _descriptor);
            info.AddValue("Value", _value);
        }

        /// <summary>The value of a Float32Parameter.</summary>
        [Serializable]
        public class FloatValue
        {
            public FloatValue(float value)
            {
                Value = value;
            }

            public float Value { get; }
        }
    }

    /// <summary>
    /// Lets code that holds a converter reach the array it stands for.
    /// </summary>
    public interface IArrayParameterClassConverter
    {
        IArrayParameter Parameter { get; }
    }

    /// <summary>
    /// An array setting of a file before format version 15. In a lookup table of such a file it
    /// stands for the array it holds, until the file is read and the table takes that array.
    /// </summary>
    [Serializable]
    public class ArrayParameterClassConverter : ParameterClassConverter, IArrayParameterClassConverter, IArrayParameter
    {
        protected ArrayParameterClassConverter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Every member below reaches the array through this cast, so the first use of any of them
        /// builds the parameter. A built parameter that is not an IArrayParameter throws
        /// InvalidCastException here.
        /// </summary>
        private IArrayParameter Array => (IArrayParameter)Parameter;

        IArrayParameter IArrayParameterClassConverter.Parameter => Array;

        /// <summary>
        /// Handlers are attached to and removed from the built array, not from the converter.
        /// </summary>
        public event Action<IUpdateValue> ValueUpdated { add { Array.ValueUpdated += value; } remove { Array.ValueUpdated -= value; } }

        public event Action Changed { add { Array.Changed += value; } remove { Array.Changed -= value; } }

        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) => Array.SubscribeValueUpdatedNoImmediateCallback(valueUpdated);

        public ISession Session => Array.Session;

        public DateTime ValueUpdatedTime { get => Array.ValueUpdatedTime; set => Array.ValueUpdatedTime = value; }

        public void UpdateValue() => Array.UpdateValue();

        public void UpdateValue(int priority) => Array.UpdateValue(priority);

        public void AbortReadRequest() => Array.AbortReadRequest();

        public ParameterName Name => Array.Name;

        public bool IsHidden => Array.IsHidden;

        public bool IsValued => Array.IsValued;

        public bool IsReadRestricted => Array.IsReadRestricted;

        public bool IsWriteRestricted => Array.IsWriteRestricted;

        public bool IsWriting => Array.IsWriting;

        public bool IsDifferentFromInitialValue => Array.IsDifferentFromInitialValue;

        public bool HasChanges => Array.HasChanges;

        public void ClearChanges() => Array.ClearChanges();

        public void BeUnvalued() => Array.BeUnvalued();

        public void AbortWriteRequest() => Array.AbortWriteRequest();

        public bool HasSameValueAs(IParameter other) => Array.HasSameValueAs(other);

        public string[] GetMatchingValues(Regex regex) => Array.GetMatchingValues(regex);

        public void Export(IExportFormatter formatter, string numberFormat, CultureInfo cultureInfo) => Array.Export(formatter, numberFormat, cultureInfo);

        public ParameterDescriptor Descriptor => Array.Descriptor;

        public TextValue TextValue => Array.TextValue;

        public string Units => Array.Units;

        public IParameterDocument ParameterDocument => Array.ParameterDocument;

        public void AddToPollingGroup(IParameterPollingGroup pollingGroup, object user) => Array.AddToPollingGroup(pollingGroup, user);

        public void RemoveFromPollingGroup(IParameterPollingGroup pollingGroup, object user) => Array.RemoveFromPollingGroup(pollingGroup, user);

        public bool IsWriteable => Array.IsWriteable;

        public string GetWriteConstraintString(string numberFormat, IFormatProvider formatProvider) => Array.GetWriteConstraintString(numberFormat, formatProvider);

        public uint Size => Array.Size;

        public TextValue GetElementValue(uint index) => Array.GetElementValue(index);

        public bool IsMultiParameterArray => Array.IsMultiParameterArray;

        public bool CanWriteAtomically => Array.CanWriteAtomically;

        public string[] FormattedValues(string numberFormat, IFormatProvider formatProvider) => Array.FormattedValues(numberFormat, formatProvider);

        public void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock) => Array.WriteValues(beginIndex, values, writeFinished, writeLock);

        public int AscendingLookup(TextValue value, bool inclusive) => Array.AscendingLookup(value, inclusive);

        public int[] GetDifferenceIndexes(IArrayParameter other) => Array.GetDifferenceIndexes(other);

        public IWriteConstraint GetWriteConstraint(uint index) => Array.GetWriteConstraint(index);

        public string GetWriteConstraintString(uint index, string numberFormat, IFormatProvider formatProvider) => Array.GetWriteConstraintString(index, numberFormat, formatProvider);
    }

    /// <summary>An array of separate device parameters, in a file before format version 15.</summary>
    [Serializable]
    public class MultiParameterArrayParameterClassConverter : ArrayParameterClassConverter
    {
        /// <summary>
        /// Adds no behaviour; it only gives this stored kind of array its own type to be read as.
        /// </summary>
        protected MultiParameterArrayParameterClassConverter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>A logic manager setting of a file before format version 15.</summary>
    [Serializable]
    public class LogicManagerParameterClassConverter : ParameterClassConverter
    {
        protected LogicManagerParameterClassConverter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected override IParameter CreateParameter(IParameterDescriptor descriptor, object value, IParameterDocument document)
        {
            // The stored value must be a LogicManagerValue and the descriptor a
            // LogicManagerDescriptor. The document from the context is needed here for its write
            // scheduler.
            return ParameterBuilder.CreateLogicManagerParameter((LogicManagerDescriptor)descriptor, (LogicManagerValue)value, document.ParameterWriteScheduler);
        }
    }
}
