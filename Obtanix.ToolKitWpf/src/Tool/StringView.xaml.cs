namespace Obtanix.ToolKitWpf.Tool
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using Obtanix.ToolKit.Fonts;
    using Obtanix.ToolKit.Tool;

    /// <summary>
    /// Interaction logic for StringView.xaml
    /// </summary>
    public partial class StringView : UserControl, IParameterGroupRowView, IValuePositioner
    {
        /// <summary>
        /// Fires when we want the left edge of the value component to change. This event is fundamentally used to get all of the components aligned to one another.
        /// There is always the possibility of a new label not even being a long or longer value then what our current widest *value* is, so an extra pass maybe needed
        /// to align everything.
        /// </summary>
        public event Action? ValueAlignmentRequested;

        public StringView()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.StringView_DataContextChanged;
        }

        private ToolKit.Tool.StringViewModel? StringViewModel => this.DataContext as ToolKit.Tool.StringViewModel;

        public int ValueComponentLeftEdge
        {
            set
            {
                // When auto-size is off, the layout reverts to a label sized to its content and a
                // value that fills the rest of the row.
                if (this.StringViewModel is null || !this.StringViewModel.AutoSizeValue)
                {
                    this._rootGrid.ColumnDefinitions[0].Width = GridLength.Auto;
                    this._valueGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    int leftEdge = Math.Max(0, value);
                    // A negative requested edge is clamped to zero. The value column then gets
                    // narrower by the same amount, as handled below.
                    this._rootGrid.ColumnDefinitions[0].Width = new System.Windows.GridLength(leftEdge);
                    double adjustment = this.ValueWidth + this._valueGrid.Margin.Left + this._valueGrid.Margin.Right;

                    // Note that if our location changes is a negative way then we have fewer [screen] pixels to work with for the right edge, and we need to adjust the value component.
                    if (value < 0)
                    {
                        // With a 120 px value and an edge of -30, the value column becomes 90 px.
                        // The width never drops below 0.
                        adjustment = Math.Max(0, adjustment += value); // if this number is negative it will shrink the component
                    }

                    // Set the value width plus the value grid's margins as the value grid column's width.
                    this._valueGrid.ColumnDefinitions[0].Width = new GridLength(adjustment);
                }
            }
        }

        // Returns our preferred left edge for the value component.
        public int PreferredValueComponentLeftEdge
        {
            get
            {
                if (this.StringViewModel is null || !this.StringViewModel.AutoSizeValue)
                {
                    // int.MaxValue means no preference, so a caller taking the minimum over all
                    // rows ignores this row.
                    return int.MaxValue;
                }

                double width = Math.Round(this.ValueWidth + this._valueGrid.Margin.Right + this._valueGrid.Margin.Left);
                // The value box is kept right-aligned. A 300 px row with an 80 px value and 5 px
                // margins on each side gives an edge of 300 - 90 - 10 = 200.
                return (int)Math.Ceiling((this.ActualWidth - width - this._valueGrid.Margin.Right - this._valueGrid.Margin.Left));
            }
        }

        public void ClearSizeLocationBindings()
        {
            BindingOperations.ClearBinding(this, WidthProperty);
            BindingOperations.ClearBinding(this, HeightProperty);
            BindingOperations.ClearBinding(this, Canvas.TopProperty);
            BindingOperations.ClearBinding(this, Canvas.LeftProperty);
        }

        /// <summary>
        /// Well this works a lot better then a Binding and a converter
        /// </summary>
        public double ValueWidth
        {
            get
            {
                string longestValue = new string('N', this.StringViewModel!.MaxCharacterCount);
                Typeface typeFace = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                FormattedText formattedText = new FormattedText(
                    longestValue,
                    CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    typeFace,
                    SerializableFontSize.DefaultFontSizeDIP(this.StringViewModel!.LayoutVersion),
                    SystemColors.ControlTextBrush,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);

                return formattedText.Width;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.StringViewModel!.AutoSizeValue)
            {
                this.ValueAlignmentRequested?.Invoke();
            }
        }

        private void StringView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged npcOld)
            {
                npcOld.PropertyChanged -= this.VmPropertyChanged;
            }

            if (e.NewValue is INotifyPropertyChanged npcNew)
            {
                // Unsubscribing first keeps the handler from being attached twice when the same
                // object becomes the data context again.
                npcNew.PropertyChanged -= this.VmPropertyChanged;
                npcNew.PropertyChanged += this.VmPropertyChanged;
            }
        }

        private void VmPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ToolKit.Tool.StringViewModel.AutoSizeValue))
            {
                this.ValueAlignmentRequested?.Invoke();
            }
        }
    }
}
