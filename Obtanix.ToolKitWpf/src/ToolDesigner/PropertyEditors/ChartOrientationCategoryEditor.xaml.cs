/*
 * Hosts a chart orientation editor and keeps its data context set to a view model built from the
 * category editor model this control receives as its own data context. When the data context
 * becomes a category editor model, the editor's previous view model is disposed and a new one is
 * built from it. Unloading disposes the view model and trades the Unloaded handler for a Loaded
 * handler, so a later load rebuilds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Interaction logic for ChartOrientationCategoryEditor.xaml
    /// </summary>
    public partial class ChartOrientationCategoryEditor : UserControl
    {
        public ChartOrientationCategoryEditor()
        {
            InitializeComponent();

            // Create new view model on data context attach
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ChartOrientationCategoryEditor_DataContextChanged);

            this.Unloaded += (new RoutedEventHandler(ChartOrientationCategoryEditor_Unloaded));
        }

        private void ChartOrientationCategoryEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is CategoryEditorModel)
            {
                (_chartOrientationEditor.DataContext as ChartOrientationEditorViewModel)?.Dispose();
                // Disposing the old view model first stops it listening to its chart descriptor
                // before the replacement subscribes.
                _chartOrientationEditor.DataContext = new ChartOrientationEditorViewModel(e.NewValue as CategoryEditorModel);
            }

            // The old category model is disposed whether or not the new value is a category model.
            if (e.OldValue is CategoryEditorModel)
            {
                (e.OldValue as CategoryEditorModel).Dispose();
            }
        }

        private void ChartOrientationCategoryEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= (new RoutedEventHandler(ChartOrientationCategoryEditor_Unloaded));
            ((IDisposable)_chartOrientationEditor.DataContext).Dispose();
            // Unloaded and Loaded handlers alternate, so each load is paired with one unload.
            this.Loaded += (new RoutedEventHandler(ChartOrientationCategoryEditor_Loaded));
        }

        private void ChartOrientationCategoryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // A load after an unload, with the same data context, gets a new view model in place of
            // the disposed one, and its unload disposes that again.
            this.Loaded -= (new RoutedEventHandler(ChartOrientationCategoryEditor_Loaded));
            this.Unloaded += (new RoutedEventHandler(ChartOrientationCategoryEditor_Unloaded));
            // A null old value keeps the current category model from being disposed, since the
            // handler only replaces the view model.
            ChartOrientationCategoryEditor_DataContextChanged(this, new DependencyPropertyChangedEventArgs(DataContextProperty, null, this.DataContext));
        }
    }
}
