/*
 * A WPF designer panel's toolbox: it builds the fixed list of placeable controls and supplies the
 * tree-node factories and data templates that the base panel uses to show device parameters. The
 * constructor stores the presentation factory before filling the list, because every toolbox entry
 * and node factory is built with that factory. The leaf-factory delegate reads the selected device
 * each time it runs, so parameter names follow the device selected at that moment.
 */
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.ToolKit.Design.ParameterTree.DelimitedNameTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.XYChart;
using Obtanix.ToolKit.Win.ToolDesigner.ParameterTree;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Obtanix.ToolKit.Win.ToolDesigner
{
	public class ComponentsPanelViewModel : Design.ComponentsPanelViewModel
	{
		/// <summary>
		/// Handed to every toolbox item and tree-node factory made here; it is set once, in the
		/// constructor.
		/// </summary>
		private readonly PresentationFactory _presentationFactory;

		#region Construction
		public ComponentsPanelViewModel(ToolDocument toolDocument, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
				: base(toolDocument, serviceProvider)
		{
			_presentationFactory = presentationFactory;
			// Runs only after the factory field is assigned, since each toolbox item created in
			// InitializeComponents takes that factory.
			InitializeComponents();
		}
		#endregion Construction

		protected override ResourceDictionary DataTemplatesDictionary
		{
			get
			{
				// Each read builds a new dictionary that loads the templates from a path relative
				// to the application, so callers should keep the result rather than read the
				// property repeatedly.
				return new ResourceDictionary()
				{
					Source = new Uri(@"\Resources\ComponentsTreeViewDataTemplates.xaml", UriKind.Relative)
				};
			}
		}

		protected override IParameterTreeNodeFactory ComponentBuildingFolderTreeNodeFactory
		{
			// A new factory is created on every read, bound to the current View.
			get { return new ParameterTree.ComponentBuildingFolderTreeNodeFactory(View, _presentationFactory); }
		}

		protected override Func<IParameterDescriptor, IParameterTreeNodeFactory> CreateLeafFactoryDelegate()
		{
			// SelectedDevice is read when the delegate is invoked, not when it is created, so each
			// leaf is named with the device name plus the descriptor name at that moment.
			return (descriptor) =>
			new ComponentBuildingTreeNodeFactory(descriptor, new ToolParameterName(SelectedDevice.Name, descriptor.Name), View.DeviceApplications, ServiceProvider, _presentationFactory);
		}

		protected override void InitializeComponents()
		{
			// Replaces any earlier list instead of appending to it, so calling this again rebuilds
			// the toolbox from scratch.
			Components = new List<Design.ParameterTree.ComponentListItemViewModel>();
			// Every entry wraps a single control descriptor in its own toolbox item, paired with a
			// display name and an image path in the ToolKit assembly.
			Components.Add(new ParameterTree.ComponentListItemViewModel("Label", "/ToolKit;component/Images/Label.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new ToolLabelDescriptor() }, null, null, _presentationFactory)));

			Components.Add(new ParameterTree.ComponentListItemViewModel("Navigation Button", "/ToolKit;component/Images/NavigationButton.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new NavigationButtonDescriptor() }, null, null, _presentationFactory)));

			Components.Add(new ParameterTree.ComponentListItemViewModel("Static Image", "/ToolKit;component/Images/Image.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new StaticImageDescriptor() }, null, null, _presentationFactory)));

			Components.Add(new ParameterTree.ComponentListItemViewModel("Offline Editor Button", "/ToolKit;component/Images/OfflineEditorButton.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new OfflineEditorButtonDescriptor(ToolDocument.DeviceApplications[0].Name) }, null, null, _presentationFactory)));

			Components.Add(new ParameterTree.ComponentListItemViewModel("Run Button", "/ToolKit;component/Images/RunButton.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new RunButtonDescriptor() }, null, null, _presentationFactory)));

			Components.Add(new ParameterTree.ComponentListItemViewModel("X-Y Chart", "/ToolKit;component/Images/XYChart.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new XYChartViewDescriptor(ServiceProvider) }, null, null, _presentationFactory)));

			Components.Add(new ParameterTree.ComponentListItemViewModel("Buffered Editing Panel", "/ToolKit;component/Images/BufferedEditingPanel.png",
				new ToolKitToolboxItem(new IControlDescriptor[] { new BufferedEditingViewDescriptor() }, null, null, _presentationFactory)));
		}
	}
}
