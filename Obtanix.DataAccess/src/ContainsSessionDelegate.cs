namespace Obtanix
{
    /// <summary>
    /// Asks a network whether a session for the device identifier already exists. Declared in the
    /// root namespace: the XCP/TCP, CANopen and VxService factories name it without importing a
    /// common namespace besides their own.
    /// </summary>
    public delegate bool ContainsSessionDelegate(string deviceIdentifier);
}
