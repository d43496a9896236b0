/*
 * A WPF user control for editing a list of value mappings in a data grid, with its view model
 * taken from the DataContext. Its handlers block editing of enum mappings. F2 or the edit button
 * opens the selected row's first cell for editing. A text box gets focus and all its text selected
 * when it loads, and the selected row is kept scrolled into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    public partial class MappingsValueSourceDescriptorEditor : UserControl
    {
        public MappingsValueSourceDescriptorEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not a ValueSourceDescriptorEditorViewModel.
        /// </summary>
        private ValueSourceDescriptorEditorViewModel ViewModel => this.DataContext as ValueSourceDescriptorEditorViewModel;

        private void mappingsDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Any edit on a row whose mapping is an EnumValueMapping is cancelled, so these rows
            // stay read-only in the grid.
            if (this.ViewModel.ValueMappings[this._mappingsDataGrid.SelectedIndex] is EnumValueMapping)
            {
                e.Cancel = true;
            }
        }

        private void _editButton_Click(object sender, RoutedEventArgs e)
        {
            this.EditSelectedMappingKey();
        }

        private void _parameterValueTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.Focus();
            // Selecting the whole text means the first keystroke replaces the old value instead of
            // adding to it.
            textBox.SelectAll();
        }

        private void _mappingsDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2 only starts an edit when a row is selected and its mapping allows the key to be
            // edited.
            if (e.Key == Key.F2 && this._mappingsDataGrid.SelectedIndex >= 0 && this.ViewModel.ValueMappings[this._mappingsDataGrid.SelectedIndex].CanEditKey)
            {
                this.EditSelectedMappingKey();
            }
        }

        private void EditSelectedMappingKey()
        {
            // Setting the current cell to the selected row's first column makes BeginEdit open
            // that cell, not whichever cell was current before.
            this._mappingsDataGrid.CurrentCell = new DataGridCellInfo(this._mappingsDataGrid.Items[this._mappingsDataGrid.SelectedIndex], this._mappingsDataGrid.Columns[0]);
            this._mappingsDataGrid.BeginEdit();
        }

        private void _mappingsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (_mappingsDataGrid.SelectedItem != null)
            {
                _mappingsDataGrid.ScrollIntoView(_mappingsDataGrid.SelectedItem);
            }
        }
    }
}
