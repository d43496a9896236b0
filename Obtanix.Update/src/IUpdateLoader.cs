namespace Obtanix.Update
{
    /// <summary>Loads an update into a device; built by an IUpdateFactory once the device is ready for it.</summary>
    public interface IUpdateLoader
    {
    }
}
