/*
 * Writes array parameters to a device through the ValueWriter base. AddParameters pairs each
 * requested name with its entry in values by position. It records an error for a name that isn't
 * an array parameter or is read-only, and wraps each accepted string array in a TextValue parsed
 * with the given culture. An accepted parameter stays in the set only if the ValueStore accepts
 * its value as a setting, and GetDeviceSettings hands the finished set to DeviceSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    class ArrayWriter : ValueWriter
    {
        internal ArrayWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, Action valuesWritten, CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, values, parameterDocument, valuesWritten, AddParameters, cultureInfo, applicationProtocolFactory)
        {
        }

        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // i tracks the position in values and moves on every path, so a skipped name keeps
            // later values aligned: with names [A, B] and A missing, B still takes values[1].
            int i = 0;
            foreach (var name in parameterNames)
            {
                var parameter = parameterDocument.GetArrayParameter(new ParameterName(name));
                if (!IsValidParameter(parameter, name, errorMsgs))
                {
                    i++;
                    continue;
                }

                // Each entry must be a string array; any other type throws InvalidCastException.
                var valueArray = (string[])values[i];
                var value = new TextValue(valueArray, cultureInfo);
                AddParameter(parameter, parameterDocument, value, parameters, valueStore, errorMsgs);

                i++;
            }
        }

        private static bool IsValidParameter(IArrayParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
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

            return true;
        }

        private static void AddParameter(IArrayParameter parameter, IParameterDocument parameterDocument, TextValue value, IDictionary<ParameterName, object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // Added before AddSetting tries the value, then taken back out if it is refused, so
            // only accepted parameters stay in the set.
            parameters.Add(parameter.Name, parameter);
            if (!AddSetting(parameter.Descriptor, value, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters);
            }
        }

        private static void RemoveParameter(IArrayParameter parameter, IParameterDocument parameterDocument, IDictionary<ParameterName, object> parameters)
        {
            // An array parameter has no base to undo, so only its own entry is removed.
            parameters.Remove(parameter.Name);
        }

        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters)
        {
            // No array parameter is treated as the base of another in the set.
            derivedParameter = param;
            return false;
        }

        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            var emptyDictionary = new Dictionary<ParameterName, object>();
            // One empty dictionary fills every unused DeviceSettings slot; the parameters go in
            // the third slot and in the SettingsSaver's first collection.
            return new DeviceSettings(parameterDocument, emptyDictionary, parameters, emptyDictionary, emptyDictionary, emptyDictionary, parameterDocument.SidDocument, new SettingsSaver(parameters.Values, new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory));
        }
    }
}
