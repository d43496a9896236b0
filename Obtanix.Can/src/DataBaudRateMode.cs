namespace Obtanix.Can
{
    /// <summary>
    /// Bit rate of the data phase of a CAN FD network. 022 Automation's DataBaudRate maps onto
    /// these by member name.
    /// </summary>
    public enum DataBaudRateMode
    {
        Baud_1MBit,
        Baud_2MBit,
        Baud_4MBit,
        Baud_5MBit,
        Baud_8MBit
    }
}
