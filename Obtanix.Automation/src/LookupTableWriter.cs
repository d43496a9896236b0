/*
 * Prepares lookup-table values for the ValueWriter base class. For each requested name,
 * AddParameters resolves the table parameter and takes the LookupTableValue at the same position.
 * It turns the output array and each index array into culture-formatted TextValues, registers the
 * parameter, and hands the texts to the ValueStore. If the store throws, the message is recorded
 * and the registration is removed. GetDeviceSettings puts the collected parameters in the third
 * slot of both DeviceSettings and SettingsSaver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    internal class LookupTableWriter : ValueWriter
    {
        #region Construction

        internal LookupTableWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, Action valuesWritten, CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, values, parameterDocument, valuesWritten, new AddParametersDelegate(AddParameters), cultureInfo, applicationProtocolFactory)
        {

        }

        #endregion Construction

        #region Logic

        /// <summary>
        /// As with the other writers, values are matched to names by position. Index is therefore
        /// incremented on every path through the loop.
        /// </summary>
        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            int index = 0;
            foreach (string paramName in parameterNames)
            {
                LookupTableParameter parameter = parameterDocument.GetTableParameter(new ParameterName(paramName));
                if (!IsValidParameter(parameter, paramName, errorMsgs))
                {
                    // Skipping without incrementing would shift every later value onto the wrong
                    // name.
                    index++;
                    continue;
                }

                // The next line dereferences value, so each matched entry must be a
                // LookupTableValue, not null and not another type.
                LookupTableValue value = values[index] as LookupTableValue;

                // Convert.ToString uses cultureInfo, the same culture that TextValue gets, so
                // number formats match.
                TextValue outputValue = new TextValue(value.OutputArray.Select(data => Convert.ToString(data, cultureInfo)).ToArray(), cultureInfo);
                // One TextValue is built per index array, in order: a table with vertical and
                // horizontal axes yields two entries, the vertical one first.
                List<TextValue> indexArrays = new List<TextValue>();
                foreach (IConvertible[] indexArray in value.IndexArray)
                {
                    // Each element is formatted with the same culture as the output array. A null
                    // inner array would throw inside Select.
                    TextValue indexValue = new TextValue(indexArray.Select(data => Convert.ToString(data, cultureInfo)).ToArray(), cultureInfo);
                    indexArrays.Add(indexValue);
                }

                // The output text and the index texts are passed separately, matching the store's
                // AddSetting overload that takes both.
                AddParameter(parameter, parameterDocument, outputValue, indexArrays.ToArray(), parameters, valueStore, errorMsgs);
                index++;
            }
        }

        /// <summary>
        /// A null parameter means GetTableParameter found no lookup-table parameter under that
        /// name.
        /// </summary>
        private static bool IsValidParameter(LookupTableParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null)
            {
                errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type.");
                return false;
            }

            return true;
        }

        private static void AddParameter(LookupTableParameter parameter, IParameterDocument parameterDocument, TextValue value, TextValue[] indexValues, IDictionary<ParameterName, object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // Registration comes first so that a failed store call can be rolled back by removal.
            // A duplicate name throws here.
            parameters.Add(parameter.Name, parameter);

            if (!AddSetting(parameter.Descriptor, value, indexValues, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters);
            }
        }

        /// <summary>
        /// Any exception from the store is turned into an entry keyed by the descriptor's escaped
        /// name. The method returns false so the caller drops the parameter.
        /// </summary>
        private static bool AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                valueStore.AddSetting(descriptor, outputValue, indexValues);
            }
            catch(Exception e)
            {
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the dictionary entry is undone; parameterDocument is left untouched.
        /// </summary>
        private static void RemoveParameter(LookupTableParameter parameter, IParameterDocument parameterDocument, IDictionary<ParameterName, object> parameters)
        {
            parameters.Remove(parameter.Name);
        }
        #endregion Logic

        #region From base

        /// <summary>
        /// No lookup-table parameter is treated as derived from another, so the parameter is
        /// returned unchanged with false.
        /// </summary>
        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters)
        {
            derivedParameter = param;
            return false;
        }

        /// <summary>
        /// The third position in both DeviceSettings and SettingsSaver is where lookup-table
        /// parameters go. That matches LookupTableReader and differs from the fifth and fourth
        /// positions that LogicManagerWriter uses.
        /// </summary>
        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            Dictionary<ParameterName, object> emptyDictionary = new Dictionary<ParameterName, object>();
            return new DeviceSettings(
                parameterDocument,
                emptyDictionary,
                emptyDictionary,
                parameters,
                emptyDictionary,
                emptyDictionary,
                parameterDocument.SidDocument,
                new SettingsSaver(new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory));
        }

        #endregion From base
    }
}
