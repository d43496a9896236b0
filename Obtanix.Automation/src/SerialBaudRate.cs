namespace Obtanix.Automation
{
    /// <summary>
    /// Bit rate of a serial network. Mapped by member name onto Obtanix.Servlink.Serial.BaudRateMode.
    /// </summary>
    public enum SerialBaudRate
    {
        AutoDetection,
        Baud_115200,
        Baud_57600,
        Baud_38400,
        Baud_19200,
        Baud_9600
    }
}
