/*
 * Lets the user pick a gradient from a list of swatches, each a Grid whose first child is a Shape
 * carrying the gradient as its Fill. Hovering a swatch previews its fill through CurrentGradient,
 * and leaving it restores the selected one. Choosing a swatch or picking a colour stores the
 * list's selection in SelectedGradient and raises GradientSelected, while the close button raises
 * ValueCommitted. Setting SelectedGradient from outside searches for a swatch of the same type and
 * geometry and selects it with the selection handler detached, so the programmatic selection does
 * not echo back as a user choice.
 */
namespace Obtanix.ToolKitWpf.Controls
{
    using System;
    using System.Windows.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;

    public partial class PresetGradientPicker : UserControl
    {
        /// <summary>
        /// Raised with the new selection, which is null when no swatch is selected.
        /// </summary>
        public event Action<Brush> GradientSelected;
        /// <summary>
        /// Raised only by the CurrentGradient setter, so values written straight to the dependency
        /// property, for example by a binding, do not raise it.
        /// </summary>
        public event Action<Brush> CurrentGradientChanged;
        public event Action ValueCommitted;

        public static DependencyProperty PrimaryColorProperty = DependencyProperty.Register("PrimaryColor", typeof(Color), typeof(PresetGradientPicker), new PropertyMetadata(default(Color)));
        public static DependencyProperty SecondaryColorProperty = DependencyProperty.Register("SecondaryColor", typeof(Color), typeof(PresetGradientPicker), new PropertyMetadata(default(Color)));
        public static DependencyProperty CurrentGradientProperty = DependencyProperty.Register("CurrentGradient", typeof(Brush), typeof(PresetGradientPicker), new PropertyMetadata(new LinearGradientBrush()));

        /// <summary>
        /// Last selection handed out through SelectedGradient; it can differ from the list's
        /// current item until SelectGradient runs again.
        /// </summary>
        private Brush _selectedGradient;

        public PresetGradientPicker()
        {
            // Set before InitializeComponent so bindings without an explicit source resolve
            // against this control's own properties.
            DataContext = this;

            InitializeComponent();

            // Must follow InitializeComponent, which creates _listBox; reads whichever swatch
            // starts selected, possibly none, giving null.
            this._selectedGradient = this.ListBoxSelectedGradient;
        }

        public Color PrimaryColor
        {
            get { return (Color)GetValue(PrimaryColorProperty); }
            set { SetValue(PrimaryColorProperty, value); }
        }

        public Color SecondaryColor
        {
            get { return (Color)GetValue(SecondaryColorProperty); }
            set { SetValue(SecondaryColorProperty, value); }
        }

        public Brush CurrentGradient
        {
            get { return (Brush)GetValue(CurrentGradientProperty); }
            set
            {
                // Null is ignored, so leaving a swatch while nothing is selected keeps the last
                // preview instead of clearing it.
                if (value != null)
                {
                    SetValue(CurrentGradientProperty, value);
                        CurrentGradientChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, when the item is not a Grid, or when its first
        /// child is not a Shape.
        /// </summary>
        private Brush ListBoxSelectedGradient
        {
            get
            {
                Grid grid = this._listBox.SelectedItem as Grid;
                if (grid == null)
                {
                    return null;
                }

                Shape shape = grid.Children[0] as Shape;
                if (shape == null)
                {
                    return null;
                }

                return shape.Fill;
            }
        }

        public Brush SelectedGradient
        {
            get
            {
                return this._selectedGradient;
            }
            set
            {
                this._selectedGradient = value;
                this.SelectMatchingListBoxGradient(value);
            }
        }

        /// <summary>
        /// Every list item is cast to Grid, so the list must hold only Grids. Each matching swatch
        /// is selected in turn, so the last match in list order ends up selected; when none match,
        /// the list selection is left as it was.
        /// </summary>
        private void SelectMatchingListBoxGradient(Brush brush)
        {
            foreach (Grid grid in this._listBox.Items)
            {
                Shape shape = grid.Children[0] as Shape;
                // A null brush matches no swatch.
                if (shape == null || brush == null || shape.Fill.GetType() != brush.GetType())
                {
                    continue;
                }

                if (shape.Fill is LinearGradientBrush)
                {
                    this.SelectLinearGradientBrush(grid, brush);
                }
                else if (shape.Fill is RadialGradientBrush)
                {
                    this.SelectRadialGradientBrush(grid, brush);
                }
                else
                {
                    // Straight media. Sufficient that the type is the same.
                    this.SelectListBoxItem(grid);
                }
            }
        }

        public void InitializeSelectedGradient(Brush brush)
        {
            this.SelectedGradient = brush;
        }

        /// <summary>
        /// Checks end point, start point, then stop offsets; any mismatch leaves the list
        /// untouched.
        /// </summary>
        private void SelectLinearGradientBrush(Grid grid, Brush brush)
        {
            var gridBrush = ((grid.Children[0] as Shape).Fill as LinearGradientBrush);
            var candidateBrush = brush as LinearGradientBrush;

            if (!gridBrush.EndPoint.Equals(candidateBrush.EndPoint))
            {
                return;
            }

            if (!gridBrush.StartPoint.Equals(candidateBrush.StartPoint))
            {
                return;
            }

            if (!this.AreGradientStopsEqual(gridBrush.GradientStops, candidateBrush.GradientStops))
            {
                return;
            }

            this.SelectListBoxItem(grid);
        }

        /// <summary>
        /// Checks centre, origin, both radii, then stop offsets, returning at the first mismatch.
        /// </summary>
        private void SelectRadialGradientBrush(Grid grid, Brush brush)
        {
            var gridBrush = ((grid.Children[0] as Shape).Fill as RadialGradientBrush);
            var candidateBrush = brush as RadialGradientBrush;

            if (!gridBrush.Center.Equals(candidateBrush.Center))
            {
                return;
            }

            if (!gridBrush.GradientOrigin.Equals(candidateBrush.GradientOrigin))
            {
                return;
            }

            if (!gridBrush.RadiusX.Equals(candidateBrush.RadiusX))
            {
                return;
            }

            if (!gridBrush.RadiusY.Equals(candidateBrush.RadiusY))
            {
                return;
            }

            if (!this.AreGradientStopsEqual(gridBrush.GradientStops, candidateBrush.GradientStops))
            {
                return;
            }

            this.SelectListBoxItem(grid);
        }

        /// <summary>
        /// Compares only stop count and offsets, position by position. Colours are ignored, so
        /// stops at 0, 0.5, 1 in red, green and blue equal stops at 0, 0.5, 1 in any other colours,
        /// while the same offsets in another order do not.
        /// </summary>
        private bool AreGradientStopsEqual(GradientStopCollection gradientStopCollection1, GradientStopCollection gradientStopCollection2)
        {
            if (gradientStopCollection1.Count != gradientStopCollection2.Count)
            {
                return false;
            }

            for (int index = 0; index < gradientStopCollection1.Count; ++index)
            {
                if (gradientStopCollection1[index].Offset != gradientStopCollection2[index].Offset)
                {
                    return false;
                }
            }

            return true;
        }

        private void SelectListBoxItem(Grid grid)
        {
            // Detaching the handler keeps the programmatic selection from calling SelectGradient,
            // which would overwrite SelectedGradient and raise GradientSelected.
            this._listBox.SelectionChanged -= ListBoxSelectionChanged;
            this._listBox.SelectedItem = grid;
            this._listBox.SelectionChanged += ListBoxSelectionChanged;
        }

        void GradientSwatch_MouseEnter(object sender, MouseEventArgs e)
        {
            Shape shape = sender as Shape;
            if (shape == null)
            {
                return;
            }

            this.CurrentGradient = shape.Fill;
        }

        /// <summary>
        /// Restores the preview to the stored selection; a null selection leaves the hovered
        /// preview in place because the setter skips null.
        /// </summary>
        void GradientSwatch_MouseLeave(object sender, MouseEventArgs e)
        {
            this.CurrentGradient = this.SelectedGradient;
        }

        void ListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.SelectGradient();
        }

        /// <summary>
        /// Previews the list's selected fill; if nothing is selected the null is ignored and the
        /// preview stays.
        /// </summary>
        void GradientStop_Changed(object sender, EventArgs e)
        {
            this.CurrentGradient = this.ListBoxSelectedGradient;
        }

        /// <summary>
        /// The colour arguments are unused; a colour pick re-reads the selected swatch and raises
        /// GradientSelected again.
        /// </summary>
        private void OnPrimaryColorSelected(Color color, bool isSystemColorSelected)
        {
            this.SelectGradient();
        }

        private void OnSecondaryColorSelected(Color color, bool isSystemColorSelected)
        {
            this.SelectGradient();
        }

        /// <summary>
        /// SelectedGradient's setter runs SelectMatchingListBoxGradient, which reselects the
        /// matching swatch with the handler detached before the event is raised.
        /// </summary>
        private void SelectGradient()
        {
            this.SelectedGradient = this.ListBoxSelectedGradient;
            if (this.GradientSelected != null)
            {
                this.GradientSelected(this.SelectedGradient);
            }
        }

        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ValueCommitted != null)
            {
                this.ValueCommitted();
            }
        }
    }
}
