/*
 * Builds the WPF views for a quick-tool page, extending the base presentation factory's control
 * builders. The page itself is a grid with a drag-and-drop target and a hint text that shows while
 * the page is empty. Most control builders follow one pattern: register a type-descriptor provider
 * for the descriptor, build the view (themselves or through the base class), and record a
 * RunModeSelectionAdorner for the view in the inherited _runModeSelectionAdorners collection.
 * Every adorner shares one selection service, taken from the QuickToolService at construction. The
 * two lookup tables are also given minimum sizes, themed, and wrapped in a scroll viewer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Interfaces;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EventStatusControl;

namespace Obtanix.ToolKitWpf.Tool
{
   public class QuickToolWpfPresentationFactory : WpfPresentationFactoryBase
   {
      /// <summary>
      /// The factory is invoked each time a page view model is needed, rather than caching one
      /// instance.
      /// </summary>
      private readonly Func<PageViewModel> _getPageViewModel;
      private readonly IToolDocumentProvider _toolDocumentProvider;
      private readonly IRunModeSelectionService _selectionService;

      public QuickToolWpfPresentationFactory(Func<PageViewModel> getPageViewModel, IToolDocumentProvider toolDocumentProvider, IServiceProvider serviceProvider)
         : base(getPageViewModel, toolDocumentProvider)
      {
         _getPageViewModel = getPageViewModel;
         _toolDocumentProvider = toolDocumentProvider;
         // The service provider must supply a QuickToolService; otherwise the cast yields null and
         // the next line throws a NullReferenceException.
         var quickToolService = serviceProvider.GetService(typeof(QuickToolService)) as QuickToolService;
         _selectionService = quickToolService.SelectionService;
      }

      public override FrameworkElement BuildPageView(IServiceProvider serviceProvider,
         IUserInteraction userInteraction)
      {
         GridPageView gridPageView = new GridPageView(this, serviceProvider, userInteraction);
         // A resource reference, unlike a plain value, follows later changes to the
         // BackgroundBrush resource.
         gridPageView.SetResourceReference(Control.BackgroundProperty, "BackgroundBrush");

         var dropTextBlock = new TextBlock()
         {
            Text = "Drag and drop parameters here.",
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
         };
         dropTextBlock.SetResourceReference(FrameworkElement.StyleProperty, "MetroTextBlockStyle");
         Grid.SetRow(dropTextBlock, 0);
         Grid.SetColumn(dropTextBlock, 0);
         // A negative Z-index keeps the hint text behind any controls placed in the same grid
         // cell.
         Panel.SetZIndex(dropTextBlock, -1);

         gridPageView.Children.Add(dropTextBlock);

         var viewModel = _getPageViewModel.Invoke();

         var isPageEmptyBinding = new Binding("IsPageEmpty");
         isPageEmptyBinding.Source = viewModel;
         isPageEmptyBinding.Converter = new BooleanToVisibilityConverter();
         // The hint is visible only while the view model's IsPageEmpty is true; false collapses
         // it.
         dropTextBlock.SetBinding(UIElement.VisibilityProperty, isPageEmptyBinding);

         gridPageView.DataContext = viewModel;
         // Parameters dragged from the parameter tree are dropped on the page.
         GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(gridPageView, true);
         // The page view model is used as the drop handler, so it receives the parameters dropped
         // on the grid.
         GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(gridPageView, viewModel as GongSolutions.Wpf.DragDrop.IDropTarget);
         return gridPageView;
      }

      protected override FrameworkElement BuildTrendChart(TrendChartDescriptor trendChartDescriptor,
         ParameterDocumentUserRegistry registry,
         ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IUserInteraction userInteraction, IServiceProvider serviceProvider)
      {
         // The descriptor provider comes from the current pages view model and is attached to this
         // descriptor instance before the view and view model are created.
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel.Invoke().PagesViewModel, serviceProvider),
            trendChartDescriptor);

         var view = new TrendChartView();

         // A quick-tool document gets a QuickTrend chart; any other document gets an Embedded one.
         var viewModel = new TrendChartViewModel(trendChartDescriptor, userInteraction, serviceProvider, _toolDocumentProvider.ToolDocument.IsQuickTool
             ? TrendChartViewModel.TrendType.QuickTrend
             : TrendChartViewModel.TrendType.Embedded, IsDesigning, _getPageViewModel.Invoke().PagesViewModel);
         InitializeFrameworkElement(trendChartDescriptor, viewModel, view, "TrendChart");

         // The adorner is stored against the view, so run-mode selection can later be looked up
         // for this control.
         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, trendChartDescriptor, _selectionService));
         return view;
      }

      protected override FrameworkElement BuildLogicManager(LogicManagerControlDescriptor logicManagerControlDescriptor,
         ParameterDocumentUserRegistry registry,
         ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IUserInteraction userInteraction, IServiceProvider serviceProvider)
      {
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel.Invoke().PagesViewModel, serviceProvider),
            logicManagerControlDescriptor);

         var view = new LogicManagerEditor();
         var viewModel = new LogicManagerEditorViewModel(logicManagerControlDescriptor, registry
             , pollingGroupProvider, userInteraction, serviceProvider);
         // The string passed here differs from the other builders, which use their control's own
         // name.
         InitializeFrameworkElement(logicManagerControlDescriptor, viewModel, view, "QuickToolLogicManagerEditor");

         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, logicManagerControlDescriptor, _selectionService));

         return view;
      }

      protected override FrameworkElement BuildDataGrid(DataGridDescriptor dataGridDescriptor,
         ParameterDocumentUserRegistry registry,
         ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IServiceProvider serviceProvider, IUserInteraction userInteraction)
      {
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel.Invoke().PagesViewModel, serviceProvider),
            dataGridDescriptor);

         var view = new DataGridView();
         // The trailing true is a constructor flag specific to the quick-tool data grid view
         // model.
         var viewModel = new DataGridViewModel(dataGridDescriptor, registry, _getPageViewModel.Invoke().PagesViewModel,
             pollingGroupProvider, serviceProvider, userInteraction, true);
         InitializeFrameworkElement(dataGridDescriptor, viewModel, view, "DataGrid");

         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, dataGridDescriptor, _selectionService));

         return view;
      }

      protected override FrameworkElement BuildEventStatus(EventStatusControlDescriptor eventStatusDescriptor, 
         ParameterDocumentUserRegistry registry, 
         ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, 
         IUserInteraction userInteraction, 
         IServiceProvider serviceProvider)
      {
         // The base class builds the event status control unchanged; this override only adds the
         // run-mode adorner.
         var descriptorView = base.BuildEventStatus(eventStatusDescriptor, registry, pollingGroupProvider, userInteraction, serviceProvider);
         _runModeSelectionAdorners.Add(descriptorView, new RunModeSelectionAdorner(descriptorView, eventStatusDescriptor, _selectionService));
         return descriptorView;
      }

      protected override FrameworkElement BuildLookupTable2D(LookupTable2DDescriptor lookupTable2DDescriptor,
         ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IUserInteraction userInteraction, IServiceProvider serviceProvider)
      {
         // The result is cast to LookupTable2DView and then dereferenced, so the base builder must
         // return that type.
         var view = base.BuildLookupTable2D(lookupTable2DDescriptor, registry, pollingGroupProvider,
            userInteraction, serviceProvider) as LookupTable2DView;

         // The local background is cleared, then replaced by a live reference to the theme's
         // BackgroundBrush.
         view.Background = null;
         view.SetResourceReference(Control.BackgroundProperty, "BackgroundBrush");
         // Each row takes 30 pixels, plus 35 for the header and margin; 4 rows give 4 × 30 + 30 +
         // 5 = 155.
         view.MinHeight = lookupTable2DDescriptor.Rows * 30 + 30 + 5;
         ((LookupTable2DViewModel) view.DataContext).IsMetroStyle = true;

         // The adorner targets the table view, not the scroll viewer that wraps it and is the
         // value returned.
         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, lookupTable2DDescriptor, _selectionService));

         // Auto scroll bars appear only when the table's minimum size exceeds the space available.
         var scrollViewer = new ScrollViewerView()
         {
            Content = view,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Name = "ScrollViewerView"
         };
         scrollViewer.SetResourceReference(FrameworkElement.StyleProperty, "ScrollViewerStyle");

         return scrollViewer;
      }

      protected override FrameworkElement BuildLookupTable2DChart(LookupTable2DChartDescriptor lookupTable2DChartDescriptor,
         ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IUserInteraction userInteraction, IServiceProvider serviceProvider)
      {
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel.Invoke().PagesViewModel, serviceProvider),
            lookupTable2DChartDescriptor);

         // The chart's OutputScale is also registered, before the base class builds the view.
         AddSubTypeDescriptorProvider(lookupTable2DChartDescriptor, lookupTable2DChartDescriptor.OutputScale, serviceProvider);

         FrameworkElement view = base.BuildLookupTable2DChart(lookupTable2DChartDescriptor, registry, pollingGroupProvider,
            userInteraction, serviceProvider);

         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, lookupTable2DChartDescriptor, _selectionService));
         return view;
      }

      protected override FrameworkElement BuildLookupTable3D(LookupTable3DDescriptor lookupTable3DDescriptor,
         ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider,
         IUserInteraction userInteraction, IServiceProvider serviceProvider)
      {
         var view = base.BuildLookupTable3D(lookupTable3DDescriptor, registry, pollingGroupProvider,
            userInteraction, serviceProvider) as LookupTable3DView;

         // With 6 columns and 4 rows, the minimum size is 6 × 55 + 75 = 405 wide by 4 × 30 + 30 +
         // 40 + 25 = 215 high.
         view.MinWidth = lookupTable3DDescriptor.Columns * 55 + 75;
         view.MinHeight = lookupTable3DDescriptor.Rows * 30 + 30 + 40 + 25;
         view.Background = null;
         view.SetResourceReference(Control.BackgroundProperty, "BackgroundBrush");
         ((LookupTable3DViewModel) view.DataContext).IsMetroStyle = true;

         // As with the 2D table, the adorner is attached to the inner view, not the returned
         // scroll viewer.
         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, lookupTable3DDescriptor, _selectionService));

         var scrollViewer = new ScrollViewerView()
         {
            Content = view,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Name = "ScrollViewerView"
         };
         scrollViewer.SetResourceReference(FrameworkElement.StyleProperty, "ScrollViewerStyle");

         return scrollViewer;
      }

      protected override FrameworkElement BuildLookupTable3DChart(LookupTable3DChartDescriptor lookupTable3DChartDescriptor,
         ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, 
         IUserInteraction userInteraction, IServiceProvider serviceProvider)
      {
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel.Invoke().PagesViewModel, serviceProvider), lookupTable3DChartDescriptor);

         // The 3D chart's OutputScale is registered in the same order as the 2D chart's: after the
         // chart descriptor and before the base build.
         AddSubTypeDescriptorProvider(lookupTable3DChartDescriptor, lookupTable3DChartDescriptor.OutputScale, serviceProvider);

         FrameworkElement view = base.BuildLookupTable3DChart(lookupTable3DChartDescriptor, registry, pollingGroupProvider, userInteraction, serviceProvider);
         _runModeSelectionAdorners.Add(view, new RunModeSelectionAdorner(view, lookupTable3DChartDescriptor, _selectionService));
         return view;
      }
   }
}
