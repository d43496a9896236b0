/*
 * Reads lookup-table parameters through the ValueReader base class. The constructor supplies
 * AddParameter, which resolves each name and either records an error or adds the table parameter
 * to the shared dictionary. The overrides then build a SettingsSaver with those parameters in the
 * third list slot, fetch the values through GetLookupTableValues, and register each table's
 * descriptor with the ValueStore.
 */
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    internal class LookupTableReader : ValueReader
    {
        #region Construction

        internal LookupTableReader(string[] parameterNames, IParameterDocument parameterDocument, System.Action valuesRead,
                                    IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
        {
        }

        #endregion Construction

        #region Logic

        /// <summary>
        /// A name that resolves to nothing is reported and skipped, so later names are still
        /// processed. A name that appears twice makes Dictionary.Add throw.
        /// </summary>
        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            LookupTableParameter param = parameterDocument.GetTableParameter(new ParameterName(parameterName));
            if (param == null)
            {
                errorMsgs.Add(parameterName, "Lookup table parameter cannot be found or is not a supported type.");
                return;
            }
            parameters.Add(param.Name, param);
        }

        #endregion Logic

        #region From base

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // The parameters sit in the third list position, the same position LookupTableWriter
            // uses for its SettingsSaver.
            return new SettingsSaver(new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), new ArrayList(), parameterDocument.Session, applicationProtocolFactory);
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // The `as` cast yields null if the store's result does not implement ICollection.
            return valueStore.GetLookupTableValues(parameterNames, errorMsgs) as ICollection;
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            // The cast relies on every entry being a LookupTableParameter, which holds for the
            // entries AddParameter puts in.
            valueStore.AddSetting(((LookupTableParameter)parameters[paramName]).Descriptor);
        }

        #endregion From base
    }
}
