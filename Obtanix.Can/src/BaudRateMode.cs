namespace Obtanix.Can
{
    /// <summary>
    /// Bit rate of a classic CAN network. AutoDetection listens at each rate until frames are
    /// received without error. 022 Automation's CanBaudRate maps onto these by member name.
    /// </summary>
    public enum BaudRateMode
    {
        AutoDetection,
        Baud_1MBit,
        Baud_800KBit,
        Baud_500KBit,
        Baud_250KBit,
        Baud_125KBit,
        Baud_100KBit,
        Baud_50KBit,
        Baud_20KBit,
        Baud_10KBit
    }
}
