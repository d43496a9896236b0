/*
 * Describes a tool parameter's data type: its parameter name, image source and factories for
 * default read-only or read-write control descriptors.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Win.ToolDesigner.ParameterTree
{
	public interface IDataTypeNode
	{
		ToolParameterName ToolParameterName     { get; }
		string            ImageSource           { get; }

		IControlDescriptor CreateDefaultReadOnlyControlDescriptor ();
		IControlDescriptor CreateDefaultReadWriteControlDescriptor();
		IControlDescriptor CreateDefaultControlDescriptor();

		/// <summary>
		/// Appends to the caller's collection instead of returning one, building items through the
		/// given toolbox item factory.
		/// </summary>
		void AddReadOnlyComponentsListItemViewModels (ICollection <ComponentListItemViewModel> componentViewModels,
		                                              ToolboxItemFactory toolboxItemFactory);
		void AddReadWriteComponentsListItemViewModels(ICollection <ComponentListItemViewModel> componentViewModels,
		                                              ToolboxItemFactory toolboxItemFactory);
	}
}
