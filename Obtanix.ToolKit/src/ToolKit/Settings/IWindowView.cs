namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// A window the settings views open for a view model: shown beside the caller, or as a
    /// dialog that returns how it was closed.
    /// </summary>
    public interface IWindowView
    {
        void Show();

        bool? ShowDialog();
    }
}
