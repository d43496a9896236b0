/*
 * Code-behind for a trend chart control whose DataContext is a TrendChartViewModel. It keeps the
 * toolbar-minimized state in step with a shared application setting in both directions. It passes
 * on plot legend selection changes as SelectedNodesChanged, with the selected plots as nodes. It
 * also shows a left or right scroll button when the toolbar does not fit its grid. Subscriptions
 * are made in the constructor or when the DataContext changes, and Dispose removes them and
 * disposes the chart view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.ViewModels;
using SciChart.Charting.Model.ChartSeries;
using System.Windows.Controls.Primitives;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.Controls;
using Cursors = System.Windows.Input.Cursors;
using SciChart.Core.Extensions;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using UserControl = System.Windows.Controls.UserControl;

namespace Obtanix.ToolKitWpf.Tool
{
    /// <summary>
    /// Interaction logic for TrendChartView.xaml
    /// </summary>
    public partial class TrendChartView : UserControl, IDisposable, IRunModeSelectable
    {
        /// <summary>
        /// Both scroll button visibilities start Collapsed and are switched by
        /// CheckForToolbarScroll and the two scroll handlers.
        /// </summary>
        public static readonly DependencyProperty LeftScrollButtonVisibilityProperty = DependencyProperty.Register(
            "LeftScrollButtonVisibility", typeof(Visibility), typeof(TrendChartView), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty RightScrollButtonVisibilityProperty = DependencyProperty.Register(
            "RightScrollButtonVisibility", typeof(Visibility), typeof(TrendChartView), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Every change is written back to the shared setting by OnIsToolBarMinimizedChanged.
        /// </summary>
        public static readonly DependencyProperty IsToolBarMinimizedProperty = DependencyProperty.Register(
            "IsToolBarMinimized", typeof(bool), typeof(TrendChartView), new PropertyMetadata(false, OnIsToolBarMinimizedChanged));

        public static readonly DependencyProperty ShowToolbarProperty = DependencyProperty.Register(
            "ShowToolbar", typeof(bool), typeof(TrendChartView), new PropertyMetadata(true));

        #region Public Events
        /// <summary>
        /// Raised with the result of GetSelectedNodes whenever the legend's selected plots change.
        /// </summary>
        public event Action<IEnumerable<Node>> SelectedNodesChanged;
        #endregion

        #region Constructor

        public TrendChartView()
        {
            InitializeComponent();

            // The setting is read before subscribing. The callback fires only if the value differs
            // from the default false, and it then writes the same value back.
            IsToolBarMinimized = WpfApplicationProperties.Singleton.IsTrendingToolBarMinimized;

            ApplicationProperties.Singleton.PropertyChanged += AppProperties_PropertyChanged;
            // The legend selection subscription is made only through this handler, when a view
            // model becomes the DataContext.
            DataContextChanged += TrendChartView_DataContextChanged;

        }

        #endregion

        public Visibility LeftScrollButtonVisibility
        {
            get { return (Visibility)GetValue(LeftScrollButtonVisibilityProperty); }
            set { SetValue(LeftScrollButtonVisibilityProperty, value); }
        }

        public Visibility RightScrollButtonVisibility
        {
            get { return (Visibility)GetValue(RightScrollButtonVisibilityProperty); }
            set { SetValue(RightScrollButtonVisibilityProperty, value); }
        }

        public bool IsToolBarMinimized
        {
            get { return (bool) GetValue(IsToolBarMinimizedProperty); }
            set { SetValue(IsToolBarMinimizedProperty, value); }
        }

        private static void OnIsToolBarMinimizedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // If this raises the PropertyChanged subscribed in the constructor,
            // AppProperties_PropertyChanged assigns the same value back. An unchanged dependency
            // property value fires no callback, so the exchange stops there.
            WpfApplicationProperties.Singleton.IsTrendingToolBarMinimized = (bool) e.NewValue;
        }
        
        public bool ShowToolbar
        {
            get { return (bool) GetValue(ShowToolbarProperty); }
            set { SetValue(ShowToolbarProperty, value); }
        }
        #region Public Methods

        public void Dispose()
        {
            ApplicationProperties.Singleton.PropertyChanged -= AppProperties_PropertyChanged;
            // Only the current view model's legend is detached here. Legends of earlier
            // DataContexts were already detached in TrendChartView_DataContextChanged.
            var plotLegendViewModel = TrendChartViewModel?.PlotLegendViewModel;
            if (plotLegendViewModel != null)
            {
                plotLegendViewModel.SelectedPlotsChanged -= PlotLegendViewModel_SelectedPlotsChanged;
            }
            DataContextChanged -= TrendChartView_DataContextChanged;
            _chartView.Dispose();
        }
         
        
        /// <summary>
        /// Returns the selected node from the recent mouse button event
        /// </summary>
        public IEnumerable<Node> GetSelectedNodes(MouseButtonEventArgs e)
        {
            // A press over the chart area returns the single node held in Tag instead of the
            // legend selection. The event args are not read.
            if (_chartView.IsMouseOver)
            {
                return new Node[] { (Node)Tag };
            }
            return GetSelectedNodes();
        }

        /// <summary>
        /// Returns a list of selected nodes
        /// </summary>
        public IEnumerable<Node> GetSelectedNodes()
        {
            // Returns an empty list when there is no view model or legend. Otherwise it returns
            // one node per selected plot, in the legend's order.
            List<Node> selectedNodes = new List<Node>();
            var plotLegendViewModel = TrendChartViewModel?.PlotLegendViewModel;
            if (plotLegendViewModel == null)
            {
                return selectedNodes;
            }
            foreach (PlotViewModelBase plotVm in plotLegendViewModel.PlotViewModels)
            {
                if(plotVm.IsSelected)
                {
                    selectedNodes.Add((Node)plotVm.Plot);
                }
            }
            return selectedNodes;
        }

        #endregion

        #region Private Properties

        private TrendChartViewModel TrendChartViewModel
        {
            // A null DataContext yields null, which the callers handle with the null-conditional
            // operator.
            get { return (TrendChartViewModel)DataContext; }
        }

        #endregion

        #region Event Handling

        private void _tearOffImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The new window is placed 15 units left of and 10 units above the cursor.
            var offset = new Point(15, 10);
            var mousePosition = this.PointToScreen(Mouse.GetPosition(this));
            var presentationSource = PresentationSource.FromVisual(this);
            // The screen position is in device pixels, and M11 and M22 are the horizontal and
            // vertical scale factors. At 150% scaling M11 is 1.5 and dpi is 144, so screen X 900
            // becomes 900 * 96 / 144 = 600, then 585 after the offset.
            var dpi = 96 * presentationSource.CompositionTarget.TransformToDevice.M11;
            var dpiy = 96 * presentationSource.CompositionTarget.TransformToDevice.M22;
            TrendChartViewModel?.OpenInWindow((mousePosition.X * 96 / dpi) - offset.X, (mousePosition.Y * 96 / dpiy) - offset.Y);
        }

        private void AppProperties_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the toolbar-minimized setting is mirrored; other property names are ignored.
            if (e.PropertyName.Equals(WpfApplicationProperties.IsTrendingToolBarMinimizedName))
            {
                IsToolBarMinimized = WpfApplicationProperties.Singleton.IsTrendingToolBarMinimized;
            }
        }

        private void TrendChartView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler detaches from the old legend before attaching to the new one. This way,
            // after a view model swap the view no longer raises SelectedNodesChanged for a legend
            // it has stopped showing.
            var oldViewModel = e.OldValue as TrendChartViewModel;
            if (oldViewModel != null && oldViewModel.PlotLegendViewModel != null)
            {
                oldViewModel.PlotLegendViewModel.SelectedPlotsChanged -= PlotLegendViewModel_SelectedPlotsChanged;
            }
            var plotLegendViewModel = TrendChartViewModel?.PlotLegendViewModel;
            if (plotLegendViewModel != null)
            {
                plotLegendViewModel.SelectedPlotsChanged += PlotLegendViewModel_SelectedPlotsChanged;
            }
        }

        /// <summary>
        /// Back to the chart's default scales and ranges.
        /// </summary>
        private void RestoreDefaultsButtonClick(object sender, RoutedEventArgs e)
        {
            var zoomRibbonViewModel = TrendChartViewModel?.ZoomRibbonViewModel;
            // Nothing happens when the zoom ribbon reports there is nothing to restore.
            if (zoomRibbonViewModel != null && zoomRibbonViewModel.CanRestoreDefaults())
            {
                zoomRibbonViewModel.RestoreDefaults();
            }
        }

        /// <summary>
        /// Deletes the configuration chosen in the configurations box.
        /// </summary>
        private void DeleteConfigurationClick(object sender, RoutedEventArgs e)
        {
            var viewModel = TrendChartViewModel;
            // Falls back to the view model's current configuration when nothing is selected in the
            // combo box.
            var configuration = _configurationsComboBox.SelectedItem ?? viewModel?.CurrentConfiguration;
            if (viewModel != null && configuration != null && viewModel.CanDeleteConfig(configuration))
            {
                viewModel.DeleteConfig(configuration);
            }
        }

        private void PlotLegendViewModel_SelectedPlotsChanged()
        {
            if (SelectedNodesChanged != null)
            {
                SelectedNodesChanged(GetSelectedNodes());
            }
        }

        private void ToolBarSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every resize re-checks whether the toolbar fits and updates the scroll buttons.
            CheckForToolbarScroll();
        }
        
        /// <summary>
        /// Determine if the toolbar is clipped and display the appropriate scroll button
        /// </summary>
        private void CheckForToolbarScroll()
        {
            // When clipped, the button shown points toward the hidden side. A left-aligned toolbar
            // overflows on the right, so only the right button shows, and the reverse holds for
            // right alignment.
            if (IsToolBarClipped())
            {
                /// Toolbar is clipped, determine which way the toolbar is aligned
                RightScrollButtonVisibility = _toolBar.HorizontalAlignment == System.Windows.HorizontalAlignment.Left ? Visibility.Visible : Visibility.Collapsed;
                LeftScrollButtonVisibility = _toolBar.HorizontalAlignment == System.Windows.HorizontalAlignment.Right ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                /// Toolbar is not clipped
                RightScrollButtonVisibility = Visibility.Collapsed;
                LeftScrollButtonVisibility = Visibility.Collapsed;
                // Once everything fits, the toolbar is reset to left alignment, so a later clip
                // starts with the right button shown.
                _toolBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
        }

        
        private bool IsToolBarClipped()
        {
            // The allowed width is the sum of the toolbar column and both scroll button columns.
            // The allowed rectangle starts at the smaller of the left button column width and the
            // toolbar's left edge. With columns 200, 20 and 20 wide and a toolbar starting at 20
            // that is 250 wide, the allowed span is 20 to 260. The toolbar reaches 270, so it
            // counts as clipped.
            double width = _toolbarGrid.ColumnDefinitions[Grid.GetColumn(_toolBar)].ActualWidth +
                           _toolbarGrid.ColumnDefinitions[Grid.GetColumn(_rightScrollButton)].ActualWidth +
                           _toolbarGrid.ColumnDefinitions[Grid.GetColumn(_leftScrollButton)].ActualWidth;
            Rect bounds = _toolBar.GetBoundsRelativeTo(_toolbarGrid).Value;
            /// this is for the situation right after tool bar is minimized.
            var x = Math.Min(_toolbarGrid.ColumnDefinitions[Grid.GetColumn(_leftScrollButton)].ActualWidth,
                bounds.Left);
            var parentBounds = new Rect(x, 0, width, _toolbarGrid.RowDefinitions[Grid.GetRow(_toolBar)].ActualHeight);

            return !parentBounds.Contains(bounds);
        }

        
        private void LeftScroll_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Aligning the toolbar left brings its left end into view, after which only the right
            // button is needed.
            RightScrollButtonVisibility = Visibility.Visible;
            LeftScrollButtonVisibility = Visibility.Collapsed;
            _toolBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

        }

        private void RightScroll_MouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // Aligning right brings the right end into view, so only the left button remains.
            LeftScrollButtonVisibility = Visibility.Visible;
            RightScrollButtonVisibility = Visibility.Collapsed;
            _toolBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
        }

        private void ToolBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown tunnels, so pending legend edits are committed before the toolbar's
            // controls handle the press.
            _plotsLegend.CommitPlotLegendEditOperations();
        }

        #endregion        
    }
}
