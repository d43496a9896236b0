using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    /// <summary>
    /// This base class handles the asynchronous calls needed to read settings and populate a value store.
    /// </summary>
    abstract internal class ValueReader
    {
        private const string UnknowParameterNameFlag = "Unknown";
        private readonly ValueStore _valueStore = new ValueStore();
        private readonly Obtanix.Settings.SettingsSaver _valueSaver;
        private readonly ISession _session;
        private readonly System.Action _valuesRead;
        private readonly int _requestedCount;
        private readonly Dictionary<ParameterName, object> _parameters = new Dictionary<ParameterName, object>();
        private readonly IDictionary<string, string> _errorMsgs = new Dictionary<string, string>();
        private readonly string[] _parameterNames;

        /// <summary>
        /// A function called by the base class to obtain a device setting.
        /// </summary>
        /// <param name="parameters">The settings to be read from the device.</param>
        /// <param name="parameterDocument">The SID which describes the device hardware and software.</param>
        /// <returns>An object which can read settings from a device.</returns>
        protected abstract SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory);

        /// <summary>
        /// A function called by the base class to convert the value from the device back to a ValueManager.Value.
        /// </summary>
        /// <param name="valueStore">A store of the values that were read from the device.</param>
        /// <param name="parameterNames">A collection of the names of each parameter.</param>
        /// <param name="errorMsgs">Error Messages to return if there was a problem retrieving setting values from the device.</param>
        /// <returns>A collection of values that were read from the device corresponding to the parameter names.</returns>
        protected abstract ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs);

        /// <summary>
        /// A function in the derived class to get the value off the device.
        /// </summary>
        /// <param name="valueStore">Temporary storage for the value before it gets converted.</param>
        /// <param name="parameters">A collection of the parameters to read from the device.</param>
        /// <param name="paramName">The name of the parameter to add.</param>
        protected abstract void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName);

        /// <summary>
        /// A class which contains the methods used to read settings from an device.
        /// </summary>
        /// <param name="parameterNames">An array of the parameter names.</param>
        /// <param name="parameterDocument">A SID that describes the device hardware and software.</param>
        /// <param name="valuesRead">A method which will be called once all the values have been read from the device.</param>
        /// <param name="addParameter">A method to add a parameter to the read set.</param>
        internal ValueReader(string[] parameterNames, IParameterDocument parameterDocument, System.Action valuesRead, AddParameterDelegate addParameter, IApplicationProtocolFactory applicationProtocolFactory)
        {
            _session = parameterDocument.Session;
            _valuesRead = valuesRead;
            _requestedCount = parameterNames.Length;
            _parameterNames = parameterNames;

            foreach (string parameterName in parameterNames)
            {
                // Any null or empty name stops construction before any read starts.
                if (string.IsNullOrEmpty(parameterName))
                {
                    throw new ArgumentException("One or more parameter names are null.");
                }

                // The delegate decides which names become parameters; a name it rejects can leave
                // an entry in errorMsgs instead.
                addParameter(parameterName, _parameters, parameterDocument, _errorMsgs);
            }

            if (_parameters.Count == 0)
            {
                // Nothing valid was requested, so the callback is still posted asynchronously.
                // Callers see the same ordering as a real read, and the callback never runs before
                // this constructor returns.
                SynchronizationContextProvider.Singleton.Context.Post(delegate(object state) { _valuesRead(); }, null);
            }
            else
            {
                _valueSaver = GetSettingsSaver(_parameters, parameterDocument, applicationProtocolFactory);
                // Values that are read go into the value store, which the Values property converts
                // later.
                _valueSaver.File = _valueStore;

                // Checked after the saver is built but before any handler is registered, so a
                // throw here leaves no event subscription behind.
                if (!_session.IsConnected)
                {
                    throw new InvalidOperationException("Device is not connected.");
                }

                // Subscribed before the first read starts, so a connection lost during the first
                // read is still reported.
                _session.Reconnecting += Reconnecting;
                // Reads one setting at a time; each completion calls ValueRead, which starts the
                // next one.
                _valueSaver.SaveNextSetting(ValueRead);
            }
        }


        internal delegate void AddParameterDelegate(string parameterName, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs);

        /// <summary>
        /// Gets off a collection of Value objects that represent the values that were read from the device.
        /// </summary>
        public System.Collections.ICollection Values
        {
            // Converted again on every access, so later reads show up in the next call.
            get { return GetValues(_valueStore, _parameterNames, _errorMsgs); }
        }

        /// <summary>
        /// Gets the number of Values that were requested.
        /// </summary>
        public int RequestedCount
        {
            get { return _requestedCount; }
        }

        /// <summary>
        /// A method called every time a setting is saved from the device.
        /// </summary>
        /// <param name="successful">True if the save was successful.</param>
        /// <param name="name">The name of the parameter which was saved.</param>
        private void ValueRead(bool successful, ParameterName name)
        {
            if (!successful)
            {
                // A failed read is handed to the derived class so it can record the failure in the
                // value store.
                AddSetting(_valueStore, _parameters, name);
            }

            // SaveNextSetting returns false when no settings are left, which ends the read.
            if (!_valueSaver.SaveNextSetting(ValueRead))
            {
                SignalValuesRead(_session);
            }
        }

        /// <summary>
        /// An event which is triggered if the connection to the device is lost.
        /// </summary>
        /// <param name="session">The device whose connection was lost.</param>
        private void Reconnecting(ISession session)
        {
            // Dictionary.Add throws if this key is already present, so a second reconnect on the
            // same reader would throw here.
            this._errorMsgs.Add(ValueReader.UnknowParameterNameFlag, "Connection Lost");
            // Ends the read early; values not yet read are missing from the store.
            SignalValuesRead(session);
        }

        /// <summary>
        /// Unregisters event handlers and calls the user any settings that were read from the device.
        /// </summary>
        /// <param name="session">The device which the settings were read from.</param>
        private void SignalValuesRead(ISession session)
        {
            // Unsubscribed before the callback is posted, so a later reconnect does not signal
            // this reader again.
            session.Reconnecting -= Reconnecting;
            // Posted through the shared synchronization context, so the callback runs on that
            // context's thread and never on the caller's stack.
            SynchronizationContextProvider.Singleton.Context.Post(delegate(object state) { _valuesRead(); }, null);
        }
    }
}
