/*
 * Builds the WPF view of each tool-page control from its descriptor. BuildFrameworkElement tries
 * two switches in turn. The first sends chart, logic manager, data grid, event status and
 * lookup-table descriptors to their own builder methods, which subclasses supply or override. The
 * second first registers a property-grid type descriptor provider for the descriptor, then creates
 * the matching view model and view and passes both to InitializeFrameworkElement, which sets the
 * tag, data context and automation id and binds the view's size and canvas position to the
 * descriptor. Unknown descriptor types get a placeholder, and DestroyComponentState and
 * DisposeDataContext release what the built views hold when the page goes away.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.OfflineEditorForm;
using Obtanix.ToolKit.Tool.WpfToggleButton;
using Obtanix.ToolKitWpf.Tool;

namespace Obtanix.ToolKitWpf
{
    /// <summary>
    /// Builds the WPF view of each control of a tool page, with the view model that joins it to
    /// its descriptor and to the parameters of the page's devices. The quick tool and custom tool
    /// factories build the page itself and the controls that differ between the two.
    /// </summary>
    public abstract class WpfPresentationFactoryBase
    {
        /// <summary>
        /// The background of controls that have none of their own, as a WinForms colour for the
        /// descriptors that store colours that way.
        /// </summary>
        public static readonly System.Drawing.Color DefaultBackgroundColor = System.Drawing.SystemColors.Control;

        /// <summary>
        /// The colour of an LED whose parameter has no value.
        /// </summary>
        private static readonly SerializableColor DisconnectedLedColor = new SerializableColor(System.Drawing.Color.Gray);

        /// <summary>
        /// Called each time a type descriptor provider is registered, so the page view model
        /// current at that moment is used. If the delegate or the page view model it returns is
        /// null, GetFactoryFor receives a null pages view model.
        /// </summary>
        private readonly Func<PageViewModel> _getPageViewModel;
        /// <summary>
        /// Used only by run buttons and the tool properties panel; the panel reads ToolDocument
        /// once, when it is built.
        /// </summary>
        private readonly IToolDocumentProvider _toolDocumentProvider;

        /// <summary>
        /// The run-mode selection adorners of the views built, by view; removed with the views'
        /// state.
        /// </summary>
        protected readonly Dictionary<FrameworkElement, RunModeSelectionAdorner> _runModeSelectionAdorners = new Dictionary<FrameworkElement, RunModeSelectionAdorner>();

        /// <summary>
        /// Neither argument is checked for null. A null toolDocumentProvider only fails once a tool
        /// properties panel is built and its ToolDocument is read.
        /// </summary>
        protected WpfPresentationFactoryBase(Func<PageViewModel> getPageViewModel, IToolDocumentProvider toolDocumentProvider)
        {
            _getPageViewModel = getPageViewModel;
            _toolDocumentProvider = toolDocumentProvider;
        }

        /// <summary>
        /// True while the tool is designed: views are then built for the designers.
        /// </summary>
        public bool IsDesigning { get; set; }

        /// <summary>
        /// Converts the WinForms default colour to a WPF brush channel by channel (A, R, G, B). It
        /// is created once and shared by every lookup table view this class builds.
        /// </summary>
        protected static Brush DefaultBackgroundBrush { get; } = new SolidColorBrush(Color.FromArgb(DefaultBackgroundColor.A, DefaultBackgroundColor.R, DefaultBackgroundColor.G, DefaultBackgroundColor.B));

        /// <summary>
        /// Builds the view of the page shown, with the page view model as its data context.
        /// </summary>
        public abstract FrameworkElement BuildPageView(IServiceProvider serviceProvider, IUserInteraction userInteraction);

        /// <summary>
        /// Builds the view of a control. A descriptor with no view here gets a placeholder of its
        /// size at its place.
        /// </summary>
        /// <param name="controlDescriptor">The control.</param>
        /// <param name="registry">Joins the view model to the parameter documents of the devices.</param>
        /// <param name="pollingGroupProvider">The polling group the view model polls through.</param>
        /// <param name="serviceProvider">The services of the page.</param>
        /// <param name="userInteraction">The window's user interaction.</param>
        /// <param name="smoothLayout">True to let a parameter group size its rows to their contents.</param>
        public virtual FrameworkElement BuildFrameworkElement(IControlDescriptor controlDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider,
            IUserInteraction userInteraction, bool smoothLayout)
        {
            // Each of these cases returns before the general registration below, so every builder
            // method registers its own type descriptor provider if the control needs one. The
            // virtual defaults in this class all do.
            switch (controlDescriptor)
            {
                // Cases are tested from top to bottom, so a descriptor that matches two patterns
                // is built by the first one.
                case TrendChartDescriptor trendChart:
                    // The chart's data log logs the values of its parameters through the page's registry.
                    trendChart.DataLog.Activate(registry, pollingGroupProvider);
                    return BuildTrendChart(trendChart, registry, pollingGroupProvider, userInteraction, serviceProvider);
                case LogicManagerControlDescriptor logicManager:
                    return BuildLogicManager(logicManager, registry, pollingGroupProvider, userInteraction, serviceProvider);
                case DataGridDescriptor dataGrid:
                    return BuildDataGrid(dataGrid, registry, pollingGroupProvider, serviceProvider, userInteraction);
                case EventStatusControlDescriptor eventStatus:
                    return BuildEventStatus(eventStatus, registry, pollingGroupProvider, userInteraction, serviceProvider);
                case LookupTable2DChartDescriptor lookupTable2DChart:
                    return BuildLookupTable2DChart(lookupTable2DChart, registry, pollingGroupProvider, userInteraction, serviceProvider);
                case LookupTable3DChartDescriptor lookupTable3DChart:
                    return BuildLookupTable3DChart(lookupTable3DChart, registry, pollingGroupProvider, userInteraction, serviceProvider);
                case LookupTable2DDescriptor lookupTable2D:
                    return BuildLookupTable2D(lookupTable2D, registry, pollingGroupProvider, userInteraction, serviceProvider);
                case LookupTable3DDescriptor lookupTable3D:
                    return BuildLookupTable3D(lookupTable3D, registry, pollingGroupProvider, userInteraction, serviceProvider);
            }

            // Runs for every descriptor that reaches the second switch, including one that ends up
            // as a placeholder.
            AddTypeDescriptorProvider(controlDescriptor, serviceProvider);
            switch (controlDescriptor)
            {
                case ParameterGroupDescriptor parameterGroup:
                {
                    // The parameter group view model is given the registry and polling group
                    // provider, so it can join the parameter documents as the other parameter
                    // views do.
                    var viewModel = new ParameterGroupViewModel(parameterGroup, registry, pollingGroupProvider, serviceProvider);
                    // This is the only view that receives smoothLayout. Like the switchable panel
                    // and buffered-editing views, it is also handed this factory.
                    var view = new ParameterGroupView(viewModel, this, serviceProvider, userInteraction, smoothLayout);
                    return InitializeFrameworkElement(parameterGroup, viewModel, view, "ParameterGroup");
                }
                case SwitchablePanelViewDescriptor switchablePanel:
                {
                    // IsDesigning is copied into the view model once, here. If the factory's
                    // IsDesigning changes later, an already built panel does not see it.
                    var viewModel = new SwitchablePanelViewModel(switchablePanel, registry, pollingGroupProvider, serviceProvider) { IsDesigning = IsDesigning };
                    // This view is not passed through InitializeFrameworkElement, so the
                    // descriptor-bound size and position bindings are not set on it here.
                    var view = new SwitchablePanelView(this, serviceProvider, userInteraction);
                    // The panel view binds its own size and place to the view model.
                    view.Tag = switchablePanel;
                    view.DataContext = viewModel;
                    // Set here by hand, because InitializeFrameworkElement, which normally sets
                    // the automation id, is not used for this view.
                    AutomationProperties.SetAutomationId(view, "SwitchablePanel");
                    return view;
                }
                case BufferedEditingViewDescriptor bufferedEditing:
                {
                    var viewModel = new BufferedEditingViewModel(bufferedEditing, registry, pollingGroupProvider, serviceProvider);
                    // The buffered-editing view receives this factory, the services and the user
                    // interaction, as the parameter group view does.
                    return InitializeFrameworkElement(bufferedEditing, viewModel, new BufferedEditingView(this, serviceProvider, userInteraction), "BufferedEditingPanel");
                }
                case LedViewDescriptor led:
                    // Every LED view model gets the same gray colour instance to show while its
                    // parameter has no value.
                    return InitializeFrameworkElement(led, new LedViewModel(led, DisconnectedLedColor, registry, pollingGroupProvider, serviceProvider, userInteraction), new LedView(), "Led");
                case CheckBoxViewDescriptor checkBox:
                    return InitializeFrameworkElement(checkBox, new CheckBoxViewModel(checkBox, registry, pollingGroupProvider, serviceProvider, userInteraction), new CheckBoxView(), "CheckBox");
                case NumericViewDescriptor numeric:
                    return InitializeFrameworkElement(numeric, new NumericViewViewModel(numeric, registry, pollingGroupProvider, serviceProvider, userInteraction), new NumericViewControl(), "NumericView");
                case EnumerationViewDescriptor enumeration:
                    return InitializeFrameworkElement(enumeration, new EnumerationViewViewModel(enumeration, registry, pollingGroupProvider, serviceProvider, userInteraction), new EnumerationViewControl(), "EnumerationView");
                case StringViewDescriptor stringView:
                    return InitializeFrameworkElement(stringView, new StringViewModel(stringView, registry, pollingGroupProvider, serviceProvider, userInteraction), new StringView(), "StringView");
                case DateTimeViewDescriptor dateTime:
                    return InitializeFrameworkElement(dateTime, new DateTimeViewModel(dateTime, registry, pollingGroupProvider, serviceProvider, userInteraction), new DateTimeView(), "DateTimeView");
                case Array1DDescriptor array1D:
                    // The clipboard is read from userInteraction, so userInteraction must not be
                    // null when an Array1D is built. The same holds for the lookup table builders.
                    return InitializeFrameworkElement(array1D, new Array1DViewModel(array1D, userInteraction.Clipboard, registry, pollingGroupProvider, userInteraction, serviceProvider), new Array1DView(), "Array1D");
                case BarChartDescriptor barChart:
                    return InitializeFrameworkElement(barChart, new BarChartViewModel(barChart, registry, pollingGroupProvider, serviceProvider, userInteraction), new BarChartView(), "BarChart");
                case XYChartViewDescriptor xyChart:
                    return InitializeFrameworkElement(xyChart, new XYChartViewModel(xyChart, registry, pollingGroupProvider, serviceProvider, userInteraction), new XYChartView(), "XYChart");
                case RoundGaugePanelDescriptor roundGauge:
                    return InitializeFrameworkElement(roundGauge, new RoundGaugeViewModel(roundGauge, registry, pollingGroupProvider, serviceProvider, userInteraction), new RoundGaugeView(), "RoundGauge");
                case FunctionButtonDescriptor functionButton:
                    // Function, navigation, offline editor and run buttons all use ButtonView.
                    // Their behaviour comes from the view model, and only the automation id tells
                    // them apart.
                    return InitializeFrameworkElement(functionButton, new FunctionButtonViewModel(functionButton, registry, pollingGroupProvider, serviceProvider, userInteraction), new ButtonView(), "FunctionButton");
                case NavigationButtonDescriptor navigationButton:
                    // The navigation button view model gets no registry or polling group, so it
                    // reads no device parameters.
                    return InitializeFrameworkElement(navigationButton, new NavigationButtonViewModel(navigationButton, serviceProvider, userInteraction), new ButtonView(), "NavigationButton");
                case OfflineEditorButtonDescriptor offlineEditorButton:
                    return InitializeFrameworkElement(offlineEditorButton, new OfflineEditorButtonViewModel(offlineEditorButton, registry, pollingGroupProvider, serviceProvider, userInteraction), new ButtonView(), "OfflineEditorButton");
                case RunButtonDescriptor runButton:
                    // The run button view model receives the tool document provider itself, not
                    // the document.
                    return InitializeFrameworkElement(runButton, new RunButtonViewModel(runButton, _toolDocumentProvider, serviceProvider, userInteraction), new ButtonView(), "RunButton");
                case ToggleButtonDescriptor toggleButton:
                    // The toggle button view model is the only parameter view model here built
                    // without userInteraction.
                    return InitializeFrameworkElement(toggleButton, new ToggleButtonViewModel(toggleButton, registry, pollingGroupProvider, serviceProvider), new ToggleButtonView(), "ToggleButton");
                case MomentaryButtonDescriptor momentaryButton:
                    return InitializeFrameworkElement(momentaryButton, new MomentaryButtonViewModel(momentaryButton, registry, pollingGroupProvider, serviceProvider, userInteraction), new MomentaryButtonView(), "MomentaryButton");
                case HelpButtonDescriptor helpButton:
                    return InitializeFrameworkElement(helpButton, new HelpButtonViewModel(helpButton, serviceProvider), new HelpButtonView(), "HelpButton");
                case StaticImageDescriptor staticImage:
                    // Static images, help buttons and tool labels get only the descriptor and the
                    // services, with no registry or polling.
                    return InitializeFrameworkElement(staticImage, new StaticImageViewModel(staticImage, serviceProvider), new StaticImageView(), "StaticImage");
                case SwitchableImageDescriptor switchableImage:
                    return InitializeFrameworkElement(switchableImage, new SwitchableImageViewModel(switchableImage, registry, pollingGroupProvider, serviceProvider, userInteraction), new SwitchableImageView(), "SwitchableImage");
                case ToolLabelDescriptor toolLabel:
                    return InitializeFrameworkElement(toolLabel, new ToolLabelViewModel(toolLabel, serviceProvider), new ToolLabelView(), "ToolLabel");
                case ToolPropertiesPanelDescriptor toolPropertiesPanel:
                    // Reads the tool document once, at build time, and the view model keeps that
                    // document.
                    return InitializeFrameworkElement(toolPropertiesPanel, new ToolPropertiesViewModel(_toolDocumentProvider.ToolDocument), new ToolPropertiesPanelView(), "ToolPropertiesPanel");
                default:
                    // Unknown descriptor types are reported only to trace listeners and do not
                    // throw, so one unsupported control does not stop the page from loading.
                    Trace.WriteLine("No view for " + controlDescriptor.GetType().Name + "; a placeholder is shown.");
                    // The placeholder's size and location go to its constructor rather than being
                    // bound, and it has no data context. As a result, DisposeDataContext finds
                    // nothing to dispose on it.
                    return new PlaceholderView(controlDescriptor.Size, controlDescriptor.Location) { Tag = controlDescriptor };
            }
        }

        #region Views the quick tool and custom tool factories build their own way

        /// <summary>
        /// Abstract, so each concrete factory decides how trend charts are built.
        /// BuildFrameworkElement has already activated the chart's data log before this call.
        /// </summary>
        protected abstract FrameworkElement BuildTrendChart(TrendChartDescriptor trendChartDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider);

        /// <summary>
        /// The general type descriptor registration is skipped for this path, so the implementation
        /// must register one if the property grid should describe the control.
        /// </summary>
        protected abstract FrameworkElement BuildLogicManager(LogicManagerControlDescriptor logicManagerControlDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider);

        /// <summary>
        /// Unlike the other builders, this one takes the services before the user interaction.
        /// </summary>
        protected abstract FrameworkElement BuildDataGrid(DataGridDescriptor dataGridDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction);

        /// <summary>
        /// Virtual default: registers the descriptor's provider itself, because the first switch
        /// returns before the general registration.
        /// </summary>
        protected virtual FrameworkElement BuildEventStatus(EventStatusControlDescriptor eventStatusDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            // Registered before the view model is created, matching the order used in the second
            // switch.
            AddTypeDescriptorProvider(eventStatusDescriptor, serviceProvider);
            var viewModel = new EventStatusViewModel(eventStatusDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            return InitializeFrameworkElement(eventStatusDescriptor, viewModel, new EventStatusView(), "EventStatus");
        }

        protected virtual FrameworkElement BuildLookupTable2D(LookupTable2DDescriptor lookupTable2DDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            AddTypeDescriptorProvider(lookupTable2DDescriptor, serviceProvider);
            // Both the clipboard and the full userInteraction are passed, so a null
            // userInteraction fails here.
            var viewModel = new LookupTable2DViewModel(lookupTable2DDescriptor, userInteraction.Clipboard, registry, pollingGroupProvider, userInteraction, serviceProvider);
            // Table views get the shared default background brush. The lookup-table chart views
            // are left with their own background.
            var view = new LookupTable2DView { Background = DefaultBackgroundBrush };
            return InitializeFrameworkElement(lookupTable2DDescriptor, viewModel, view, "LookupTable2D");
        }

        protected virtual FrameworkElement BuildLookupTable2DChart(LookupTable2DChartDescriptor lookupTable2DChartDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            // Same pattern as the other virtual builders: register the provider, create the view
            // model, then join the two.
            AddTypeDescriptorProvider(lookupTable2DChartDescriptor, serviceProvider);
            var viewModel = new LookupTable2DChartViewModel(lookupTable2DChartDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            return InitializeFrameworkElement(lookupTable2DChartDescriptor, viewModel, new LookupTable2DChartView(), "LookupTable2DChart");
        }

        protected virtual FrameworkElement BuildLookupTable3D(LookupTable3DDescriptor lookupTable3DDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            // Registers the provider for the 3D table descriptor before its view model is built.
            AddTypeDescriptorProvider(lookupTable3DDescriptor, serviceProvider);
            var viewModel = new LookupTable3DViewModel(lookupTable3DDescriptor, userInteraction.Clipboard, registry, pollingGroupProvider, userInteraction, serviceProvider);
            // Gets the same shared brush as the 2D table view.
            var view = new LookupTable3DView { Background = DefaultBackgroundBrush };
            return InitializeFrameworkElement(lookupTable3DDescriptor, viewModel, view, "LookupTable3D");
        }

        protected virtual FrameworkElement BuildLookupTable3DChart(LookupTable3DChartDescriptor lookupTable3DChartDescriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IUserInteraction userInteraction, IServiceProvider serviceProvider)
        {
            // Registers the provider for the 3D chart descriptor before its view model is built.
            AddTypeDescriptorProvider(lookupTable3DChartDescriptor, serviceProvider);
            var viewModel = new LookupTable3DChartViewModel(lookupTable3DChartDescriptor, registry, pollingGroupProvider, serviceProvider, userInteraction);
            return InitializeFrameworkElement(lookupTable3DChartDescriptor, viewModel, new LookupTable3DChartView(), "LookupTable3DChart");
        }

        #endregion

        /// <summary>
        /// Joins the view to its control: the descriptor is the view's tag (by which the containers
        /// and designers find it), the view model its data context, and the view takes the
        /// control's size and place on the page as the control changes.
        /// </summary>
        protected FrameworkElement InitializeFrameworkElement(IControlDescriptor controlDescriptor, object viewModel, FrameworkElement view, string name)
        {
            // Set before the bindings. Any code that looks the descriptor up through Tag sees it
            // as soon as the view exists.
            view.Tag = controlDescriptor;
            view.DataContext = viewModel;
            AutomationProperties.SetAutomationId(view, name);
            // Each binding uses the descriptor as its source, not the data context, so the size
            // follows the descriptor even though the view model is the data context. For example,
            // a descriptor Size of 120×40 gives Width 120 and Height 40.
            view.SetBinding(FrameworkElement.WidthProperty, new Binding("Size.Width") { Source = controlDescriptor });
            view.SetBinding(FrameworkElement.HeightProperty, new Binding("Size.Height") { Source = controlDescriptor });
            // Canvas.Left and Canvas.Top only place the view when its parent panel is a Canvas.
            // Inside other panels the Location bindings have no effect.
            view.SetBinding(Canvas.LeftProperty, new Binding("Location.X") { Source = controlDescriptor });
            view.SetBinding(Canvas.TopProperty, new Binding("Location.Y") { Source = controlDescriptor });
            return view;
        }

        /// <summary>
        /// Lets the property grid describe a part of a control (e.g. a chart's output scale) the
        /// way it describes the controls of the page.
        /// </summary>
        protected void AddSubTypeDescriptorProvider(IControlDescriptor controlDescriptor, object subObject, IServiceProvider serviceProvider)
        {
            // TypeDescriptor.AddProvider rejects a null instance, so a control without the
            // sub-object (for example a chart with no output scale) is simply skipped.
            if (subObject != null)
            {
                // Uses the same factory lookup as AddTypeDescriptorProvider, so a sub-object is
                // described with the same page and services as its control.
                TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel?.Invoke()?.PagesViewModel, serviceProvider), subObject);
            }
        }

        /// <summary>
        /// Drops what the factory keeps for the views it built (the run-mode selection adorners),
        /// once the page view is gone.
        /// </summary>
        public void DestroyComponentState()
        {
            // Disposes each adorner before the dictionary is cleared; clearing inside the loop
            // would break the enumeration.
            foreach (var adorner in _runModeSelectionAdorners.Values)
            {
                adorner.Dispose();
            }

            // Leaves the dictionary empty, so a second call does nothing.
            _runModeSelectionAdorners.Clear();
        }

        /// <summary>
        /// Disposes the view model of a view that is being removed, and detaches it from the view.
        /// </summary>
        public static void DisposeDataContext(FrameworkElement element)
        {
            // Reads the model before detaching it. Data contexts that are not IDisposable are only
            // detached.
            var disposable = element.DataContext as IDisposable;
            // Nulled before Dispose, so the view's bindings stop reading the model before it is
            // torn down.
            element.DataContext = null;
            disposable?.Dispose();
        }

        /// <summary>
        /// Attaches the provider to this descriptor instance only. The factory is chosen from the
        /// page's pages view model and the services of the current call.
        /// </summary>
        private void AddTypeDescriptorProvider(IControlDescriptor controlDescriptor, IServiceProvider serviceProvider)
        {
            TypeDescriptor.AddProvider(TypeDescriptorFactoryProvider.GetFactoryFor(_getPageViewModel?.Invoke()?.PagesViewModel, serviceProvider), controlDescriptor);
        }
    }
}
