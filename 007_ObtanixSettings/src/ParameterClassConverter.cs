using System;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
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
        [NonSerialized]
        private readonly IParameterDocument _document;
        [NonSerialized]
        private IParameter _parameter;

        protected ParameterClassConverter(SerializationInfo info, StreamingContext context)
        {
            _descriptor = (IParameterDescriptor)info.GetValue("Descriptor", typeof(IParameterDescriptor));
            _value = info.GetValue("Value", typeof(object));
            _document = (context.Context as DocumentSerializationContext)?.GetTemporary<IParameterDocument>(null, "IParameterDocument");
        }

        public IParameter Parameter => _parameter ?? (_parameter = CreateParameter(_descriptor, _value, _document));

        protected virtual IParameter CreateParameter(IParameterDescriptor descriptor, object value, IParameterDocument document)
        {
            var text = value as TextValue;
            if (value is FloatValue floatValue)
                text = new TextValue(floatValue.Value);
            else if (value != null && text == null)
                text = new TextValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            return ParameterBuilder.CreateSettingParameter((ParameterDescriptor)descriptor, document, text);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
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

    public interface IArrayParameterClassConverter
    {
        IArrayParameter Parameter { get; }
    }

    /// <summary>An array setting of a file before format version 15.</summary>
    [Serializable]
    public class ArrayParameterClassConverter : ParameterClassConverter, IArrayParameterClassConverter
    {
        protected ArrayParameterClassConverter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        IArrayParameter IArrayParameterClassConverter.Parameter => (IArrayParameter)Parameter;
    }

    /// <summary>An array of separate device parameters, in a file before format version 15.</summary>
    [Serializable]
    public class MultiParameterArrayParameterClassConverter : ArrayParameterClassConverter
    {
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
            return ParameterBuilder.CreateLogicManagerParameter((LogicManagerDescriptor)descriptor, (LogicManagerValue)value, document.ParameterWriteScheduler);
        }
    }
}
