using System.Collections.Generic;
using Obtanix.DataAccess;

namespace Obtanix.ToolKitCore.Tool.Serialization
{
    /// <summary>
    /// A list of device names that several nodes of a tool share; a saved tool keeps it shared
    /// (DeviceNamesListJsonConverter writes it with its hash code and reads one instance per code).
    /// </summary>
    public class DeviceNamesList : List<DeviceName>
    {
    }
}
