/*
 * Collects logic-manager parameters and their paired values for the ValueWriter base class. The
 * constructor hands the static AddParameters routine to the base as a delegate. For each requested
 * name, that routine looks up the parameter and either records an error or registers it and pushes
 * its value into the ValueStore, undoing the registration if the store throws. GetDeviceSettings
 * then builds settings in which only one dictionary slot holds the collected parameters.
 * IsBaseParameter reports that no parameter is treated as derived from another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Automation
{
    internal class LogicManagerWriter : ValueWriter
    {
        #region Construction

        public LogicManagerWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument, Action valuesWritten, CultureInfo cultureInfo, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, values, parameterDocument, valuesWritten, new AddParametersDelegate(AddParameters), cultureInfo, applicationProtocolFactory)
        {
        }

        #endregion Construction

        #region Logic

        /// <summary>
        /// Names and values are paired by position: values[i] belongs to parameterNames[i]. Because
        /// of that, index is advanced on both the skip path and the success path.
        /// </summary>
        private static void AddParameters(string[] parameterNames, IList values, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, CultureInfo cultureInfo, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            int index = 0;
            foreach (string paramName in parameterNames)
            {
                LogicManagerParameter parameter = parameterDocument.GetLogicManagerParameter(new ParameterName(paramName)) as LogicManagerParameter;
                if (!IsValidParameter(parameter, paramName, errorMsgs))
                {
                    // Advancing here keeps the pairing intact. For names [A, B, C] where B is not
                    // found, A gets values[0] and C gets values[2], not values[1].
                    index++;
                    continue;
                }

                // The `as` cast yields null when the element is not a LogicManagerValue, and that
                // null is passed on to the store unchanged.
                LogicManagerValue value = values[index] as LogicManagerValue;
                AddParameter(parameter, parameterDocument, value, parameters, valueStore, errorMsgs);
                index++;
            }
        }       

        private static void AddParameter(LogicManagerParameter parameter, IParameterDocument parameterDocument, LogicManagerValue logicManagerValue, IDictionary<ParameterName, object> parameters, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            // The parameter is registered before the store is tried. A name repeated in
            // parameterNames makes the concrete Dictionary throw ArgumentException here.
            parameters.Add(parameter.Name, parameter);

            // Removing on failure means the parameters dictionary ends up holding only entries
            // whose setting the store accepted.
            if (!AddSetting(parameter.Descriptor, logicManagerValue, valueStore, errorMsgs))
            {
                RemoveParameter(parameter, parameterDocument, parameters);
            }
        }

        /// <summary>
        /// Any exception from the store is caught and its message is filed under the descriptor's
        /// escaped name. The result is true only when the store accepted the value.
        /// </summary>
        private static bool AddSetting(LogicManagerDescriptor descriptor, LogicManagerValue logicManagerValue, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                valueStore.AddSetting(descriptor, logicManagerValue);
            }
            catch (Exception e)
            {
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This undoes the registration made in AddParameter. Only the dictionary entry is removed.
        /// </summary>
        private static void RemoveParameter(LogicManagerParameter parameter, IParameterDocument parameterDocument, IDictionary<ParameterName, object> parameters)
        {
            parameters.Remove(parameter.Name);
        }

        /// <summary>
        /// A null parameter means either the lookup found nothing or the `as` cast in AddParameters
        /// rejected a parameter of another kind.
        /// </summary>
        private static bool IsValidParameter(LogicManagerParameter parameter, string paramName, IDictionary<string, string> errorMsgs)
        {
            if (parameter == null)
            {
                errorMsgs.Add(paramName, "Parameter cannot be found or is not a supported type.");
                return false;
            }

            return true;
        }

        #endregion Logic

        #region From base

        /// <summary>
        /// The collected parameters go in the fifth DeviceSettings dictionary slot and the fourth
        /// SettingsSaver list. Every other slot gets one shared empty dictionary or a new empty
        /// ArrayList.
        /// </summary>
        protected override DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            Dictionary<ParameterName, object> emptyDictionary = new Dictionary<ParameterName, object>();
            return new DeviceSettings(
                parameterDocument,
                emptyDictionary,
                emptyDictionary,
                emptyDictionary,
                parameters,
                emptyDictionary,
                parameterDocument.SidDocument,
                new SettingsSaver(new ArrayList(), new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), parameterDocument.Session, applicationProtocolFactory));
        }

        /// <summary>
        /// This always returns false and passes the parameter back unchanged as its own derived
        /// parameter.
        /// </summary>
        protected override bool IsBaseParameter(IParameter param, out IParameter derivedParameter, IDictionary<ParameterName, object> parameters)
        {
            derivedParameter = param;
            return false;
        }

        #endregion From base
    }
}
