/*
 * Code-behind that gives the mappings editor a new value source view model whenever a property
 * model is picked in the list, disposing the previous one first. On unload the current view model
 * is disposed and a one-shot Loaded handler is added, which rebuilds the view model for the
 * current selection on the next load.
 */
namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for ScaleCategoryEditor.xaml
    /// </summary>
    public partial class ScaleCategoryEditor : UserControl
    {
        public ScaleCategoryEditor()
        {
            this.InitializeComponent();
            this.Unloaded += this.ScaleCategoryEditor_Unloaded;
        }

        private void ScaleCategoryEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            PropertyModelValueSourceDescriptorEditorViewModel viewModel = this._mappingsValueSourceDescriptorEditor.DataContext as PropertyModelValueSourceDescriptorEditorViewModel;

            if( viewModel != null )
            {
                viewModel.Dispose();
            }

            // Added only after an unload, so the first load does not run it; the handler removes
            // itself when it runs.
            this.Loaded += this.ScaleCategoryEditor_Loaded;
        }

        private void ScaleCategoryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // A load after an unload gives the selected property model a new view model in place
            // of the disposed one.
            this.Loaded -= this.ScaleCategoryEditor_Loaded;
            // Passes null event args; the handler reads only SelectedItem and returns with nothing
            // done when nothing is selected.
            this._propertyListBox_SelectionChanged(this, null);
        }

        private void _propertyListBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if( this._propertyListBox.SelectedItem == null )
            {
                return;
			}

			if( this._mappingsValueSourceDescriptorEditor.DataContext != null )
			{
				PropertyModelValueSourceDescriptorEditorViewModel dc = this._mappingsValueSourceDescriptorEditor.DataContext as PropertyModelValueSourceDescriptorEditorViewModel;

				if( dc != null )
				{
					dc.Dispose();
				}
			}

			// The selected item is cast to IPropertyModel, and that cast throws if the item is not
			// one.
			this._mappingsValueSourceDescriptorEditor.DataContext = new PropertyModelValueSourceDescriptorEditorViewModel( (ActiproSoftware.Windows.Controls.Grids.PropertyData.IPropertyModel)this._propertyListBox.SelectedItem );
		}
	}
}
