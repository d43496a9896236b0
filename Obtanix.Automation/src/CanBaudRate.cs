namespace Obtanix.Automation
{
    /// <summary>
    /// Bit rate of a CAN network. Mapped by member name onto Obtanix.Can.BaudRateMode.
    /// </summary>
    public enum CanBaudRate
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
