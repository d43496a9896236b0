/*
 * Reads array parameters from a device through the ValueReader base. AddParameter, handed to the
 * base, resolves one requested name to an array parameter and records an error message for a name
 * that doesn't resolve. The overrides give the base a SettingsSaver over the gathered parameters,
 * a descriptor-only setting per parameter in the ValueStore, and the array values fetched back
 * from that store by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Sid.Descriptors;
using Obtanix.Settings;

namespace Obtanix.Automation
{
    class ArrayReader : ValueReader
    {
        internal ArrayReader(string[] parameterNames, IParameterDocument parameterDocument, Action valuesRead, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
        {
        }

        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            var parameter = parameterDocument.GetArrayParameter(new ParameterName(parameterName));
            if (parameter == null)
            {
                errorMsgs.Add(parameterName, "Array parameter cannot be found or is not a supported type.");
                return;
            }

            // Keyed by the parameter's own Name; Dictionary.Add throws if the same parameter is
            // requested twice.
            parameters.Add(parameter.Name, parameter);
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // The parameters go in the SettingsSaver's second collection, and the other
            // collections stay empty.
            return new SettingsSaver(new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory);
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // The as cast yields null rather than throwing when the store's result is not an
            // ICollection.
            return valueStore.GetArrayValues(parameterNames, errorMsgs) as ICollection;
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            valueStore.AddSetting(((IArrayParameter)parameters[paramName]).Descriptor, null);
        }
    }
}
