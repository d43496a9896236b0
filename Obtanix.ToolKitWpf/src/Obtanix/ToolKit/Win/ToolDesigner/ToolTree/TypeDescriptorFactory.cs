/*
 * Maps designer objects to custom type descriptors for the System.ComponentModel property system.
 * GetTypeDescriptor tests the instance against ten tool element types in turn and wraps it in the
 * matching descriptor. The first matching check wins, so the order of checks matters if one of
 * these types derives from another.
 */
using System;
using System.ComponentModel;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.ToolKit.Win.ToolDesigner.ToolTree
{
	class TypeDescriptorFactory : TypeDescriptionProvider
	{
		/// <summary>
		/// Set only by the second constructor; the parameterless constructor leaves it null.
		/// </summary>
		private readonly PagesViewModel _pagesViewModel;

		public TypeDescriptorFactory() { }
		public TypeDescriptorFactory(PagesViewModel pagesViewModel)
		{
			_pagesViewModel = pagesViewModel;
		}

		/// <summary>
		/// Dispatches on the instance, not on objectType. A null instance or any unlisted type
		/// fails every is check and yields null.
		/// </summary>
		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			if (instance is SettingsView)
				return new SettingsEditorTypeDescriptor((SettingsView)instance);

			if (instance is OnlineView)
				return new OnlineViewTypeDescriptor((OnlineView)instance);

            if (instance is SwitchablePanel)
                return new SwitchablePanelTypeDescriptor((SwitchablePanel)instance);

            if (instance is Bar)
                return new BarTypeDescriptor((Bar)instance);

            if (instance is Threshold)
                return new ThresholdTypeDescriptor((Threshold)instance);

            if (instance is ReferenceLine)
                return new ReferenceLineTypeDescriptor((ReferenceLine)instance);

            if (instance is Plot)
                return new PlotTypeDescriptor((Plot)instance);

            if (instance is DataSeries)
                return new DataSeriesTypeDescriptor((DataSeries)instance);

            if (instance is DataPoint)
                return new DataPointTypeDescriptor((DataPoint)instance);

            if (instance is EventStatusColumn)
                return new EventColumnTypeDescriptor((EventStatusColumn)instance);

			return null;
		}
	}
}
