/*
 * Root tree entry for the tool's own settings: it builds a ToolPropertiesAdapter over the tool
 * document, and selecting or deselecting the entry adds that adapter to the selection service or
 * removes it. The entry supports no create, delete or move operations, and Dispose also disposes
 * the adapter it owns.
 */
using System;
using Obtanix.Utility;
using System.Linq;
using ActiproSoftware.Windows;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class ToolPropertiesTreeNode : ToolTreeNode
	{
		private readonly ToolKitSelectionService _selectionService;
		private ToolPropertiesAdapter _toolProperties;
		
		#region Construction and Finalization
		public ToolPropertiesTreeNode(ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider)
			: base(()=>"Tool Properties", "ToolPropertiesTreeXAML",null)
		{
			_toolProperties = new ToolPropertiesAdapter(toolDocument, userInteraction, serviceProvider);
			_selectionService = selectionService;
		}

		public override void Dispose()
		{
			base.Dispose();

			if (_toolProperties != null)
			{
				_toolProperties.Dispose();
				_toolProperties = null;
			}
		}
		#endregion
		
		public override bool IsCreateNewSupported
		{
			get { return false; }
		}

		public override bool IsDeleteSupported
		{
			get { return false; }
		}

		public override bool IsMoveUpSupported
		{
			get { return false; }
		}
		
		public override bool IsMoveDownSupported
		{
			get { return false; }
		}

		/// <summary>
		/// Any user selection in the designer clears this entry's selected state.
		/// </summary>
		public override void UserSelectionInDesignerChanged()
		{
			base.UserSelectionInDesignerChanged();
			IsSelected = false;
		}

		protected override void OnSelectionChanged()
		{
			if (IsSelected)
			{
				_selectionService.Select(this, _toolProperties);
			}
			else
			{
				_selectionService.Deselect(this);
			}
		}
	}
}
