/*
 * Writes basic parameters to a device together with whatever must be written with them.
 * AddParameters pairs names with values by position, turns each value into text with the given
 * culture, and passes on only parameters that exist, are writable and are not bit-field types. A
 * derived parameter brings in its base, valued by mapping the written value back through its
 * expression; a structure field brings in its structure, with the field set inside the structure's
 * stored value. When the ValueStore refuses a value, RemoveParameter takes the parameter and any
 * computed base back out, and IsBaseParameter finds bases and structures in the set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    class BasicWriter : ValueWriter
    {
        internal BasicWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, Action valuesWritten, CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, values, parameterDocument, valuesWritten, AddParameters, cultureInfo, applicationProtocolFactory)
        {
        }

        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // i moves on every path, keeping each name paired with its value by position even when
            // an earlier name is skipped.
            int i = 0;
            foreach (var name in parameterNames)
            {
                var basicParameter = parameterDocument.Parameter(new ParameterName(name));
                if (!IsValidParameter(basicParameter, name, errorMsgs))
                {
                    i++;
                    continue;
                }

                // Any value type is accepted, converted to text and parsed with the given culture.
                var value = new TextValue(Convert.ToString(values[i], cultureInfo), cultureInfo);
                AddParameter(basicParameter, parameterDocument, value, parameters, valueStore, errorMsgs);

                i++;
            }
        }

        private static bool IsValidParameter(IBasicParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null)
            {
                errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type.");
                return false;
            }

            if (parameter.Descriptor.IsReadOnly)
            {
                errorMsgs.Add(paramName, "Parameter is read-only.");
                return false;
            }

            // Only bit-field data types count as composite here.
            if (IsCompositeDatatype(parameter.Descriptor.DataTypeDescriptor))
            {
                errorMsgs.Add(paramName, "Writing composite datatypes not supported.");
                return false;
            }

            return true;
        }

        private static bool IsCompositeDatatype(IDataTypeDescriptor datatypeDesc)
        {
            return datatypeDesc is IBitFieldDataTypeDescriptor;
        }

        private static void AddParameter(IBasicParameter parameter, IParameterDocument parameterDocument, TextValue value, IDictionary<ParameterName, object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // A derived parameter's base is added first, with the value mapped back to it; the
            // derived parameter itself is still added below.
            if (parameter.IsDerived)
            {
                var derivedParameterDescriptor = parameter.Descriptor;
                AddBaseParameter(parameterDocument, derivedParameterDescriptor, value, parameters, valueStore);
            }
            else if (parameter is StructureFieldParameter field && !AddStructure(field, value, parameters, valueStore, errorMsgs))
            {
                // The field is left out of the set; AddStructure has already recorded why.
                return;
            }

            // The indexer overwrites an entry already put there, for example as the structure or
            // base of an earlier name.
            parameters[parameter.Name] = parameter;
            if (!AddSetting(parameter.Descriptor, value, valueStore, errorMsgs))
            {
                // A refused value also takes out the computed base added for it.
                RemoveParameter(parameter, parameterDocument, parameters, valueStore);
            }
        }

        private static void AddBaseParameter(IParameterDocument paramDoc, ParameterDescriptor derivedParamDesc, TextValue derivedValue, IDictionary<ParameterName, object> parameters, ValueStore valueStore)
        {
            var expressionDesc = derivedParamDesc.ExpressionDescriptor;
            // With no expression there is no base to add, and the derived parameter goes in on its
            // own.
            var baseParameterName = expressionDesc?.ParameterName;

            // When the base is already present its stored value is kept: with two derived
            // parameters sharing a base, only the first one's value is mapped back.
            if (baseParameterName == null || parameters.ContainsKey(baseParameterName))
                return;

            var baseParameter = paramDoc.Parameter(baseParameterName);
            parameters.Add(baseParameterName, baseParameter);

            // InverseEvaluate maps the derived value back through the expression into the base's
            // data type, using the invariant culture.
            var baseValue = expressionDesc.InverseEvaluate(derivedValue, CultureInfo.InvariantCulture, baseParameter.Descriptor.DataTypeDescriptor);
            valueStore.AddSetting(baseParameter.Descriptor, baseValue, null);
        }

        /// <summary>
        /// A structure field is written with its structure: the structure as last read from the
        /// device, with the field set in the store. False, with the error recorded, when the value
        /// is refused as any setting's, the structure has not been read or the value does not fit the field.
        /// </summary>
        private static bool AddStructure(StructureFieldParameter field, TextValue value, IDictionary<ParameterName, object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // Checked as a setting of a store of its own, as this store holds the field on its structure.
            if (!AddSetting(field.Descriptor, value, new ValueStore(), errorMsgs))
            {
                return false;
            }
            var structure = field.Structure;
            // The store starts from the structure's current text, or from no value when the
            // structure has none.
            valueStore.AddSetting(structure.Descriptor, structure.IsValued ? structure.TextValue : null);
            // isSet is read right after WriteValue, so only a callback made during that call
            // counts as success.
            bool isSet = false;
            ((IBasicParameter)valueStore.AddDerivedSettingWithExistingBaseParameter(field.Descriptor)).WriteValue(value, succeeded => isSet = succeeded, null);
            if (!isSet)
            {
                // Keyed by the field's escaped name; the message tells a structure without a value
                // apart from a value that doesn't fit.
                errorMsgs.Add(field.Name.EscapedName, structure.IsValued ? "'" + value + "' is not a valid value." : "Value for " + structure.Name.DisplayName + " not available.");
                return false;
            }
            // Several fields of one structure share a single structure entry.
            if (!parameters.ContainsKey(structure.Name))
            {
                parameters.Add(structure.Name, structure);
            }
            return true;
        }

        private static void RemoveParameter(IBasicParameter parameter, IParameterDocument parameterDocument, IDictionary<ParameterName, object> parameters, ValueStore valueStore)
        {
            if (parameter.IsDerived)
            {
                var derivedParameterDescriptor = parameter.Descriptor;
                RemoveBaseParameter(parameterDocument, derivedParameterDescriptor, parameters, valueStore);
            }

            parameters.Remove(parameter.Name);
        }


        private static void RemoveBaseParameter(IParameterDocument paramDoc, ParameterDescriptor paramDesc, IDictionary<ParameterName, object> parameters, ValueStore valueStore)
        {
            // Only a computed base is undone; for any other descriptor nothing beyond the
            // parameter itself is removed.
            var name = (paramDesc.IsComputed) ? paramDesc.ComputedBaseParameterName : null;
            if (name == null)
                return;

            if (parameters.ContainsKey(name))
            {
                parameters.Remove(name);
            }

            // The setting is removed only when the store holds one for that name.
            if (valueStore.GetIParameter(name) != null)
                valueStore.RemoveSetting(name);
        }

        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters)
        {
            // A field's structure is the one value in parameters that is not basic.
            foreach (var otherParam in parameters.Values.OfType<IBasicParameter>())
            {
                // Reports whether param is the computed base of a derived parameter, or the
                // structure of a field, already in the set.
                if ((otherParam.IsDerived && otherParam.Descriptor.ComputedBaseParameterName.Equals(param.Name))
                    || (otherParam as StructureFieldParameter)?.Structure == param)
                {
                    // The first matching parameter in the set is the one reported.
                    derivedParameter = otherParam;
                    return true;
                }
            }

            derivedParameter = null;
            return false;
        }

        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            var emptyDictionary = new Dictionary<ParameterName, object>();
            // Basic parameters fill the second DeviceSettings slot and the SettingsSaver's first
            // collection.
            return new DeviceSettings(parameterDocument, parameters, emptyDictionary, emptyDictionary, emptyDictionary, emptyDictionary, parameterDocument.SidDocument, new SettingsSaver(parameters.Values, new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory));
        }
    }
}
