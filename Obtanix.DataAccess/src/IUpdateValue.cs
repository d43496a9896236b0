using System;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Anything whose value is read from a device on request: parameters and the value caches
    /// behind them. A read ends with ValueUpdated, whether it succeeded or not.
    /// </summary>
    public partial interface IUpdateValue
    {
        event Action<IUpdateValue> ValueUpdated;

        /// <summary>Subscribes without the immediate call that ValueUpdated may make for a valued parameter.</summary>
        void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated);

        ISession Session { get; }

        DateTime ValueUpdatedTime { get; set; }

        void UpdateValue();

        /// <param name="priority">Lower values are sent before higher ones.</param>
        void UpdateValue(int priority);

        void AbortReadRequest();
    }
}
