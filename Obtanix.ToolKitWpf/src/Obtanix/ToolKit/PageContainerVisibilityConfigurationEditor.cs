/*
 * Property-grid editor that edits a page container's visibility configuration through a dialog.
 * Its button command takes the grid's property model, fetches the designer view model and the
 * selection stack from the page container's service provider, and shows the dialog. It writes the
 * result back to the property only when the dialog returns true. Any exception on the way is
 * caught and shown through ShowErrorMessage.
 */
namespace Obtanix.ToolKit
{
    public class PageContainerVisibilityConfigurationEditor : Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors.DialogPropertyEditor
    {
        public PageContainerVisibilityConfigurationEditor()
        {
            this.InitializeDialog();
            base.Behavior = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.ExtendedStringPropertyEditorBehavior.DropDownEditDisabled;
        }

        private void InitializeDialog()
        {
            base.ButtonCommand = new ActiproSoftware.Windows.Input.DelegateCommand<object>((p) =>
            {
                try
                {
                    var propertyModel = (ActiproSoftware.Windows.Controls.Grids.PropertyData.IPropertyModel)p;
                    // Merged models are skipped because Target is cast to a single IPageContainer
                    // below, so such clicks do nothing.
                    if ((propertyModel != null) && !(propertyModel is ActiproSoftware.Windows.Controls.Grids.PropertyData.MergedPropertyModel))
                    {
                        var pageContainer = (Obtanix.ToolKit.Tool.IPageContainer)propertyModel.Target;
                        // The page container must implement IServiceProvider; a failed cast or a
                        // missing service throws here and is reported by the catch.
                        var designerViewModel = (Obtanix.ToolKitWpf.ToolDesigner.DesignToolsViewModel)((Obtanix.ToolKit.Design.DesignToolsView)((System.IServiceProvider)pageContainer).GetService(typeof(Obtanix.ToolKit.Design.DesignToolsView))).DataContext;

                        var viewModel = new PageContainerVisibilityConfigurationEditorViewModel((((System.IServiceProvider)pageContainer).GetService(typeof(Obtanix.ToolKitWpf.ToolDesigner.ToolKitSelectionService)) as Obtanix.ToolKitWpf.ToolDesigner.ToolKitSelectionService).GetSelectionStack(pageContainer), pageContainer);
                        if (designerViewModel.UserInteraction.ShowDialog(viewModel))
                        {
                            // This can store null when no parameter was selected in the dialog.
                            propertyModel.Value = viewModel.PagesVisibilityConfiguration;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    this.ShowErrorMessage(ex);
                }
            });
        }
    }
}
