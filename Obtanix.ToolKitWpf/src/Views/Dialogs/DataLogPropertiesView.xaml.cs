/*
 * Code-behind for the data log properties window: it keeps the column layout, renames a data log
 * source in place and adds plots on double click. On load the two columns are sized from a stored
 * width fraction, 0.3 if none is stored, and later width changes write the fraction back only
 * after loading has set _isLoaded. A rename makes the source name combo box editable and hooks
 * Enter on its inner text box. Enter or lost focus commits the rename and restores the
 * non-editable state. Closing the window disposes the parameter selector.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors;
using Obtanix.ToolKitWpf.ViewModels;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Views.Dialogs
{
    public partial class DataLogPropertiesView
    {
        /// <summary>
        /// This is the combo box's inner text box while a rename is in progress, and null
        /// otherwise.
        /// </summary>
        private TextBox _comboTextBoxChild;
        /// <summary>
        /// The source is captured when the rename starts, and the commit applies the typed name to
        /// this source, not to whatever is selected at that moment.
        /// </summary>
        private Obtanix.ToolKit.ToolOptions.DataLogSource _renamingSource;
        /// <summary>
        /// This flag stops the size handler from overwriting the stored fraction during the layout
        /// passes before load.
        /// </summary>
        bool _isLoaded = false;

        public DataLogPropertiesView ()
        {
            InitializeComponent ();
        }

        private void DataLogPropertiesViewLoaded(object sender, RoutedEventArgs e)
        {
            if (!WpfApplicationProperties.Singleton.DataLogPlotsSplitterPercentagePosition.HasValue)
            {
                WpfApplicationProperties.Singleton.DataLogPlotsSplitterPercentagePosition = .3;
            }

            // Star widths share the space in proportion: with 0.3 stored, the columns get 0.3* and
            // 0.7*, which is 30% and 70% of the width they share.
            _availableParametersColumn.Width = new GridLength(WpfApplicationProperties.Singleton.DataLogPlotsSplitterPercentagePosition.Value, GridUnitType.Star);
            _plotPropertiesPanelColumn.Width = new GridLength(1 - WpfApplicationProperties.Singleton.DataLogPlotsSplitterPercentagePosition.Value, GridUnitType.Star);
            _isLoaded = true;
        }

        #region Data Log Source Name ComboBox

        /// <summary>
        /// After a user has edited text inside editable ComboBox they need to commit the
        /// updated text to apply the change. This means they need to hit the Enter key in the 
        /// Combobox
        /// </summary>
        void CommitDataLogSourceName()
        {
            // The text typed names the source being renamed, unless it is empty or names another
            // source; that source stays selected.
            if (_comboTextBoxChild != null && _renamingSource != null && DataContext is DataLogPropertiesViewModel viewModel)
            {
                var newName = _comboTextBoxChild.Text?.Trim();
                // The source being renamed is excluded from the duplicate check, so typing its
                // current name again passes.
                if (!string.IsNullOrEmpty(newName) && !viewModel.Sources.Any(source => source != _renamingSource && source.SourceName == newName))
                {
                    _renamingSource.SourceName = newName;
                }
                viewModel.SelectedSource = _renamingSource;
            }
            // This cleanup also runs on any lost focus when no rename is in progress, so every
            // step must tolerate null fields.
            _renamingSource = null;

            if(_comboTextBoxChild != null)
            {
                _comboTextBoxChild.PreviewKeyDown -= new KeyEventHandler(ComboTextBoxChild_PreviewKeyDown);
                _comboTextBoxChild = null;
            }

            // The combo box goes back to plain selection, and typing is used for text search
            // again.
            _sourceNameComboBox.IsEditable = false;
            _sourceNameComboBox.IsTextSearchEnabled = true;
            _renameButton.IsEnabled = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _dataLogParameterSelector.Dispose();
        }

        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            if(_sourceNameComboBox.IsDropDownOpen)
            {
                return;
            }

            _renamingSource = (DataContext as DataLogPropertiesViewModel)?.SelectedSource;
            if (_renamingSource == null)
            {
                return;
            }
            _sourceNameComboBox.IsEditable = true;
            _sourceNameComboBox.IsTextSearchEnabled = false;

            // ApplyTemplate builds the editable template now, so FindName can return its text box
            // right after IsEditable is set.
            _sourceNameComboBox.ApplyTemplate();
            _comboTextBoxChild = _sourceNameComboBox.Template.FindName("PART_EditableTextBox", _sourceNameComboBox) as TextBox;
            // If the text box isn't found, no Enter hook is added and the rename button stays
            // enabled; a later commit then leaves the name unchanged.
            if (_comboTextBoxChild != null)
            {
                _comboTextBoxChild.SelectAll();
                _comboTextBoxChild.Focus();
                _comboTextBoxChild.PreviewKeyDown += new KeyEventHandler(ComboTextBoxChild_PreviewKeyDown);
                _renameButton.IsEnabled = false;
            }
        }

        private void ComboTextBoxChild_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return && _sourceNameComboBox.IsEditable)
            {
                CommitDataLogSourceName();
                // Marking Enter as handled keeps it from reaching the combo box after the commit.
                e.Handled = true;
            }
        }

        private void _sourceNameComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitDataLogSourceName();
        }
        #endregion

        /// <summary>
        /// A double click on a parameter of the list adds its plot.
        /// </summary>
        private void ParameterListDoubleClicked(object sender, RoutedEventArgs e)
        {
            if (DataContext is DataLogPropertiesViewModel viewModel && viewModel.DataLogParameterSelectorViewModel.CanAddSelectedParameter())
            {
                viewModel.DataLogParameterSelectorViewModel.AddSelectedParameter();
            }
        }

        private void _dataLogParameterSelector_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height-only changes are ignored, and so is any layout pass before load has finished.
            if (!_isLoaded || !e.WidthChanged)
            {
                return;
            }

            WpfApplicationProperties.Singleton.DataLogPlotsSplitterPercentagePosition = GetAvialableParametersColumnPercentageOfWidth();
        }

        private double GetAvialableParametersColumnPercentageOfWidth()
        {
            // The splitter width is left out: in a 1000-wide grid with a 10-wide splitter and a
            // 297-wide left column, 297 / 990 = 0.3, the same fraction that load applies.
            return _availableParametersColumn.ActualWidth / (_plotPropertiesRootGrid.ActualWidth - _splitter.ActualWidth);
        }
    }
}
