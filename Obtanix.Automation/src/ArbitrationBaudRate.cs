namespace Obtanix.Automation
{
    /// <summary>
    /// Bit rate of the arbitration phase of a CAN FD network. Mapped by member name onto
    /// Obtanix.Can.ArbitrationBaudRateMode.
    /// </summary>
    public enum ArbitrationBaudRate
    {
        AutoDetection,
        Baud_1MBit,
        Baud_500KBit,
        Baud_250KBit,
        Baud_125KBit
    }
}
