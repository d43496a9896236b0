using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Controls;

namespace Obtanix.ToolKitWpf.Tool
{
    ///-----------------------------------------------------------------------------------------
    /// <summary>Defines the <see cref="ArrayGrid" /></summary>
    ///-----------------------------------------------------------------------------------------
    public partial class ArrayGrid : UserControl
    {
        #region Private member variables

        /// <summary>
        /// The label that currently holds the focus marker; selection changes move the marker from
        /// it to the new top-left cell.
        /// </summary>
        private Label _currentLabel;
        /// <summary>
        /// Set on mouse down and cleared on mouse up or focus loss; while set, dragging with the
        /// left button extends the selection from it.
        /// </summary>
        private Label _mouseSelectionAnchorLabel;
        private bool _editStartedByTyping;
        private Border _selectionBorder;
        private Border _selectionHighlightBorder;

        #endregion

        ///--------------------------------------------------------------------------
        /// <summary>Initializes a new instance of the <see cref="ArrayGrid"/> class.</summary>
        ///--------------------------------------------------------------------------
        public ArrayGrid()
        {
            InitializeComponent();

            // Both borders are shared resource instances that are added to and removed from the
            // grid as the selection changes, so each can have only one parent at a time.
            _selectionBorder = Resources["SelectionBorder"] as Border;
            _selectionHighlightBorder = Resources["SelectionHighlightBorder"] as Border;
            // The brush is computed once here, so later changes to the system highlight colour are
            // not picked up.
            _selectionHighlightBorder.Background = SelectedHighlightBrush;

            DataContextChanged += ArrayGridDataContextChanged;
        }

        ///--------------------------------------------------------------------------
        /// <summary>Performs a save operation on the edited parameter.</summary>
        /// <returns>True if the value is valid and has been saved, otherwise false.</returns>
        ///--------------------------------------------------------------------------
        public bool CommitChanges()
        {
            return _movableTextBox.ValidateInput(null);
        }

        ///--------------------------------------------------------------------------
        /// <summary>Sets keyboard focus on and selects the text in the movable text box, 
        ///          if present, otherwise does nothing.</summary>
        ///--------------------------------------------------------------------------
        public void FocusMovableTextBoxAndSelectText()
        {
            _movableTextBox.Focus();
            _movableTextBox.SelectAll();
        }

        private ArrayGridViewModel ArrayGridViewModel
        {
            get
            {
                return DataContext as ArrayGridViewModel;
            }
        }

        private ArrayGridCellViewModel CurrentLabelViewModel
        {
            get
            {
                return _currentLabel?.DataContext as ArrayGridCellViewModel;
            }
        }

        private Brush SelectedHighlightBrush
        {
            get
            {
                // Desaturates the system highlight colour to a third, then keeps it readable:
                // luminance below 0.1 or above 0.95 gets brightness 0.66, and luminance below 0.3
                // is brightened by a factor of 2.9.
                var color = Utility.ColorUtil.ModifySaturation(System.Drawing.SystemColors.Highlight, 0.33333);
                if (Utility.ColorUtil.RGB_to_HSL(color).Luminance < 0.1 ||
                    Utility.ColorUtil.RGB_to_HSL(color).Luminance > 0.95)
                {
                    color = Utility.ColorUtil.SetBrightness(color, 0.66);
                }
                else if (Utility.ColorUtil.RGB_to_HSL(color).Luminance < 0.3)
                {
                    color = Utility.ColorUtil.ModifyBrightness(color, 2.9);
                }

                // Converts from the System.Drawing colour to a WPF brush, keeping alpha.
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        private void ArrayGridDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are detached from the old view model before attaching to the new one, so a
            // replaced model can no longer rebuild or reselect this grid.
            if (e.OldValue != null)
            {
                if (e.OldValue is ArrayGridViewModel arrayGridViewModel)
                {
                    ClearChildren();
                    arrayGridViewModel.LayoutChanged -= ArrayGridViewModel_ArrayGridLayoutChanged;
                    arrayGridViewModel.SelectionCleared -= ArrayGridViewModel_SelectionCleared;
                    arrayGridViewModel.SelectionChanged -= ArrayGridViewModel_SelectionChanged;
                    arrayGridViewModel.PropertyChanged -= ArrayGridViewModel_PropertyChanged;
                }
            }

            if (e.NewValue != null)
            {
                if (e.NewValue is ArrayGridViewModel viewModel)
                {
                    // Events will be broadcast when the view model wants us to change the layout
                    viewModel.LayoutChanged += ArrayGridViewModel_ArrayGridLayoutChanged;
                    viewModel.SelectionCleared += ArrayGridViewModel_SelectionCleared;
                    viewModel.SelectionChanged += ArrayGridViewModel_SelectionChanged;
                    viewModel.PropertyChanged += ArrayGridViewModel_PropertyChanged;

                    // Build the grid of label and static text blocks
                    ArrayGridViewModel_ArrayGridLayoutChanged();
                }
            }
        }

        private void ClearChildren()
        {
            // Selection borders are removed by reference first so they are not left as stray
            // children after the clear below.
            ClearSelection();

            // Clean up the rest of the children
            _rootGrid.Children.Remove(_statusImage);
            // The XAML-declared status image and text box are detached here and re-added by the
            // layout rebuild.
            _rootGrid.Children.Remove(_movableTextBox);

            // Mouse handlers are removed from every label before the clear so discarded labels do
            // not keep routing events here.
            foreach (Label lbl in _rootGrid.Children.OfType<Label>())
            {
                lbl.MouseDown -= ValueLabel_MouseDown;
                lbl.MouseMove -= ValueLabel_MouseMove;
                lbl.MouseUp -= ValueLabel_MouseUp;
                lbl.MouseDoubleClick -= ValueLabel_MouseDoubleClick;
            }
            _rootGrid.Children.Clear();
        }

        private void ClearSelection()
        {
            // Clean up the selection highlight components
            _rootGrid.Children.Remove(_selectionBorder);
            _rootGrid.Children.Remove(_selectionHighlightBorder);
        }

        private int GetColumn(Label label)
        {
            return Grid.GetColumn(label);
        }

        private int GetRow(Label label)
        {
            return Grid.GetRow(label);
        }

        /// <summary>
        /// Throws if no label sits at the given cell, so the row and column must lie inside the
        /// current layout.
        /// </summary>
        private Label GetLabel(int row, int column)
        {
            return _rootGrid.Children
                                .OfType<Label>()
                                .First(lbl => Grid.GetRow(lbl) == row && Grid.GetColumn(lbl) == column);
        }

        /// <summary>
        /// Does nothing when there is no view model or it disallows cell selection; the range is
        /// passed as two corner cells, in either order.
        /// </summary>
        private void SelectCellRange(Label startLabel, Label endLabel)
        {
            if (ArrayGridViewModel == null || !ArrayGridViewModel.CanSelectCells)
            {
                return;
            }

            var startRow = GetRow(startLabel);
            var startColumn = GetColumn(startLabel);
            var endRow = GetRow(endLabel);
            var endColumn = GetColumn(endLabel);

            ArrayGridViewModel.SetSelectedRange(startRow, startColumn, endRow, endColumn);
        }

        private void ArrayGridViewModel_ArrayGridLayoutChanged()
        {
            // Tear down of any previous layouts
            ClearChildren();

            // Re-add the controls declared in XAML
            _rootGrid.Children.Add(_statusImage);
            // These two stay as the last two children; labels are inserted before them below, and
            // the highlight border goes to index 0, so they render above the cells.
            _rootGrid.Children.Add(_movableTextBox);

            // Rebuild UI
            _rootGrid.ColumnDefinitions.Clear();
            _rootGrid.RowDefinitions.Clear();

            // Cell view models are read in row-major order, so CellViewModels must hold at least
            // RowCount times ColumnCount entries. For example 3 rows by 4 columns uses indexes 0
            // to 11.
            for (var col = 0; col < ArrayGridViewModel.ColumnCount; col++)
            {
                _rootGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            var index = 0;
            for (var row = 0; row < ArrayGridViewModel.RowCount; row++)
            {
                _rootGrid.RowDefinitions.Add(new RowDefinition());
                for (var col = 0; col < ArrayGridViewModel.ColumnCount; col++)
                {
                    // Create static label, it will only display text
                    var newLabel = new Label()
                    {
                        BorderThickness = new Thickness()
                        {
                            Left = col > 0 ? 1 : 0,
                            Top = row > 0 ? 1 : 0
                        }
                    };

                    // Placement in the grid
                    newLabel.SetResourceReference(StyleProperty, "ArrayGridCellLabelStyle");
                    newLabel.SetValue(Grid.RowProperty, row);
                    newLabel.SetValue(Grid.ColumnProperty, col);

                    // Mouse events
                    newLabel.MouseDown += ValueLabel_MouseDown;
                    newLabel.MouseMove += ValueLabel_MouseMove;
                    newLabel.MouseDoubleClick += ValueLabel_MouseDoubleClick;
                    newLabel.MouseUp += ValueLabel_MouseUp;

                    // Inserting at Count minus 2 keeps the status image and movable text box at
                    // the end of the child list.
                    _rootGrid.Children.Insert(_rootGrid.Children.Count - 2, newLabel);

                    // Data context
                    newLabel.DataContext = ArrayGridViewModel.CellViewModels[index];

                    // Bind value
                    var valueBinding = new Binding()
                    {
                        Source = newLabel.DataContext,
                        Path = new PropertyPath(nameof(ArrayGridCellViewModel.ParameterValue)),
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        NotifyOnValidationError = true
                    };
                    newLabel.SetBinding(ContentProperty, valueBinding);

                    // Binding color
                    var backgroundBinding = new Binding()
                    {
                        Source = newLabel.DataContext,
                        Path = new PropertyPath(nameof(ArrayGridCellViewModel.Background)),
                        Converter = new Converters.ArrayGridCellBackgroundStateToSolidColorBrushConverter(),
                        ConverterParameter = ArrayGridViewModel,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    // Foreground is bound to the Background state too, so the converter can choose
                    // text colour to suit the cell's shading.
                    var foregroundBinding = new Binding()
                    {
                        Source = newLabel.DataContext,
                        Path = new PropertyPath(nameof(ArrayGridCellViewModel.Background)),
                        Converter = new Converters.ArrayGridCellForegroundColorConverter(),
                        ConverterParameter = ArrayGridViewModel,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    };

                    newLabel.SetBinding(BackgroundProperty, backgroundBinding);
                    newLabel.SetBinding(ForegroundProperty, foregroundBinding);

                    // Names follow the pattern _cellText_row_col, for example _cellText_2_5.
                    newLabel.Name = $"_cellText_{row}_{col}";

                    index++;
                }
            }

            // The status shows over the whole array; the edit box starts on the first cell.
            Grid.SetRowSpan(_statusImage, Math.Max(1, ArrayGridViewModel.RowCount));
            Grid.SetColumnSpan(_statusImage, Math.Max(1, ArrayGridViewModel.ColumnCount));
            Grid.SetRow(_movableTextBox, 0);
            Grid.SetColumn(_movableTextBox, 0);
        }

        /// <summary>
        /// The selection arrives as a top-left cell plus row and column spans; the top-left cell
        /// becomes the current cell.
        /// </summary>
        private void ArrayGridViewModel_SelectionChanged(int startRow, int startColumn, int rowCount, int columnCount)
        {
            if (CurrentLabelViewModel != null)
            {
                CurrentLabelViewModel.HasFocus = false;
            }

            _currentLabel = GetLabel(startRow, startColumn);

            // The edit box sits on the upper left cell of the selection; its value goes to every
            // selected cell.
            Grid.SetRow(_movableTextBox, startRow);
            Grid.SetColumn(_movableTextBox, startColumn);
            // GetLabel throws if the start cell lies outside the layout, so this dereference
            // always has a label.
            CurrentLabelViewModel.HasFocus = true;

            // When the edit control relocates and updates, keep focus in this grid.
            // This control will enable the edit if a subsequent key-down is seen.
            Focus();

            // Borders are removed before being repositioned so neither is added twice to the grid.
            ClearSelection();

            // Overall selection background shade
            if (ArrayGridViewModel.SelectedCellCount > 1)
            {
                // The shade is shown only for multi-cell selections and is inserted at index 0 so
                // it draws behind the labels.
                Grid.SetRow(_selectionHighlightBorder, startRow);
                Grid.SetColumn(_selectionHighlightBorder, startColumn);
                Grid.SetRowSpan(_selectionHighlightBorder, rowCount);
                Grid.SetColumnSpan(_selectionHighlightBorder, columnCount);
                _rootGrid.Children.Insert(0, _selectionHighlightBorder);
            }

            // Overall selection border
            Grid.SetRow(_selectionBorder, startRow);
            Grid.SetColumn(_selectionBorder, startColumn);
            Grid.SetRowSpan(_selectionBorder, rowCount);
            Grid.SetColumnSpan(_selectionBorder, columnCount);
            // The outline is added last so it draws above every cell.
            _rootGrid.Children.Add(_selectionBorder);
        }

        /// <summary>
        /// An edit that starts moves the keyboard to the edit box: with the whole value selected
        /// when it starts from the cell's value (a double click), after the text when it starts
        /// from a key typed on the grid.
        /// </summary>
        private void ArrayGridViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ArrayGridViewModel.IsEditingCell))
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = ArrayGridViewModel;
                if (viewModel == null || !viewModel.IsEditingCell)
                {
                    _editStartedByTyping = false;
                    return;
                }
                _movableTextBox.Focus();
                if (_editStartedByTyping)
                {
                    _movableTextBox.SelectionLength = 0;
                    _movableTextBox.CaretIndex = _movableTextBox.Text?.Length ?? 0;
                }
                else
                {
                    _movableTextBox.SelectAll();
                }
                _editStartedByTyping = false;
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void ArrayGridViewModel_SelectionCleared()
        {
            ClearSelection();
        }

        private void ValueLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ArrayGridViewModel == null)
            {
                return;
            }

            ArrayGridViewModel.RequestStartEditing(null);
        }

        private void ValueLabel_MouseMove(object sender, MouseEventArgs e)
        {
            if (ArrayGridViewModel == null)
            {
                return;
            }

            // Ignores moves over the current cell so the same range is not reselected on every
            // mouse move within it.
            if (e.LeftButton != MouseButtonState.Pressed ||
                !ArrayGridViewModel.CanSelectCells ||
                _currentLabel == e.Source ||
                _mouseSelectionAnchorLabel == null)
            {
                return;
            }

            SelectCellRange(_mouseSelectionAnchorLabel, (Label)e.Source);
        }

        private void ValueLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ArrayGridViewModel == null || !ArrayGridViewModel.CanSelectCells)
            {
                return;
            }

            var row = Grid.GetRow((UIElement)e.Source);
            var column = Grid.GetColumn((UIElement)e.Source);

            // Marked handled before validation so the click does not reach other handlers even
            // when the selection is rejected.
            e.Handled = true;
            // Invalid text in the focused editor blocks the click, keeping the user on the cell
            // being edited.
            if (_movableTextBox.IsFocused && !_movableTextBox.ValidateInput(e))
            {
                // Return without changing the selection if the textbox had errors
                return;
            }

            _mouseSelectionAnchorLabel = GetLabel(row, column);

            // Clicking on an existing highlighted selection with the right mouse button
            // is likely to bring up a context menu. In this case, don't de-select,
            // Just let the context menu appear.
            if (e.ChangedButton == MouseButton.Right && ArrayGridViewModel.IsInSelectedRange(row, column))
            {
                return;
            }

            if (_currentLabel != null)
            {
                // Shift-click extends from the current cell rather than from the anchor just set.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    SelectCellRange(_currentLabel, (Label)e.Source);
                    return;
                }
            }

            SelectCellRange((Label)e.Source, (Label)e.Source);
        }

        private void ValueLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseSelectionAnchorLabel = null;
        }

        private void _movableTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // If validation fails, editing stays active and the selection is kept.
            if (!_movableTextBox.ValidateInput(e) || ArrayGridViewModel == null)
            {
                return;
            }

            ArrayGridViewModel.StopEditing();

            // The selection is cleared only when focus has left the grid itself, not when it
            // returned to the grid after editing.
            if (IsVisible && FocusManager.GetFocusedElement(Window.GetWindow(this)) != this)
            {
                ArrayGridViewModel.ClearSelection();
            }
        }

        ///-----------------------------------------------------------------------------------------
        /// <summary>Raises the <see cref="UIElement.GotFocus" /> event.</summary>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        ///-----------------------------------------------------------------------------------------
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (ArrayGridViewModel == null)
            {
                return;
            }

            // Entering an empty-selection grid selects the top-left cell, so the grid must have at
            // least one cell.
            if (ArrayGridViewModel.SelectedCellCount == 0)
            {
                var topLeftLabel = GetLabel(0, 0);
                SelectCellRange(topLeftLabel, topLeftLabel);
            }

            base.OnGotFocus(e);
        }

        ///-----------------------------------------------------------------------------------------
        /// <summary>Raises the <see cref="UIElement.LostFocus" /> event.</summary>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        ///-----------------------------------------------------------------------------------------
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Clear selection immediately unless cell editing is underway or the movable text box,
            // which decides on the selection itself, lost the focus
            if (ArrayGridViewModel != null && !ArrayGridViewModel.IsEditingCell && e.OriginalSource != _movableTextBox)
            {
                ArrayGridViewModel.ClearSelection();
                _mouseSelectionAnchorLabel = null;
            }

            base.OnLostFocus(e);
        }

        ///-----------------------------------------------------------------------------------------
        /// <summary>This is an override to enable single keystroke input of a value,
        ///          such that the normal mode (non-edit) captures the character and passes
        ///          it to the newly created input control to start off the edit.</summary>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        ///-----------------------------------------------------------------------------------------
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Don't do this if the control key or the Alt key are pressed, or if the viewmodel isn't present.
            // While a cell is edited the keys go to the edit box.
            if (Keyboard.Modifiers != ModifierKeys.None || ArrayGridViewModel == null || ArrayGridViewModel.IsEditingCell
                || string.IsNullOrEmpty(e.Text) || e.Text == "\r" || e.Text == "\t" || e.Text == " ")
            {
                base.OnPreviewTextInput(e);
                return;
            }

            // The typed text is handed to the view model so the new edit begins with that
            // character.
            _editStartedByTyping = true;
            ArrayGridViewModel.RequestStartEditing(e.Text);
            if (ArrayGridViewModel.IsEditingCell)
            {
                e.Handled = true;
            }
            else
            {
                _editStartedByTyping = false;
            }

            base.OnPreviewTextInput(e);
        }
    }
}
