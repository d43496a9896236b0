namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Makes the view of a settings view model (an editor window, a table editor dialog), owned
    /// by the given window. The application hands it in as a service.
    /// </summary>
    public interface ISettingsViewFactory
    {
        object GetView(object viewModel, object owner);
    }
}
