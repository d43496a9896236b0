/*
 * Builds the WPF page view and the trend chart, logic manager and data grid controls for a custom
 * tool page. Each control builder first registers a type-description provider for its descriptor,
 * then creates a view and a view model and passes both to InitializeFrameworkElement. The page
 * view model comes from a callback that is invoked each time it is needed, so every build uses
 * whatever page view model the callback returns at that moment. Quick tools, detected through the
 * tool document provider, get a quick-trend chart instead of an embedded one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.Tool
{
   public class CustomToolWpfPresentationFactory : WpfPresentationFactoryBase
   {
      /// <summary>
      /// Callback rather than a stored instance; it is invoked on every build, including twice
      /// within BuildDataGrid.
      /// </summary>
      private readonly Func<PageViewModel> _getPageViewModel;
      /// <summary>
      /// May be null; the trend chart builder then treats the tool as not a quick tool.
      /// </summary>
      private readonly IToolDocumentProvider _toolDocumentProvider;
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="getPageViewModel">Callback to get <see cref="PageViewModel"/>.</param>
      /// <param name="toolDocumentProvider">The document which provides access to tool.</param>
      public CustomToolWpfPresentationFactory(Func<PageViewModel> getPageViewModel,
                                              IToolDocumentProvider toolDocumentProvider
                                              )
         : base(getPageViewModel, toolDocumentProvider)
      {
         _getPageViewModel = getPageViewModel;
         _toolDocumentProvider = toolDocumentProvider;
      }

      /// <summary>
      /// Creates the page view with this factory, so the page can call back into it for its
      /// controls, and binds the current page view model as its DataContext.
      /// </summary>
      public override FrameworkElement BuildPageView(IServiceProvider serviceProvider, IUserInteraction userInteraction)
      {
         var view = new PageView(this, serviceProvider, userInteraction);
         var viewModel = _getPageViewModel();
         view.DataContext = viewModel;

         return view;
      }

      protected override FrameworkElement BuildTrendChart(TrendChartDescriptor trendChartDescriptor,
                                                          ParameterDocumentUserRegistry registry,
                                                          ParameterDocumentUserRegistry.PollingGroupProviderDelegate
                                                             pollingGroupProvider,
                                                          IUserInteraction userInteraction,                                                       
                                                          IServiceProvider serviceProvider
                                                          )
      {
         // Registers the provider on this descriptor instance so TypeDescriptor queries for its
         // properties go through the factory built from the pages view model; this happens before
         // the view model is created.
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider
                                       .GetFactoryFor(_getPageViewModel().PagesViewModel, serviceProvider),
                                    trendChartDescriptor);

         FrameworkElement view;
         TrendChartViewModel viewModel;

         // Old-style descriptors always get an embedded old trend chart; the quick-tool check
         // below applies only to the current chart type.
         if (trendChartDescriptor.IsOldTrendChart)
         {
            view = new OldTrendChartView();
            viewModel = new OldTrendChartViewModel(trendChartDescriptor
                                                   , userInteraction
                                                   , serviceProvider
                                                   , TrendChartViewModel.TrendType.Embedded
                                                   , IsDesigning);
         }
         else
         {
            view = new TrendChartView();
            // False when the provider or its tool document is null. For example, a provider whose
            // ToolDocument has IsQuickTool true gives TrendType.QuickTrend, and a null provider
            // gives TrendType.Embedded.
            bool isQuickTool = _toolDocumentProvider?.ToolDocument != null && _toolDocumentProvider.ToolDocument.IsQuickTool;
            var type = isQuickTool ? TrendChartViewModel.TrendType.QuickTrend : TrendChartViewModel.TrendType.Embedded;
            viewModel = new TrendChartViewModel(trendChartDescriptor
                                                , userInteraction
                                                , serviceProvider
                                                , type
                                                , IsDesigning);
         }

         InitializeFrameworkElement(trendChartDescriptor, viewModel, view, "TrendChart");
         return view;
      }

      protected override FrameworkElement BuildLogicManager(LogicManagerControlDescriptor logicManagerControlDescriptor,
                                                            ParameterDocumentUserRegistry registry,
                                                            ParameterDocumentUserRegistry.PollingGroupProviderDelegate
                                                               pollingGroupProvider,
                                                            IUserInteraction userInteraction,
                                                            IServiceProvider serviceProvider)
      {
         // Same provider registration as for trend charts, applied to the logic manager
         // descriptor.
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider
                                       .GetFactoryFor(_getPageViewModel().PagesViewModel, serviceProvider),
                                    logicManagerControlDescriptor);

         var view = new LogicManagerView();
         var viewModel = new LogicManagerViewModel(logicManagerControlDescriptor
                                                   , registry
                                                   , pollingGroupProvider
                                                   , userInteraction
                                                   , serviceProvider);

         // Background is set before the view is handed to InitializeFrameworkElement along with
         // its view model.
         view.Background = DefaultBackgroundBrush;

         InitializeFrameworkElement(logicManagerControlDescriptor, viewModel, view, "LogicManager");
         return view;
      }

      protected override FrameworkElement BuildDataGrid(DataGridDescriptor dataGridDescriptor,
                                                        ParameterDocumentUserRegistry registry,
                                                        ParameterDocumentUserRegistry.PollingGroupProviderDelegate
                                                           pollingGroupProvider,
                                                        IServiceProvider serviceProvider,
                                                        IUserInteraction userInteraction)
      {
         // Same provider registration, for the data grid descriptor.
         TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider
                                       .GetFactoryFor(_getPageViewModel().PagesViewModel, serviceProvider),
                                    dataGridDescriptor);

         var view = new DataGridView();
         // Unlike the other controls, the data grid view model also receives the pages view model,
         // read again through the callback.
         var viewModel = new DataGridViewModel(dataGridDescriptor
                                               , registry
                                               , _getPageViewModel().PagesViewModel
                                               , pollingGroupProvider
                                               , serviceProvider
                                               , userInteraction);
         InitializeFrameworkElement(dataGridDescriptor, viewModel, view, "DataGrid");
         return view;
      }
   }
}
