/*
 * Sizes the two grids inside the embedded settings association panel so they grow with the
 * available scroll area. The constructor first pins both grids to a fixed height of 250. The
 * Loaded and SizeChanged handlers then raise only their MaxHeight, based on the scroll viewer's
 * current height, and leave MinHeight at 250.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Wizard
{
    /// <summary>
    /// An incorporated view for Resolving Settings Differences. 
    /// </summary>
    public partial class ResolveSettingsView : UserControl
    {
        private const double GridInitialHeight = 250;

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public ResolveSettingsView()
        {
            this.InitializeComponent();
            // Both events recompute the limit, because ActualHeight is only set once layout has
            // run.
            this.Loaded += this.ResolveSettingsView_Loaded;
            this.SizeChanged += this.ResolveSettingsView_SizeChanged;

            _settingsAssociationPanelView._settingsResolutionGrid.MaxHeight = GridInitialHeight;
            _settingsAssociationPanelView._settingsEditorGrid.MaxHeight = GridInitialHeight;
            _settingsAssociationPanelView._settingsResolutionGrid.MinHeight = GridInitialHeight;
            _settingsAssociationPanelView._settingsEditorGrid.MinHeight = GridInitialHeight;
        }

        #region Member

        private void UpdateInternalGridMaxSize()
        {
            // The limit is half the viewer's height plus 125: a viewer 400 high gives 325, while
            // one 200 high gives 225, which the next line raises back to 250.
            var gridMaxHeight = _resolveSettingsScrollViewer.ActualHeight / 2 + 125;
            var gridHeight = gridMaxHeight > GridInitialHeight ? gridMaxHeight : GridInitialHeight;

            _settingsAssociationPanelView._settingsResolutionGrid.MaxHeight = gridHeight;
            _settingsAssociationPanelView._settingsEditorGrid.MaxHeight = gridHeight;
        }

        #endregion

        #region Event Handler

        private void ResolveSettingsView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateInternalGridMaxSize();
        }

        private void ResolveSettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateInternalGridMaxSize();
        }

        #endregion
    }
}
