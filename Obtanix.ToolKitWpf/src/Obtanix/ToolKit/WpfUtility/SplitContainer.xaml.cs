/*
 * User control that lays two panels out in a three-cell grid with a draggable GridSplitter in the
 * middle cell, top to bottom when Orientation is Vertical and side by side otherwise. Changing
 * Panel1, Panel2 or Orientation clears the grid children, resets the third cell's size and re-adds
 * the panels and the splitter. PanelsSize carries the two outer cells' sizes as GridLength strings
 * in both directions: setting it resizes the cells, and each Panel1 size change writes the current
 * sizes back. The code expects _grid to have at least three rows and three columns.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// Interaction logic for SplitContainer.xaml
    /// </summary>
    public partial class SplitContainer : System.Windows.Controls.UserControl
    {
        #region FIELDS
        /// <summary>
        /// Created once in the constructor and styled by AddSplitter on each rebuild for the
        /// current orientation.
        /// </summary>
        private System.Windows.Controls.GridSplitter _splitter;
        /// <summary>
        /// True only while Panel1_SizeChanged writes PanelsSize, so the change callback does not
        /// apply the sizes it has just read back to the grid.
        /// </summary>
        private bool _sizeChangedWithSplitter;
        #endregion FIELDS

        #region PROPERTIES
        /// <summary>
        /// First entry sizes cell 0 and second cell 2 along the orientation; for example { "200",
        /// "*" } gives a 200-pixel first panel and a one-star second one.
        /// </summary>
        public string[] PanelsSize
        {
            get { return (string[])GetValue(PanelsSizeProperty); }
            set { SetValue(PanelsSizeProperty, value); }
        }

        public System.Windows.FrameworkElement Panel1
        {
            get { return (System.Windows.FrameworkElement)GetValue(Panel1Property); }
            set { SetValue(Panel1Property, value); }
        }

        public System.Windows.FrameworkElement Panel2
        {
            get { return (System.Windows.FrameworkElement)GetValue(Panel2Property); }
            set { SetValue(Panel2Property, value); }
        }

        public SplitContainerOrientation Orientation
        {
            get { return (SplitContainerOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Any Orientation other than Vertical is laid out horizontally.
        /// </summary>
        private bool IsVertical
        {
            get
            {
                return Orientation == SplitContainerOrientation.Vertical;
            }
        }
        #endregion PROPERTIES

        #region PROPERTIES CHANGES HANDLERS/SETTERS
        /// <summary>
        /// Panel2's own minimums, recorded when it initializes, so SizeCells can zero the one that
        /// does not apply to the current orientation and restore it after an orientation change.
        /// </summary>
        private double _panel2MinHeight;
        private double _panel2MinWidth;
        #region PanelsSize
        private static void PanelsSizePropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var container = d as SplitContainer;

            if (!container._sizeChangedWithSplitter)
            {
                SetInitialPanelsSize(container);
            }
        }

        /// <summary>
        /// Needs at least two entries, since indices 0 and 1 are read; a string the
        /// GridLengthConverter rejects makes ConvertFromString throw.
        /// </summary>
        private static void SetInitialPanelsSize(SplitContainer container)
        {
            if (container.PanelsSize != null)
            {
                var converter = new System.Windows.GridLengthConverter();
                if (container.IsVertical)
                {
                    // Vertical: rows 0 and 2 hold the panels and row 1 the splitter; horizontal
                    // uses columns the same way.
                    container._grid.RowDefinitions[0].Height = (System.Windows.GridLength)converter.ConvertFromString(container.PanelsSize[0]);
                    container._grid.RowDefinitions[2].Height = (System.Windows.GridLength)converter.ConvertFromString(container.PanelsSize[1]);
                }
                else
                {
                    container._grid.ColumnDefinitions[0].Width = (System.Windows.GridLength)converter.ConvertFromString(container.PanelsSize[0]);
                    container._grid.ColumnDefinitions[2].Width = (System.Windows.GridLength)converter.ConvertFromString(container.PanelsSize[1]);
                }
            }
        }
        #endregion PanelsSize

        #region Panel1
        /// <summary>
        /// Moves the SizeChanged subscription from the old panel to the new one, so only the
        /// current Panel1 reports sizes, and then rebuilds the layout.
        /// </summary>
        private static void Panel1Changed(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue as System.Windows.FrameworkElement;
            var newValue = e.NewValue as System.Windows.FrameworkElement;

            if(oldValue != null)
            {
                oldValue.SizeChanged -= (d as SplitContainer).Panel1_SizeChanged;
            }
            if(newValue != null)
            {
                newValue.SizeChanged += (d as SplitContainer).Panel1_SizeChanged;
            }

            (d as SplitContainer).SetOrientedLayout();
        }
        
        /// <summary>
        /// Runs whenever the first panel resizes, whether by dragging the splitter or not.
        /// GridLength.ToString gives text the converter can read back, e.g. "200" for a 200-pixel
        /// row or "*" for one star.
        /// </summary>
        private void Panel1_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The flag brackets the assignment so the change callback it triggers skips
            // SetInitialPanelsSize.
            _sizeChangedWithSplitter = true;
            PanelsSize = new string[] { (IsVertical? _grid.RowDefinitions[0].Height : _grid.ColumnDefinitions[0].Width).ToString(), (IsVertical ? _grid.RowDefinitions[2].Height : _grid.ColumnDefinitions[2].Width).ToString() };
            _sizeChangedWithSplitter = false;
        }
        #endregion Panel1

        #region Panel2
        private static void Panel2Changed(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var container = d as SplitContainer;

            // Initialized is used so Panel2's minimums are captured once it has initialized; a
            // panel that is already initialized when assigned does not raise Initialized again, so
            // the recorded minimums keep their previous values, zero at first.
            if(e.OldValue != null)
            {
                (e.OldValue as System.Windows.FrameworkElement).Initialized -= container.Panel2_Initialized;
            }

            if(e.NewValue != null)
            {
                (e.NewValue as System.Windows.FrameworkElement).Initialized += container.Panel2_Initialized;
            }

            container.SetOrientedLayout();
        }

        private void Panel2_Initialized(object sender, System.EventArgs e)
        {
            // Records the panel's minimums and then resizes the cells, which applies them by
            // orientation.
            _panel2MinHeight = Panel2.MinHeight;
            _panel2MinWidth = Panel2.MinWidth;
            SizeCells();
        }
        #endregion Panel2

        #region Layout
        private static void LayoutChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (d as SplitContainer).SetOrientedLayout();
        }

        /// <summary>
        /// Children are re-added in the order Panel1, Panel2, splitter, so the splitter is added
        /// last. SizeCells resets cell 2 here, so the second PanelsSize entry is not applied again
        /// after a rebuild.
        /// </summary>
        private void SetOrientedLayout()
        {
            _grid.Children.Clear();
            SizeCells();

            if(Panel1 != null)
            {
                AddPanel1();
            }
            if(Panel2 != null)
            {
                AddPanel2();
            }

            AddSplitter();
        }

        /// <summary>
        /// Gives cell 2 one star along the split and zero stars across it. For example, Vertical
        /// sets row 2 to 1* and column 2 to 0*, so the unused third column takes no space; only
        /// Panel2's MinHeight is kept and its MinWidth becomes 0.
        /// </summary>
        private void SizeCells()
        {
            if(Panel2 != null)
            {
                Panel2.MinHeight = IsVertical ? _panel2MinHeight : 0;
                Panel2.MinWidth = IsVertical ? 0 : _panel2MinWidth;
            }

            _grid.RowDefinitions[2].Height = IsVertical ? new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
            _grid.ColumnDefinitions[2].Width = IsVertical ? new System.Windows.GridLength(0, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
        }

        /// <summary>
        /// No row or column is set, so Panel1 sits in the cell its Grid attached properties name,
        /// row 0 and column 0 by default.
        /// </summary>
        private void AddPanel1()
        {
            Panel1.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            Panel1.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            _grid.Children.Add(Panel1);
        }

        private void AddPanel2()
        {
            Panel2.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            Panel2.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            // Vertical puts Panel2 in row 2, column 0; horizontal puts it in row 0, column 2.
            System.Windows.Controls.Grid.SetRow(Panel2, IsVertical ? 2 : 0);
            System.Windows.Controls.Grid.SetColumn(Panel2, IsVertical ? 0 : 2);

            _grid.Children.Add(Panel2);
        }

        private void AddSplitter()
        {
            // 3 pixels thick across the split and auto-sized (NaN) along it.
            if (IsVertical)
            {
                _splitter.Height = 3;
                _splitter.Width = double.NaN;
            }
            else
            {
                _splitter.Width = 3;
                _splitter.Height = double.NaN;
            }

            _splitter.VerticalAlignment = IsVertical ? System.Windows.VerticalAlignment.Center : System.Windows.VerticalAlignment.Stretch;
            _splitter.HorizontalAlignment = IsVertical ? System.Windows.HorizontalAlignment.Stretch : System.Windows.HorizontalAlignment.Center;
            // The 5-pixel margins pad the splitter on both sides of its thickness within the
            // middle cell.
            _splitter.Margin = IsVertical ? new System.Windows.Thickness(0, 5, 0, 5) : new System.Windows.Thickness(5, 0, 5, 0);

            System.Windows.Controls.Grid.SetRow(_splitter, IsVertical? 1 : 0);
            System.Windows.Controls.Grid.SetColumn(_splitter, IsVertical ? 0 : 1);
            // Spanning all three cells in the other direction lets the splitter run the full
            // length of the control.
            System.Windows.Controls.Grid.SetRowSpan(_splitter, IsVertical ? 1 : 3);
            System.Windows.Controls.Grid.SetColumnSpan(_splitter, IsVertical ? 3 : 1);

            _grid.Children.Add(_splitter);
        }
        #endregion Layout
        #endregion PROPERTIES CHANGES HANDLERS/SETTERS

        #region DEPENDENCY PROPERTIES
        public static readonly System.Windows.DependencyProperty PanelsSizeProperty = System.Windows.DependencyProperty.Register("PanelsSize", typeof(string[]), typeof(SplitContainer), new System.Windows.PropertyMetadata(PanelsSizePropertyChanged));
        public static readonly System.Windows.DependencyProperty Panel1Property = System.Windows.DependencyProperty.Register("Panel1", typeof(System.Windows.FrameworkElement), typeof(SplitContainer), new System.Windows.PropertyMetadata(Panel1Changed));
        public static readonly System.Windows.DependencyProperty Panel2Property = System.Windows.DependencyProperty.Register("Panel2", typeof(System.Windows.FrameworkElement), typeof(SplitContainer), new System.Windows.PropertyMetadata(Panel2Changed));
        public static readonly System.Windows.DependencyProperty OrientationProperty = System.Windows.DependencyProperty.Register("Orientation", typeof(SplitContainerOrientation), typeof(SplitContainer), new System.Windows.PropertyMetadata(LayoutChanged));
        #endregion DEPENDENCY PROPERTIES

        /// <summary>
        /// Initializes a new instance of the SplitContainer class.
        /// </summary>
        public SplitContainer()
        {
            this.InitializeComponent();

            // Reused on every rebuild, because SetOrientedLayout clears it with the other children
            // and adds it back each time.
            _splitter = new System.Windows.Controls.GridSplitter();
            _splitter.Background = System.Windows.SystemColors.ControlDarkBrush;
        }
    }
}
