using Obtanix.ToolKitWpf.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System;
using System.Windows;
using Obtanix.ToolKitWpf.Utility;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for TrendChartPropertiesView.xaml
    /// </summary>
    public partial class TrendChartPropertiesView : CustomWindow, System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrendChartPropertiesView"/> class.
        /// </summary>
        public TrendChartPropertiesView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Gives Windows Forms dialogs a Win32 owner handle for this WPF window.
        /// </summary>
        public IntPtr Handle
        {
            // The handle is zero until the window's native handle exists.
            get { return new System.Windows.Interop.WindowInteropHelper(this).Handle; }

        }
    }
   
    /// <summary>
    /// While this view model is alive, its trend chart descriptor is described by the run-mode
    /// factory instead of its usual provider.
    /// </summary>
    public class TrendChartPropertiesViewModel : Obtanix.ToolKitWpf.ViewModels.PlotPropertiesPanelViewModel
    {
        private TrendChartPropertiesViewTypeDescriptorFactory _trendChartPropertiesViewTypeDescriptorFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrendChartPropertiesViewModel"/> class.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="allowPlotRemoval">If plots can be removed.</param>
        /// <param name="plotViewModels">The plot view models.</param>
        /// <param name="serviceProvider">The services a calculated plot's expression editor works with.</param>
        public TrendChartPropertiesViewModel(Obtanix.ToolKit.Tool.TrendChartDescriptor descriptor,
                                             bool allowPlotRemoval,
                                             ObservableCollection<Obtanix.ToolKitWpf.ViewModels.PlotViewModelBase> plotViewModels,
                                             System.IServiceProvider serviceProvider)
            : base(descriptor, allowPlotRemoval, true, plotViewModels, serviceProvider)
        {
            TrendChartDescriptor = descriptor;

            _trendChartPropertiesViewTypeDescriptorFactory = new TrendChartPropertiesViewTypeDescriptorFactory();
            // The current provider is removed before the factory is added, so the grid sees only
            // the run-mode descriptor for this instance.
            TypeDescriptor.RemoveProvider(TypeDescriptor.GetProvider(TrendChartDescriptor), TrendChartDescriptor);
            TypeDescriptor.AddProvider(_trendChartPropertiesViewTypeDescriptorFactory, TrendChartDescriptor);
        }

        /// <summary>
        /// Gets the trend chart.
        /// </summary>
        /// <value>
        /// The trend chart.
        /// </value>
        public Obtanix.ToolKit.Tool.TrendChartDescriptor TrendChartDescriptor { get; }
        #region ICloseable Members

        public bool AllowClose()
        {
            return true;
        }

        public void ViewClosing()
        {
            // Undoes the swap made in the constructor by putting a service-tool factory back; if
            // this is skipped, the descriptor keeps the run-mode sheet.
            TypeDescriptor.RemoveProvider(_trendChartPropertiesViewTypeDescriptorFactory, TrendChartDescriptor);
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(null), TrendChartDescriptor);
        }

        #endregion
    }
}
