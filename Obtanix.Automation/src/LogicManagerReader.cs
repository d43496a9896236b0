/*
 * Reads Logic Manager parameters from a device through the ValueReader base and carries each
 * result as an immutable LogicManagerValue. The reader gives the base a static AddParameter to
 * resolve names. Its overrides say how each parameter is registered as a setting, how the
 * SettingsSaver is built and how values are pulled back out of the ValueStore. Names that do not
 * resolve are recorded in the error dictionary instead of stopping the read. LogicManagerValue
 * holds three input selectors, three unary and two binary operators, on and off delays, a time
 * stamp and an error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Automation
{
    class LogicManagerReader : ValueReader
    {
        /// <summary>
        /// Only AddParameter is specific to this reader; the name list, document, callback and
        /// factory go to the base unchanged.
        /// </summary>
        public LogicManagerReader(string[] parameterNames,
                                  IParameterDocument parameterDocument,
                                  Action valuesRead,
                                  IApplicationProtocolFactory applicationProtocolFactory)
            : base(parameterNames, parameterDocument, valuesRead, AddParameter, applicationProtocolFactory)
        {
        }

        /// <summary>
        /// Must be static because it is passed in the base constructor call, where instance members
        /// are not yet available. The entry is keyed by the parameter's own Name, and
        /// Dictionary.Add throws ArgumentException if that name is already present.
        /// </summary>
        private static void AddParameter(string parameterName, Dictionary<ParameterName, object> parameters, IParameterDocument parameterDocument, IDictionary<string, string> errorMsgs)
        {
            var logicManagerParameter = parameterDocument.GetLogicManagerParameter(new ParameterName(parameterName));
            if (logicManagerParameter == null)
            {
                // An unresolved name is recorded in errorMsgs under the requested string, and the
                // read continues without it.
                errorMsgs.Add(parameterName, "Logic Manager parameter cannot be found or is not a supported type.");
                return;
            }
            parameters.Add(((IParameter)logicManagerParameter).Name, logicManagerParameter);
        }

        protected override void AddSetting(ValueStore valueStore, IDictionary parameters, ParameterName paramName)
        {
            // Relies on AddParameter having stored a LogicManagerParameter under paramName; any
            // other stored type makes the cast throw InvalidCastException.
            valueStore.AddSetting(((LogicManagerParameter)parameters[paramName]).Descriptor);
        }

        protected override SettingsSaver GetSettingsSaver(IDictionary parameters, IParameterDocument parameterDocument, IApplicationProtocolFactory applicationProtocolFactory)
        {
            // Only the fourth collection is filled, with the resolved Logic Manager parameters;
            // the other four are empty lists.
            return new SettingsSaver(new ArrayList(), new ArrayList(), new ArrayList(), parameters.Values, new ArrayList(), parameterDocument.Session, applicationProtocolFactory);
        }

        protected override ICollection GetValues(ValueStore valueStore, string[] parameterNames, IDictionary<string, string> errorMsgs)
        {
            // The as cast yields null instead of throwing when the returned object is not an
            // ICollection.
            return valueStore.GetLogicManagerValues(parameterNames, errorMsgs) as ICollection;
        }
    }

    public class LogicManagerValue : IValue
    {
        /// <summary>
        /// All fields are set once in a constructor and only read afterwards, so a value never
        /// changes.
        /// </summary>
        private readonly DateTime _timeStamp;
        private readonly string _errorMessage;

        private readonly string _inputSelector1;
        private readonly string _inputSelector2;
        private readonly string _inputSelector3;
        private readonly string _unaryOperator1;
        private readonly string _unaryOperator2;
        private readonly string _unaryOperator3;
        private readonly string _binaryOperator1;
        private readonly string _binaryOperator2;
        private readonly uint _delayOn;
        private readonly uint _delayOff;

        /// <summary>
        /// Takes the time stamp and error message from the caller, so a value produced by a read
        /// can carry its read time and any failure text.
        /// </summary>
        internal LogicManagerValue(
            DateTime timeStamp,
            string errorMessage,
            string inputSelector1,
            string inputSelector2,
            string inputSelector3,
            string unaryOperator1,
            string unaryOperator2,
            string unaryOperator3,
            string binaryOperator1,
            string binaryOperator2,
            uint delayOn,
            uint delayOff)
        {
            _timeStamp = timeStamp;
            _errorMessage = errorMessage;
            _inputSelector1 = inputSelector1;
            _inputSelector2 = inputSelector2;
            _inputSelector3 = inputSelector3;
            _unaryOperator1 = unaryOperator1;
            _unaryOperator2 = unaryOperator2;
            _unaryOperator3 = unaryOperator3;
            _binaryOperator1 = binaryOperator1;
            _binaryOperator2 = binaryOperator2;
            _delayOn = delayOn;
            _delayOff = delayOff;
        }

        /// <summary>
        /// Public constructor for building a value directly; it stamps local DateTime.Now and an
        /// empty, not null, error message.
        /// </summary>
        public LogicManagerValue(
            string inputSelector1,
            string inputSelector2,
            string inputSelector3,
            string unaryOperator1,
            string unaryOperator2,
            string unaryOperator3,
            string binaryOperator1,
            string binaryOperator2,
            uint delayOn,
            uint delayOff)
        {
            _timeStamp = DateTime.Now;
            _errorMessage = "";

            _inputSelector1 = inputSelector1;
            _inputSelector2 = inputSelector2;
            _inputSelector3 = inputSelector3;
            _unaryOperator1 = unaryOperator1;
            _unaryOperator2 = unaryOperator2;
            _unaryOperator3 = unaryOperator3;
            _binaryOperator1 = binaryOperator1;
            _binaryOperator2 = binaryOperator2;
            _delayOn = delayOn;
            _delayOff = delayOff;
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public string InputSelector1
        {
            get { return _inputSelector1; }
        }

        public string InputSelector2
        {
            get { return _inputSelector2; }
        }

        public string InputSelector3
        {
            get { return _inputSelector3; }
        }

        public string UnaryOperator1
        {
            get { return _unaryOperator1; }
        }

        public string UnaryOperator2
        {
            get { return _unaryOperator2; }
        }

        public string UnaryOperator3
        {
            get { return _unaryOperator3; }
        }

        public string BinaryOperator1
        {
            get { return _binaryOperator1; }
        }

        public string BinaryOperator2
        {
            get { return _binaryOperator2; }
        }

        public uint DelayOn
        {
            get { return _delayOn; }
        }

        public uint DelayOff
        {
            get { return _delayOff; }
        }
    }
}
