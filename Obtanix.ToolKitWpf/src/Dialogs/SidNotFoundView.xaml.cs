namespace Obtanix.ToolKitWpf.Dialogs
{
    /// <summary>
    /// Asks for the SID file of a device application that was not found (SidNotFoundViewModel);
    /// WpfUserInteraction.PromptForSid closes it as accepted once the file is chosen.
    /// </summary>
    public partial class SidNotFoundView
    {
        public SidNotFoundView()
        {
            InitializeComponent();
        }
    }
}
