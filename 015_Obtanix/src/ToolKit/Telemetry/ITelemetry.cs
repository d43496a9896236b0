namespace Obtanix.ToolKit.Telemetry
{
    /// <summary>
    /// Usage events the tool reports; the application hands in the implementation.
    /// </summary>
    public interface ITelemetry
    {
        /// <summary>
        /// An image was taken from one of the installed image libraries.
        /// </summary>
        void UsedImageLibrary();
    }
}
