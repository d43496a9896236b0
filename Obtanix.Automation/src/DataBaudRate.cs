namespace Obtanix.Automation
{
    /// <summary>
    /// Bit rate of the data phase of a CAN FD network. Mapped by member name onto
    /// Obtanix.Can.DataBaudRateMode.
    /// </summary>
    public enum DataBaudRate
    {
        Baud_1MBit,
        Baud_2MBit,
        Baud_4MBit,
        Baud_5MBit,
        Baud_8MBit
    }
}
