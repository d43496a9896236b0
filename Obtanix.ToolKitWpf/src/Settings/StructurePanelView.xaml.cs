/*
 * Code-behind for a panel that shows a structure's fields. Whenever its data context becomes a
 * StructurePanelViewModel, it computes a minimum size from the field count and the data grid and
 * exposes it as bindable dependency properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obtanix.ToolKitWpf.Settings
{
    /// <summary>
    /// Interaction logic for StructurePanelView.xaml
    /// </summary>
    public partial class StructurePanelView : UserControl
    {
        /// <summary>
        /// Registered without metadata, so both properties default to 0.0 until a
        /// StructurePanelViewModel is assigned.
        /// </summary>
        public static readonly DependencyProperty MinimumHeightProperty
            = DependencyProperty.Register("MinimumHeight", typeof(double), typeof(StructurePanelView));

        public static readonly DependencyProperty MinimumWidthProperty
            = DependencyProperty.Register("MinimumWidth", typeof(double), typeof(StructurePanelView));

        public StructurePanelView()
        {
            InitializeComponent();
            this.DataContextChanged += this.StructurePanelView_DataContextChanged;
        }

        public double MinimumHeight
        {
            get
            {
                return (double)GetValue(MinimumHeightProperty);
            }

            set
            {
                SetValue(MinimumHeightProperty, value);
            }
        }

        public double MinimumWidth
        {
            get
            {
                return (double)GetValue(MinimumWidthProperty);
            }

            set
            {
                SetValue(MinimumWidthProperty, value);
            }
        }

        private void StructurePanelView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as StructurePanelViewModel;
            if (viewModel != null)
            {
                // Sized from the descriptor's field count, not from the fields actually shown. For
                // example, 4 descriptors give 4 × 30 + 30 + 5 = 155.
                MinimumHeight = viewModel.Descriptor.FieldParameterDescriptors.Length 
                    * 30    // DataRowHeight
                    + 30    // Column header row
                    + 5;    // Empty pad   
                // Taken once when the data context changes; later width changes of the grid are
                // not copied.
                MinimumWidth = this._structureDataGrid.ActualWidth;
            }
        }
    }
}
