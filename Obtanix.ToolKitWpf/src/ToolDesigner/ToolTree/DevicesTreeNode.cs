/*
 * Root node listing the tool document's devices. It is built from the first online view's device
 * maps and rebuilt after each add. Adding a device asks the user for a SID document through a
 * dialog. Deleting asks the user to confirm before the device is removed from the document, and
 * only then from the tree. The same selection and user-interaction services are passed to each
 * child node.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class DevicesTreeNode : ToolTreeNode
	{
		private readonly ToolDocument _toolDocument;
		private readonly IServiceProvider _serviceProvider;
		private readonly IUserInteraction _userInteraction;
		private readonly ToolKitSelectionService _selectionService;

		public DevicesTreeNode(ToolDocument toolDocument, IServiceProvider serviceProvider, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
			: base(() => { return "Tool Devices"; }, "DevicesTreeXAML", null)
		{
			_toolDocument = toolDocument;
			_userInteraction = userInteraction;
			_serviceProvider = serviceProvider;
			_selectionService = selectionService;
			// Child device nodes exist as soon as the node is built.
			UpdateDevices();
		}

		public override void UserSelectionInDesignerChanged()
		{
			base.UserSelectionInDesignerChanged();
			IsSelected = false;
		}

		public void UpdateDevices()
		{
			// Rebuilds every device node from the document. The nodes cleared here are
			// disposed first.
			foreach (var childNode in ChildNodes)
			{
				(childNode as DeviceTreeNode)?.Dispose();
			}
			// Clearing the collection does not dispose anything, which is why the loop above does
			// it first.
			ChildNodes.Clear();

			// Only the first online view is read, so the document must have at least one.
			foreach (ToolDeviceToSidSpecificationsMap application in _toolDocument.OnlineViews[0].ToolDeviceToSidSpecificationsMaps)
			{
				ChildNodes.Add(new DeviceTreeNode(application, _toolDocument, _selectionService, this));
			}
		}

		public override bool IsMoveUpSupported => false;

		public override bool IsMoveDownSupported => false;

		public override string CreateNewCommandToolTip => "Add new device";

		public override string CreateNewCommandImageResourceKey => "AddDeviceTreeXAML";

		/// <summary>
		/// Cancelling the dialog, or a SID file that fails to open, adds nothing.
		/// </summary>
		public override void CreateNewSubItem()
		{
			ISidDocument selectedSidDocument = SelectSidDocument();
			if (selectedSidDocument == null)
			{
				return;
			}

			_toolDocument.AddDevice(selectedSidDocument);
			// The whole list is rebuilt instead of one node being appended, so the tree matches
			// the document's order.
			UpdateDevices();
		}

		/// <summary>
		/// Every selected child is cast to DeviceTreeNode and its name is passed to the document,
		/// which decides whether all of them can go together.
		/// </summary>
		public override bool IsDeleteSupported => _toolDocument.CanRemoveDevices(SelectedChildren.ConvertAll(treeNode => ((DeviceTreeNode)treeNode).ToolDeviceToSpecificationsMap.Name).ToArray());

		public override void Delete(ToolTreeNode node)
		{
			if (!(node is DeviceTreeNode treeNode))
			{
				return;
			}

			// A "no" answer leaves both the document and the tree unchanged.
			if (!_userInteraction.WarnUserYesNo(null, "All components associated with " + treeNode.Name + " will be invalid and cannot be re-associated with another device. Are you sure you want to do this?"))
			{
				return;
			}

			// The device is removed from the document first, then its node from the tree.
			_toolDocument.RemoveDevice(treeNode.ToolDeviceToSpecificationsMap.Name);
			RemoveDevice(treeNode);
		}

		protected override void OnSelectionChanged()
		{
			if (IsSelected)
			{
				_selectionService.Select(this, null);
			}
			else
			{
				_selectionService.Deselect(this);
			}
		}

		private void RemoveDevice(DeviceTreeNode node)
		{
			ChildNodes.Remove(node);
			node.Dispose();
			// Selection moves to this root node after the removed child is gone.
			IsSelected = true;
		}

		private ISidDocument SelectSidDocument()
		{
			SidSpecSelectorViewModel sidSpecSelector = null;

			try
			{
				sidSpecSelector = new SidSpecSelectorViewModel(_serviceProvider);
				bool? dialogResult = _userInteraction.ShowDialog(sidSpecSelector);
				// Both false and null, a closed dialog, count as cancel.
				if (dialogResult != true)
				{
					sidSpecSelector.Dispose();
					return null;
				}

				ISidDocument result = sidSpecSelector.SidDocument;
				// The SID document is read before the view model is disposed.
				sidSpecSelector.Dispose();
				return result;
			}
			catch (FormatException)
			{
				sidSpecSelector?.Dispose();
				// Only a FormatException is caught here. The caption is the entry assembly's
				// product name and is null if that attribute is absent.
				_userInteraction.InformUser(System.Reflection.CustomAttributeExtensions.GetCustomAttribute<System.Reflection.AssemblyProductAttribute>(System.Reflection.Assembly.GetEntryAssembly())?.Product, "Error: unable to open SID file. Check the diagnostics log for more information.");
				return null;
			}
		}
	}
}
