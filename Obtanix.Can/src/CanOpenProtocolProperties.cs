/*
 * CANopen protocol settings holding one response timeout. Changes are reported through
 * PropertyChanged, and the timeout counts as valid between 0.5 and 3 seconds inclusive. Json.NET
 * saves only the timeout. DeepCopy returns a separate instance with the same timeout.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using Obtanix.DataAccess;

namespace Obtanix.Can
{
    [JsonObject(MemberSerialization.OptIn), Serializable]
    public class CanOpenProtocolProperties : IProtocolProperties
    {
        TimeSpan _timeout;

        /// <summary>
        /// 1.5 seconds (1 s plus 500 ms), which lies inside the valid range.
        /// </summary>
        internal static TimeSpan DefaultTimeOutTime = new TimeSpan(0, 0, 0, 1, 500);
        internal const string Name = "CANopen";

        /// <summary>
        /// Marking the backing field NonSerialized keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event Action PropertyChanged;

        public CanOpenProtocolProperties(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public CanOpenProtocolProperties(CanOpenProtocolProperties otherProtocolProperties)
        {
            // The copy starts without subscribers, so handlers attached to the source do not
            // follow it.
            _timeout = otherProtocolProperties.Timeout;
        }

        /// <summary>
        /// Leaves the timeout at zero, which is invalid, until Json.NET assigns Timeout.
        /// </summary>
        [JsonConstructor]
        public CanOpenProtocolProperties()
        {
        }

        #region IProtocolProperties

        [JsonProperty(PropertyName = "Timeout")]
        public TimeSpan Timeout
        {
            get { return _timeout; }
            set
            {
                if (_timeout != value)
                {
                    _timeout = value;
                    SignalPropertyChanged();
                }
            }
        }

        public bool AreValid
        {
            get { return IsTimeOutWithinRange(_timeout); }
        }

        public bool SupportsMultipleConnections
        {
            get { return false; }
        }

        public bool SupportsLoadingApplication
        {
            get { return false; }
        }

        #endregion

        public bool IsTimeOutWithinRange(TimeSpan timeOut)
        {
            // Both bounds are inclusive: 500 ms and 3 s pass, while 499 ms or 3.001 s fail.
            return (timeOut >= TimeSpan.FromSeconds(0.5) && (timeOut <= TimeSpan.FromSeconds(3)));
        }

        public override string ToString()
        {
            return Name;
        }

        #region Private methods

        void SignalPropertyChanged()
        {
            PropertyChanged?.Invoke();
        }


        #endregion

        public IProtocolProperties DeepCopy()
        {
            return new CanOpenProtocolProperties(this);
        }
    }
}
