/*
 * Maps tool model objects to the custom type descriptors the property grid shows for them. The
 * general factory tests the instance against a long, ordered list of types, returns the descriptor
 * for the first match (mostly in design mode), and returns null when nothing matches. The
 * quick-tool variant replaces that lookup with a shorter run-mode list covering tables, charts,
 * grids, plots and the logic manager. It returns null for any other type instead of falling back
 * to the general list. The pages view model, view and layout version given at construction are
 * passed on only to the descriptors that need them.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.EnumerationView;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.NumericView;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKitWpf.Tool.NumericView;
using Obtanix.ToolKitWpf.Tool.TrendChart;

namespace Obtanix.ToolKitWpf.Tool
{
    internal class QuickToolTypeDescriptorFactory : TypeDescriptorFactory
    {
        internal QuickToolTypeDescriptorFactory(PagesViewModel pagesViewModel, int layoutVersion)
            : base(pagesViewModel, layoutVersion)
        {
        }

        /// <summary>
        /// Never calls the base lookup, so a page, a button or any type not tested here gets null
        /// from the quick-tool factory.
        /// </summary>
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // The checks run in order and the first match wins, so a type deriving from another
            // listed type gets its own descriptor only if it is tested earlier.
            var array1DDescriptor = instance as Array1DDescriptor;
            if (array1DDescriptor != null)
            {
                return new Array1DTypeDescriptor(array1DDescriptor, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            var lookupTable2DDescriptor = instance as LookupTable2DDescriptor;
            if (lookupTable2DDescriptor != null)
            {
                return new LookupTable2DTypeDescriptor(lookupTable2DDescriptor, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            // The 2D and 3D lookup table chart descriptors appear only in this run-mode list; the
            // general factory has no case for them.
            var lookupTable2DChartDescriptor = instance as LookupTable2DChartDescriptor;
            if (lookupTable2DChartDescriptor != null)
            {
                return new LookupTable2DChartTypeDescriptor(lookupTable2DChartDescriptor, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            var lookupTable3DDescriptor = instance as LookupTable3DDescriptor;
            if (lookupTable3DDescriptor != null)
            {
                return new LookupTable3DTypeDescriptor(lookupTable3DDescriptor, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            var lookupTable3DChartDescriptor = instance as LookupTable3DChartDescriptor;
            if (lookupTable3DChartDescriptor != null)
            {
                return new LookupTable3DChartTypeDescriptor(lookupTable3DChartDescriptor, ControlDescriptorTypeDescriptor.Mode.Run);
            }
            // Charts, event columns, grids, rows, plots and the logic manager use Mode.Run here,
            // while the general factory creates the same descriptor types with Mode.Design.
            if (instance is TrendChartDescriptor)
            {
                return new TrendChartTypeDescriptor((TrendChartDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }
            if (instance is EventStatusControlDescriptor)
            {
                return new EventStatusTypeDescriptor((EventStatusControlDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }
            if (instance is EventStatusColumn)
            {
                return new EventColumnTypeDescriptor((EventStatusColumn)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            if (instance is DataGridDescriptor)
            {
                return new DataGridTypeDescriptor((DataGridDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            if (instance is DataGridRowDescriptor)
            {
                return new DataGridRowTypeDescriptor((DataGridRowDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }

            if (instance is Plot)
            {
                return new PlotTypeDescriptor((Plot)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }
            if (instance is PlotScale)
            {
                // The plot scale descriptor takes no mode, so it is built the same way here and in
                // the general factory.
                return new PlotScaleTypeDescriptor((PlotScale)instance);
            }
            if (instance is LogicManagerControlDescriptor)
            {
                return new LogicManagerTypeDescriptor((LogicManagerControlDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Run);
            }
            return null;
        }
    }

    public class TypeDescriptorFactory : TypeDescriptionProvider
    {
        /// <summary>
        /// Passed on only to the string view descriptor. Both constructors overwrite this initial
        /// value.
        /// </summary>
        internal int LayoutVersion { get; } = 1;

        /// <summary>
        /// Used for page-based lookups, so View stays null.
        /// </summary>
        internal TypeDescriptorFactory(PagesViewModel pagesViewModel, int layoutVersion)
        {
            LayoutVersion = layoutVersion;
            PagesViewModel = pagesViewModel;
        }

        /// <summary>
        /// Used for a single view, so PagesViewModel stays null and the page, navigation button,
        /// data point and round gauge descriptors receive null for it.
        /// </summary>
        internal TypeDescriptorFactory(Obtanix.ToolKit.Tool.BaseView view, int layoutVersion)
        {
            LayoutVersion = layoutVersion;
            View = view;
        }

        internal Obtanix.ToolKit.Tool.BaseView View { get; }
        internal PagesViewModel PagesViewModel { get; }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            // Checks run top to bottom and the first matching type returns, so moving a check can
            // change which descriptor a derived type receives.
            if (instance is Page)
            {
                return new PageTypeDescriptor((Page)instance, PagesViewModel);
            }
            // PageFolderDescriptor is the only type that receives View.
            var pageFolderDescriptor = instance as PageFolderDescriptor;
            if (pageFolderDescriptor != null)
            {
                return new PageFolderDescriptorTypeDescriptor(pageFolderDescriptor, View);
            }
            if (instance is NumericViewDescriptor)
            {
                return new NumericViewDescriptorTypeDescriptor((NumericViewDescriptor)instance);
            }
            if (instance is EnumerationViewDescriptor)
            {
                return new EnumerationViewDescriptorTypeDescriptor((EnumerationViewDescriptor)instance);
            }
            if (instance is CheckBoxViewDescriptor)
            {
                return new CheckBoxViewDescriptorTypeDescriptor((CheckBoxViewDescriptor)instance);
            }
            if (instance is LedViewDescriptor)
            {
                return new LedViewDescriptorTypeDescriptor((LedViewDescriptor)instance);
            }
            if (instance is StringViewDescriptor)
            {
                // The string view descriptor is the only one that gets the layout version, so two
                // factories differing only in version give different results only here.
                return new StringViewDescriptorTypeDescriptor((StringViewDescriptor)instance, LayoutVersion);
            }
            if (instance is DateTimeViewDescriptor)
            {
                return new DateTimeViewDescriptorTypeDescriptor((DateTimeViewDescriptor)instance);
            }
            if (instance is OfflineEditorButtonDescriptor)
            {
                return new OfflineEditorButtonTypeDescriptor((OfflineEditorButtonDescriptor)instance);
            }
            if (instance is ToolLabelDescriptor)
            {
                return new ToolLabelTypeDescriptor((ToolLabelDescriptor)instance);
            }
            if (instance is RunButtonDescriptor)
            {
                return new RunButtonTypeDescriptor((RunButtonDescriptor)instance);
            }
            var helpButtonDescriptor = instance as HelpButtonDescriptor;
            if (helpButtonDescriptor != null)
            {
                return new HelpButtonTypeDescriptor(helpButtonDescriptor);
            }
            if (instance is ToggleButtonDescriptor)
            {
                return new ToggleButtonTypeDescriptor((ToggleButtonDescriptor)instance);
            }
            if (instance is FunctionButtonDescriptor)
            {
                return new FunctionButtonTypeDescriptor((FunctionButtonDescriptor)instance);
            }
            if (instance is MomentaryButtonDescriptor)
            {
                return new MomentaryButtonTypeDescriptor((MomentaryButtonDescriptor)instance);
            }
            if (instance is NavigationButtonDescriptor)
            {
                // Navigation buttons get the pages view model, presumably for page-based choices;
                // with a view-built factory it is null.
                return new NavigationButtonTypeDescriptor((NavigationButtonDescriptor)instance, PagesViewModel);
            }
            if (instance is Obtanix.ToolKit.Settings.SettingsView)
            {
                return new SettingsEditorTypeDescriptor((Obtanix.ToolKit.Settings.SettingsView)instance);
            }
            if (instance is OnlineView)
            {
                return new OnlineViewTypeDescriptor((OnlineView)instance);
            }
            if (instance is SwitchablePanel)
            {
                return new SwitchablePanelTypeDescriptor((SwitchablePanel)instance);
            }
            if (instance is Bar)
            {
                return new BarTypeDescriptor((Bar)instance);
            }
            if (instance is Threshold)
            {
                return new ThresholdTypeDescriptor((Threshold)instance);
            }
            if (instance is Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine)
            {
                return new ReferenceLineTypeDescriptor((Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine)instance);
            }
            // The value source descriptor covers the properties described in
            // DoubleValueSourceTypeDescriptor; it takes neither mode nor pages view model.
            var valueSourceDescriptor = instance as DoubleValueSourceDescriptor;
            if (valueSourceDescriptor != null)
            {
                return new DoubleValueSourceTypeDescriptor(valueSourceDescriptor);
            }
            // Plot descriptors get Mode.Design here, and the same class gets Mode.Run in the
            // quick-tool factory.
            if (instance is Plot)
            {
                return new PlotTypeDescriptor((Plot)instance, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            if (instance is PlotScale)
            {
                return new PlotScaleTypeDescriptor((PlotScale)instance);
            }
            if (instance is DataSeries)
            {
                return new DataSeriesTypeDescriptor((DataSeries)instance);
            }
            if (instance is DataPoint)
            {
                // Data points and round gauges both receive the pages view model, which is null
                // when this factory was built for a single view.
                return new DataPointTypeDescriptor((DataPoint)instance, PagesViewModel);
            }
            if (instance is EventStatusColumn)
            {
                return new EventColumnTypeDescriptor((EventStatusColumn)instance, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            if (instance is RoundGaugePanelDescriptor)
            {
                return new RoundGaugeTypeDescriptor((RoundGaugePanelDescriptor)instance, PagesViewModel);
            }
            if (instance is ParameterGroupDescriptor)
            {
                return new ParameterGroupTypeDescriptor((ParameterGroupDescriptor)instance);
            }

            if (instance is SwitchablePanelViewDescriptor)
            {
                return new SwitchablePanelViewTypeDescriptor((SwitchablePanelViewDescriptor)instance);
            }
            if (instance is BufferedEditingViewDescriptor)
            {
                return new BufferedEditingViewTypeDescriptor((BufferedEditingViewDescriptor)instance);
            }
            if (instance is StaticImageDescriptor)
            {
                return new StaticImageTypeDescriptor((StaticImageDescriptor)instance);
            }
            if (instance is SwitchableImageDescriptor)
            {
                return new SwitchableImageTypeDescriptor((SwitchableImageDescriptor)instance);
            }
            // Array and lookup table descriptors get Mode.Design here and Mode.Run in the
            // quick-tool factory.
            var array1DDescriptor = instance as Array1DDescriptor;
            if (array1DDescriptor != null)
            {
                return new Array1DTypeDescriptor(array1DDescriptor, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            
            var lookupTable2DDescriptor = instance as LookupTable2DDescriptor;
            if (lookupTable2DDescriptor != null)
            {
                return new LookupTable2DTypeDescriptor(lookupTable2DDescriptor, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            
            var lookupTable3DDescriptor = instance as LookupTable3DDescriptor;
            if (lookupTable3DDescriptor != null)
            {
                return new LookupTable3DTypeDescriptor(lookupTable3DDescriptor, ControlDescriptorTypeDescriptor.Mode.Design);
            }

            // Trend charts, event status controls and the logic manager are handled in both
            // factories, differing only in the mode passed.
            if (instance is TrendChartDescriptor)
            {
                return new TrendChartTypeDescriptor((TrendChartDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            if (instance is EventStatusControlDescriptor)
            {
                return new EventStatusTypeDescriptor((EventStatusControlDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            if (instance is BarChartDescriptor)
            {
                return new BarChartTypeDescriptor((BarChartDescriptor)instance);
            }
            if (instance is LogicManagerControlDescriptor)
            {
                return new LogicManagerTypeDescriptor((LogicManagerControlDescriptor)instance, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            if (instance is XYChartViewDescriptor)
            {
                return new XYChartTypeDescriptor((XYChartViewDescriptor)instance);
            }
            if (instance is ToolPropertiesPanelDescriptor)
            {
                return new ToolPropertiesPanelTypeDescriptor((ToolPropertiesPanelDescriptor)instance);
            }
            // Data grids and grid rows come last in the chain, so any listed type they derive from
            // would win first.
            var dataGridDescriptor = instance as DataGridDescriptor;
            if (dataGridDescriptor != null)
            {
                return new DataGridTypeDescriptor(dataGridDescriptor, ControlDescriptorTypeDescriptor.Mode.Design);
            }

            var dataGridRowDescriptor = instance as DataGridRowDescriptor;
            if (dataGridRowDescriptor != null)
            {
                return new DataGridRowTypeDescriptor(dataGridRowDescriptor, ControlDescriptorTypeDescriptor.Mode.Design);
            }
            
            // Unmatched types give null, including the lookup table chart descriptors that only
            // the quick-tool factory handles.
            return null;
        }
    }
}
