/*
 * An enumeration row view whose value column width follows the widest item text. When the combo
 * box's binding target updates, _comboBox_TargetUpdated measures every item to set
 * _desiredValueWidth, requests realignment, and gives _valueSizer only the widest element. The
 * IValuePositioner members use that width, raised to a legacy minimum for version-0 row layouts.
 * Dispose clears the size and location bindings and drops all ValueAlignmentRequested subscribers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;

namespace Obtanix.ToolKitWpf.Tool
{
    public partial class EnumerationViewControl : UserControl, IParameterGroupRowView, IValuePositioner, IDisposable
    {
        /// <summary>
        /// Minimum value width for view models with LayoutVersion 0 in row layout.
        /// </summary>
        private const int LegacyDefaultValueWidth = 91;
        private const int EmptyComboBoxWidth = 30;

        /// <summary>
        /// Stays 0 until the first target update. It is reset and measured again on each update.
        /// </summary>
        private double _desiredValueWidth;

        #region Constructor

        public EnumerationViewControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Interface

        public event Action ValueAlignmentRequested;

        public void Dispose()
        {
            ClearSizeLocationBindings();
            ValueAlignmentRequested = null;
        }

        #endregion

        #region IValuePositioner Support

        public int ValueComponentLeftEdge
        {
            set
            {
                // A negative edge clamps the leading column at 0 and takes the overshoot from the
                // value width. For example, a desired width of 120 with -30 gives 90. In legacy
                // read-only rows a desired width of 60 is first raised to 91.
                int gridValue = Math.Max(0, value);
                _rootGrid.ColumnDefinitions[0].Width = new GridLength(gridValue);

                var valueWidth = _desiredValueWidth;
                EnumerationViewViewModel viewModel = this.DataContext as EnumerationViewViewModel;
                if ((viewModel is not null) && (viewModel.LayoutVersion == 0) && viewModel.IsRowLayout && (viewModel.ReadOnly))
                {
                    valueWidth = Math.Max(LegacyDefaultValueWidth, valueWidth);
                }
                if (value < 0)
                {
                    valueWidth = Math.Max(0, valueWidth += value);
                }
                _valueGrid.ColumnDefinitions[0].Width = new GridLength(valueWidth);
            }
        }

        public int PreferredValueComponentLeftEdge
        {
            get
            {
                // new value at least wide enough to fit the value
                var valueWidth = _desiredValueWidth + _unitsTextBlock.ActualWidth + _unitsTextBlock.Margin.Left;
                EnumerationViewViewModel viewModel = this.DataContext as EnumerationViewViewModel;
                // Unlike the setter, this check does not depend on ReadOnly.
                if ((viewModel is not null) && (viewModel.LayoutVersion == 0) && viewModel.IsRowLayout)
                {
                    valueWidth = Math.Max(LegacyDefaultValueWidth, valueWidth);
                }

                // For example, ActualWidth 400, desired 100, units width 20, units margin 4 and
                // zero grid margins give 276.
                return (int)Math.Ceiling(this.ActualWidth - 
                                         valueWidth - 
                                         _valueGrid.Margin.Right - 
                                         _valueGrid.Margin.Left);
            }
        }

        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }

        #endregion

        #region Event Handlers

        private void OnUnitSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ValueAlignmentRequested?.Invoke();
        }

        private void _comboBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // The width is reset first, so a shorter item list narrows the column. With no items
            // the result is only the 30 allowance.
            _desiredValueWidth = 0;
            TextBlock stringItemMeasurer = new TextBlock();
            Size desiredValueSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            
            foreach (object item in _comboBox.Items)
            {
                stringItemMeasurer.Text = item.ToString();
                // Infinite space lets the TextBlock report the full unwrapped width of each item.
                stringItemMeasurer.Measure(desiredValueSize);
                _desiredValueWidth = Math.Max(_desiredValueWidth, stringItemMeasurer.DesiredSize.Width);
            }

            // account for margin and combo-box arrow
            _desiredValueWidth += EmptyComboBoxWidth;

            ValueAlignmentRequested?.Invoke();

            SetValueSizerWidth();
        }

        #endregion

        /// <summary>
        /// Gives _valueSizer only the widest element so it sizes to that one. A null or empty
        /// source is passed through unchanged. Any exception, such as an InvalidCastException
        /// raised during Count() when items are not LocalizedEnumeration.Element, also falls back
        /// to the whole source.
        /// </summary>
        private void SetValueSizerWidth()
        {
            try
            {
                if (_comboBox.ItemsSource is null)
                {
                    _valueSizer.ItemsSource = _comboBox.ItemsSource;
                    return;
                }

                var typedItemSource = _comboBox.ItemsSource.Cast<Localize.LocalizedEnumeration.Element>();
                if ((typedItemSource is null) || (typedItemSource.Count() == 0))
                {
                    _valueSizer.ItemsSource = _comboBox.ItemsSource;
                    return;
                }

                // OrderByDescending is stable, so among equally wide elements the first one in
                // source order wins.
                Localize.LocalizedEnumeration.Element widestElement = typedItemSource.OrderByDescending(e => GetTextDisplayWidth(e.ToString())).FirstOrDefault();

                if (widestElement is not null)
                {
                    _valueSizer.ItemsSource = new System.Collections.Generic.List<Localize.LocalizedEnumeration.Element> { widestElement };
                }
            }
            catch
            {
                _valueSizer.ItemsSource = _comboBox.ItemsSource;
            }
        }

        /// <summary>
        /// Measures text with the combo box's own font, flow direction and DPI, so the result
        /// matches the rendered width. Null or empty text gives 0.
        /// </summary>
        private double GetTextDisplayWidth(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

            FormattedText formattedText = new (
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                _comboBox.FlowDirection,
                new Typeface(_comboBox.FontFamily, _comboBox.FontStyle, _comboBox.FontWeight, _comboBox.FontStretch),
                _comboBox.FontSize,
                _comboBox.Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            return formattedText.Width;
        }
    }
}
