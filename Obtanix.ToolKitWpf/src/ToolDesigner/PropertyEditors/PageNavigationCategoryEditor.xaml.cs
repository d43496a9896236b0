/*
 * Gives the inner page navigation editor a PageNavigationEditorViewModel built from this control's
 * CategoryEditorModel data context. When the context changes, it disposes the previous view model
 * and the old model. On unload it disposes the view model and listens once for Loaded. That
 * handler reruns the context logic, so a reloaded control gets a fresh view model.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for PageNavigationCategoryEditor.xaml
    /// </summary>
    public partial class PageNavigationCategoryEditor : UserControl
    {
        public PageNavigationCategoryEditor()
        {
            this.InitializeComponent();

            DataContextChanged += PageNavigationCategoryEditor_DataContextChanged;
            Unloaded += PageNavigationCategoryEditor_Unloaded;
        }

        private void PageNavigationCategoryEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other context values leave the inner editor's view model unchanged.
            if (e.NewValue is CategoryEditorModel newModel)
            {
                (this._pageNavigationEditor.DataContext as PageNavigationEditorViewModel)?.Dispose();
                this._pageNavigationEditor.DataContext = new PageNavigationEditorViewModel(newModel);
            }

            if (e.OldValue is CategoryEditorModel oldModel)
            {
                // The replaced model is disposed here, so the old data context must not be used
                // afterwards.
                oldModel.Dispose();
            }
        }

        private void PageNavigationCategoryEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            ((PageNavigationEditorViewModel)this._pageNavigationEditor.DataContext).Dispose();
            // Subscribed only after an unload and removed by the handler itself, so it fires once
            // per unload.
            Loaded += PageNavigationCategoryEditor_Loaded;
        }

        private void PageNavigationCategoryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // A load after an unload gives the same data context a new view model in place of the
            // disposed one.
            Loaded -= PageNavigationCategoryEditor_Loaded;
            // The old value is null so the current model, still in use, is not disposed.
            PageNavigationCategoryEditor_DataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, null, this.DataContext));
        }
    }
}
