/*
 * Reads basic parameters through the ValueReader base, adding what must be read with them.
 * AddParameter resolves one requested name and, before storing it, adds a derived parameter's base
 * or a structure field's structure to the set. The overrides put the set in the SettingsSaver,
 * give each basic entry a descriptor-only setting in the ValueStore, and fetch values back from
 * that store by name.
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
    class BasicReader : ValueReader
    {
        internal BasicReader(string[] parameterNames, IParameterDocument parameterDocument, Action valuesRead, IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
        {
        }

        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            var basicParameter = parameterDocument.Parameter(new ParameterName(parameterName));
            if (basicParameter == null)
            {
                errorMsgs.Add(parameterName, "Parameter cannot be found or is not a supported type.");
                return;
            }

            // Else-if: a derived parameter only pulls in its base, and the structure check applies
            // to non-derived parameters.
            if (basicParameter.IsDerived)
            {
                var baseParameterDescriptor = basicParameter.Descriptor;
                AddBaseParameter(parameterDocument, baseParameterDescriptor, parameters);
            }
            // A structure field is saved on its structure, so the structure is read first.
            else if (basicParameter is StructureFieldParameter field && !parameters.ContainsKey(field.Structure.Name))
            {
                parameters.Add(field.Structure.Name, field.Structure);
            }

            // The indexer rather than Add lets a parameter already added as another one's base or
            // structure be overwritten without a duplicate-key exception.
            parameters[basicParameter.Name] = basicParameter;
        }

        private static void AddBaseParameter(IParameterDocument paramDoc, ParameterDescriptor paramDesc, IDictionary<ParameterName, object> parameters)
        {
            // A computed descriptor names its computed base; any other derived one names its
            // bit-field base.
            var name = (paramDesc.IsComputed) ? paramDesc.ComputedBaseParameterName : paramDesc.BitFieldBaseParameterName;
            // Checked so that two derived parameters sharing one base add it only once.
            if (!parameters.ContainsKey(name))
            {
                parameters.Add(name, paramDoc.Parameter(name));
            }
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // The gathered parameters go in the SettingsSaver's first collection.
            return new SettingsSaver(parameters.Values, new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory);
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            return valueStore.GetValues(parameterNames, errorMsgs) as ICollection;
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            // A structure that failed to read adds nothing; its fields then fail on their own.
            if (parameters[paramName] is IBasicParameter basicParameter)
            {
                valueStore.AddSetting(basicParameter.Descriptor, null);
            }
        }
    }
}
