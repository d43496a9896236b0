using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// The value writer class.
    /// </summary>
    abstract class ValueWriter
    {
        private readonly ValueStore _valueStore = new ValueStore();
        private readonly DeviceSettings _deviceSettings;
        private readonly Dictionary<ParameterName, object> _parameters = new Dictionary<ParameterName, object>();
        private readonly ISession _session;
        private readonly string[] _parameterNames;
        private readonly Action _valuesWritten;
        private readonly IDictionary<string, string> _writeErrorMsgs = new Dictionary<string, string>();

        /// <summary>
        /// The type of the delegate used to create the parameters structureParameter.
        /// </summary>
        /// <param name="parameterNames">The parameter names.</param>
        /// <param name="values">The values.</param>
        /// <param name="parameters">The parameters structureParameter.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <param name="valueStore">The value store.</param>
        /// <param name="errorMsgs">The table of errors.</param>
        internal delegate void AddParametersDelegate(string[] parameterNames, IList values,
                Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, 
                CultureInfo cultureInfo, ValueStore valueStore, IDictionary<string, string> errorMsgs);

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueWriter"/> class.
        /// </summary>
        /// <param name="parameterNames">The parameter names.</param>
        /// <param name="values">The Values.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        internal ValueWriter(string[] parameterNames, IList values, IParameterDocument parameterDocument,
            Action valuesWritten, AddParametersDelegate addParameters, CultureInfo cultureInfo,
            IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Names and values are paired by index, so both lists must be the same length.
            if (parameterNames.Length != values.Count)
            {
                throw new ArgumentException("Not as many values as parameters specified.");
            }

            _parameterNames = parameterNames;
            _session = parameterDocument.Session;
            _valuesWritten = valuesWritten;

            // add the host set points 
            addParameters(parameterNames, values, _parameters, parameterDocument, cultureInfo, _valueStore, _writeErrorMsgs);

            // When nothing is left to write, completion is signalled at once and the constructor
            // returns without building device settings or starting a write.
            if (_parameters.Count == 0)
            {
                _valuesWritten();
                return;
            }

            _deviceSettings = GetDeviceSettings(_parameters, parameterDocument, applicationProtocolFactory);

            // Only the settings are loaded; no save-values step is expected afterwards.
            _deviceSettings.ExpectSaveValuesAfterSettingsLoad = false;
            _deviceSettings.File = _valueStore;

            // The connection is checked only after device settings are built, so a disconnected
            // session throws before any handler is attached.
            if (!_session.IsConnected)
            {
                throw new InvalidOperationException("Device is not connected.");
            }

            // Subscribed before the first write, so a connection drop during the write sequence
            // ends it.
            _session.Reconnecting += Reconnecting;

            // Starts the chain of writes; each completion calls ValueWritten, which asks for the
            // next one.
            _deviceSettings.WriteNextSetting(ValueWritten);
        }

        /// <summary>
        /// Value written.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        private void ValueWritten(WriteSettingResult result, ParameterName parameterName)
        {
            var errorMsg = string.Empty;
            var paramName = parameterName.EscapedName;
            if (result == WriteSettingResult.Failure)
            {
                errorMsg = "Failure writing " + parameterName.DisplayName;
                var param = (IParameter)_parameters[parameterName];
                IParameter baseParam;
                if (param != null && IsBaseParameter(param, out baseParam, _parameters))
                {
                    paramName = baseParam.Name.EscapedName;
                }
            }
            // An entry already holding an empty message is overwritten. Any other existing entry
            // is kept, for example a second report for the same name or one recorded while adding.
            if (_writeErrorMsgs.ContainsKey(paramName) && _writeErrorMsgs[paramName] == string.Empty)
            {
                _writeErrorMsgs[paramName] = errorMsg;
            }
            else if (!_writeErrorMsgs.ContainsKey(paramName))
            {
                _writeErrorMsgs.Add(paramName, errorMsg);
            }

            // WriteNextSetting returns false when no settings remain, and completion is signalled
            // then.
            if (!_deviceSettings.WriteNextSetting(ValueWritten))
            {
                SignalValuesWritten(_session);
            }
        }
        internal const string UnknowParameterNameFlag = "Unknown";
        internal ICollection<string> ErrorMessages
        {
            get
            {
                List<string> errorMsgs = new List<string>();
                // One message per requested name, in request order, with empty meaning success.
                foreach(string paramName in _parameterNames)
                {
                    if (_writeErrorMsgs.ContainsKey(paramName))
                    {
                        errorMsgs.Add(_writeErrorMsgs[paramName]);
                    }
                    else if (_writeErrorMsgs.ContainsKey(UnknowParameterNameFlag))
                    {
                        errorMsgs.Add(_writeErrorMsgs[UnknowParameterNameFlag]);
                    }
                    else
                    {
                        errorMsgs.Add(string.Empty);
                    }
                }
                return errorMsgs;
            }
        }
        private void Reconnecting(ISession session)
        {
            // Add throws if Reconnecting fires twice before the handler is removed.
            _writeErrorMsgs.Add(UnknowParameterNameFlag, "Connection Lost");
            SignalValuesWritten(session);
        }

        private void SignalValuesWritten(ISession session)
        {
            // Unsubscribed before completion is signalled, so a later reconnect does not signal a
            // second time.
            session.Reconnecting -= Reconnecting;
            _valuesWritten();
        }

        /// <summary>
        /// Gets the device settings.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <param name="applicationProtocolFactory">The application protocol factory.</param>
        /// <returns>The device settings.</returns>
        protected abstract DeviceSettings GetDeviceSettings(IDictionary parameters, IParameterDocument parameterDocument,
                IApplicationProtocolFactory applicationProtocolFactory);

        /// <summary>
        /// Determines whether a parameter is a base parameter.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <param name="derivedParameter">The derived parameter.</param>
        /// <param name="parameters">The current list of parameters being written.</param>
        /// <returns>
        /// 	<c>true</c> if the pararmeter is a base parameter.
        /// </returns>
        protected abstract bool IsBaseParameter(IParameter param, out IParameter derivedParameter,
            IDictionary<ParameterName, object> parameters);

        /// <summary>
        /// Adds the setting.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueStore">The value store.</param>
        protected static bool AddSetting(ParameterDescriptor descriptor, TextValue value, ValueStore valueStore, IDictionary<string, string> errorMsgs)
        {
            try
            {
                // Reading ToSettingDescriptor early makes a descriptor without a setting form fail
                // here, so it is caught and recorded.
                _ = descriptor.ToSettingDescriptor;
                valueStore.AddSetting(descriptor, value, null);
            }
            catch (Exception e)
            {
                // Errors are keyed by the escaped name, the same key ErrorMessages uses. A
                // duplicate name makes Add throw outside this catch.
                errorMsgs.Add(descriptor.Name.EscapedName, e.Message);
                return false;
            }
           return true;
        }
    }
}
