using System;

namespace Obtanix.Automation
{
    /// <summary>
    /// A result read from a device: when it was taken and, if it could not be read, why (empty
    /// when the read succeeded).
    /// </summary>
    public interface IValue
    {
        DateTime TimeStamp { get; }

        string ErrorMessage { get; }
    }
}
