/*
 * Keeps the height of the resolution row in the shared WpfApplicationProperties singleton, saving
 * it on resize once loaded and restoring it when the editor grid becomes visible. Hiding the grid
 * returns the row to auto height.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for SettingsAssociationPanelView.xaml
    /// </summary>
    public partial class SettingsAssociationPanelView : UserControl
    {
        /// <summary>
        /// Stays false until OnLoaded, so size changes from the first layout passes are not saved.
        /// </summary>
        private bool _isLoaded = false;

        public SettingsAssociationPanelView()
        {
            InitializeComponent();
        }

        private SettingsAssociationPanelViewModel ViewModel
        {
            // A DataContext of another type throws InvalidCastException; a null one yields null.
            get { return (SettingsAssociationPanelViewModel) this.DataContext; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
        }

        private void SettingsResolutionPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_isLoaded && e.HeightChanged)
            {
                // Saves only while the editor is shown and a resolution view model exists.
                if (_settingsEditorGrid.IsVisible  && ViewModel?.SettingsResolutionViewModel != null)
                {
                    WpfApplicationProperties.Singleton.SettingsAssociationSplitterPosition = this._resolutionRow.ActualHeight;
                }
            }
        }

        private void SettingsResolutionPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_settingsEditorGrid.IsVisible)
            {
                if (WpfApplicationProperties.Singleton.SettingsAssociationSplitterPosition.HasValue &&
                    ViewModel?.SettingsResolutionViewModel != null)
                {
                    // A stored position that would fill the whole control is halved, e.g. 500 with
                    // ActualHeight 400 becomes 200.
                    if (WpfApplicationProperties.Singleton.SettingsAssociationSplitterPosition >= this.ActualHeight)
                    {
                        WpfApplicationProperties.Singleton.SettingsAssociationSplitterPosition = this.ActualHeight / 2; // Use 50% of vertical height
                    }

                    this._resolutionRow.Height =
                        new GridLength(WpfApplicationProperties.Singleton.SettingsAssociationSplitterPosition.Value);
                    return;
                }

                // With no stored position or no resolution view model, the row takes half the
                // height.
                this._resolutionRow.Height = new GridLength(this.ActualHeight / 2);
            }
            else
            {
                this._resolutionRow.Height = GridLength.Auto;
            }
        }
    }
}
