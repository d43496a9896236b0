namespace Obtanix.Can
{
    /// <summary>
    /// Bit rate of the arbitration phase of a CAN FD network. 022 Automation's ArbitrationBaudRate
    /// maps onto these by member name.
    /// </summary>
    public enum ArbitrationBaudRateMode
    {
        AutoDetection,
        Baud_1MBit,
        Baud_500KBit,
        Baud_250KBit,
        Baud_125KBit
    }
}
