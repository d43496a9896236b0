using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Stands in, while a file older than version 59 loads, for a row of a parameter group: the
    /// parameter, identifier and settings the row kept. Once the document has loaded the group
    /// replaces it with the view of today that shows that kind of parameter (CreateNewNode).
    /// </summary>
    [Serializable]
    public class ParameterRowSerializationConverter : Node
    {
        private readonly ToolParameterName _toolParameterName;
        private readonly LocalizedString _identifier;
        private readonly ParameterDescriptor _parameterDescriptor;
        private readonly bool _readOnly;
        private readonly bool _updateContinuously;
        private readonly NumberFormat _numberFormat;
        private readonly LocalizedString _units;

        protected ParameterRowSerializationConverter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = info.CanGetValue("_paramName", typeof(ToolParameterName))
                ? info.Get<ToolParameterName>("_paramName")
                : new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            _identifier = info.CanGetValue("_identifier", typeof(LocalizedString))
                ? info.Get<LocalizedString>("_identifier")
                : new LocalizedString(info.Exists("Identifier") ? info.GetString("Identifier") : string.Empty);
            _parameterDescriptor = info.Exists("_parameterDescriptor") ? info.Get<ParameterDescriptor>("_parameterDescriptor") : null;
            _readOnly = info.Exists("_isReadOnly") && info.GetBoolean("_isReadOnly");
            _updateContinuously = info.Exists("_updateContinuously") && info.GetBoolean("_updateContinuously");
            _numberFormat = info.Exists("_numberFormat") ? info.Get<NumberFormat>("_numberFormat") : default(NumberFormat);
            _units = info.Exists("_units") ? info.Get<LocalizedString>("_units") : new LocalizedString(string.Empty);
        }

        /// <summary>
        /// The view of the parameter's kind: a list of names for an enumeration or a boolean, a
        /// date and time, a text, else a number.
        /// </summary>
        public Node CreateNewNode()
        {
            var dataType = _parameterDescriptor?.DataTypeDescriptor;
            if (dataType is EnumeratedIntegerDescriptor || dataType is BooleanDescriptor)
            {
                return new EnumerationViewDescriptor(_identifier, _toolParameterName, _parameterDescriptor) { ReadOnly = _readOnly, UpdateContinuously = _updateContinuously };
            }
            if (dataType is WgTimeDescriptor timeDescriptor && timeDescriptor.Type == WgTimeDescriptor.WgTimeType.TimeOfDay)
            {
                return new DateTimeViewDescriptor(_identifier, _toolParameterName, _parameterDescriptor) { ReadOnly = _readOnly, UpdateContinuously = _updateContinuously };
            }
            if (dataType is StringDescriptor)
            {
                return new StringViewDescriptor(_identifier, _toolParameterName, _parameterDescriptor) { ReadOnly = _readOnly, UpdateContinuously = _updateContinuously };
            }
            return new NumericViewDescriptor(_identifier, _toolParameterName, _parameterDescriptor, null)
            {
                ReadOnly = _readOnly,
                UpdateContinuously = _updateContinuously,
                NumberFormat = _numberFormat,
                Units = _units
            };
        }
    }
}
