using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The bindings between the devices found on a network and the devices a tool was designed for,
    /// kept across sessions (see <see cref="BindingCache"/>).
    /// </summary>
    public interface IBindingCache
    {
        event Action<DeviceBinding> BindingCreated;

        event Action BindingsChanged;

        string GetDesignedDeviceName(ISession session);

        string GetNetworkDeviceId(string toolDeviceName);

        void Add(DeviceBinding binding);

        bool Remove(ISession session);

        DeviceBinding FindBinding(ISession session);

        bool RestoreBindings(ISession[] sessions);

        void Save();
    }
}
