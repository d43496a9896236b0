using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Ribbon;
using Obtanix.ToolKitWpf.Commands;
using Obtanix.ToolKitWpf.ViewModels.Ribbon;

namespace Obtanix.ToolKitWpf.Ribbon
{
    /// <summary>
    ///     Interaction logic for SettingsRibbonTab.xaml
    /// </summary>
    public partial class SettingsRibbonTab : RibbonTab
    {
        // setup the dependency properties so we can bind our UI items to a bunch of item sources

        public static readonly DependencyProperty NewSettingsMenuItemsProperty = DependencyProperty.Register(
            "NewSettingsMenuItems", typeof(ObservableCollection<CommandListItemSource>),
            typeof(SettingsRibbonTab));

        public SettingsRibbonTab()
        {
            InitializeComponent();

            // Each instance builds its own collection here rather than in the property metadata,
            // where one default collection would be shared by every tab. Assigning after
            // InitializeComponent replaces any value the XAML set.
            NewSettingsMenuItems = new ObservableCollection<CommandListItemSource>
            {
                new CommandListItemSource(SettingsFileCommandsAdapter.CreateSettingsFromSidDefaults,
                    "Create from Defaults", "Ctrl+C",
                    "Create a new settings file from the default settings in a SID file.", "NewXAML"),
                new CommandListItemSource(SettingsFileCommandsAdapter.CreateSettingsFromExisting,
                    "Create from Existing", "Ctrl+E",
                    "Create a new settings file from existing settings files.", "PartialSettingsXAML")
            };
        }

        /// <summary>
        ///     Possible new document commands for combining various settings files into a new file.
        /// </summary>
        public ObservableCollection<CommandListItemSource> NewSettingsMenuItems
        {
            // WPF bindings and XAML call GetValue and SetValue directly and skip this wrapper, so
            // extra logic added here would not always run.
            get => (ObservableCollection<CommandListItemSource>) GetValue(NewSettingsMenuItemsProperty);
            set => SetValue(NewSettingsMenuItemsProperty, value);
        }
    }
}
