/*
 * Feeds a property grid from two selection sources: the ISelectionService instances registered
 * from several service providers, and the ToolKitSelectionService that the tool tree uses. Each
 * registered service reports changes to OnSelectionChanged, and the service that raised the last
 * change becomes current. A change in the tree selection rebuilds the grid's objects. Controls and
 * tree selections are merged only when they describe the same items; otherwise the grid is
 * cleared.
 */
using Obtanix.Drawing.TypeDescriptors;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Design.ToolTree;
using Obtanix.ToolKit.Tool;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;

namespace Obtanix.ToolKit.Win.ToolDesigner
{
	public class ToolExplorerPanelViewModel : Design.ToolExplorerPanelViewModel
	{
		#region Fields
		private readonly ToolKitSelectionService _toolKitSelectionService;
		private ISelectionService _currentSelectionService;
		/// <summary>
		/// Holds each service that is subscribed to, so Dispose can detach the handler from every
		/// one.
		/// </summary>
		private List<ISelectionService> _selectionServices = new List<ISelectionService>();
		#endregion Fields

		#region Construction
		public ToolExplorerPanelViewModel(ToolTreeFactory treeFactory, ToolKitSelectionService toolKitSelectionService, IUserInteraction userInteraction, IServiceProvider serviceProvider)
				: base(treeFactory, toolKitSelectionService, userInteraction)
		{
			_toolKitSelectionService = toolKitSelectionService;
			// Assignment rather than +=, so this replaces any handler already stored on the
			// service.
			_toolKitSelectionService.SelectionChanged = ToolKitSelectionServiceSelectionChanged;
		}

		public override void Dispose()
		{
			foreach (var service in _selectionServices)
			{
				service.SelectionChanged -= OnSelectionChanged;
			}
			_selectionServices.Clear();
			base.Dispose();
		}
		#endregion Construction

		#region Methods
		public override void AddSelectionService(IServiceProvider serviceProvider)
		{
			// A service already in the list is ignored, so no second handler is attached.
			var newService = (ISelectionService)serviceProvider.GetService(typeof(ISelectionService));
			if (_selectionServices.Contains(newService)) { return; }

			_selectionServices.Add(newService);
			newService.SelectionChanged += OnSelectionChanged;

			// Only the first service added becomes current here; later ones become current when
			// they raise SelectionChanged.
			if (_currentSelectionService == null)
			{
				_currentSelectionService = newService;
			}
		}

		public override void UpdateCurrentSelectionService(ISelectionService selectionService)
		{
			OnSelectionChanged(selectionService, null);
			SetSelectedControls();
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			_currentSelectionService = sender as ISelectionService;
			// The site is taken only when the primary selection is a Windows Forms Control; any
			// other selection sets it to null.
			PropertiesSite = _currentSelectionService.PrimarySelection is System.Windows.Forms.Control
					? (_currentSelectionService.PrimarySelection as System.Windows.Forms.Control).Site
					: null;
		}

		private void SetSelectedControls()
		{
			// SelectedObject is cleared before SelectedObjects is assigned, so no object from the
			// previous selection stays on the grid.
			SelectedObject = null; //Reset the property grid
			if (PropertyGridCanDisplayAllSelections)
			{
				SelectedObjects = AllSelections;
			}
			else
			{
				SelectedObjects = null; //Reset the property grid
			}
		}

		private void ToolKitSelectionServiceSelectionChanged()
		{
			SetSelectedControls();
		}
		#endregion Methods

		#region Properties

		private object[] AllSelections
		{
			get
			{ 
				var list = new List<object>();
				foreach (var control in _currentSelectionService.GetSelectedComponents())
				{
					list.Add(control);
				}

				if (_toolKitSelectionService.CurrentSelections != null)
				{
					// Pages are skipped, as is any tree selection already shown through a selected
					// control's Tag, so no item shows up twice.
					list.AddRange(_toolKitSelectionService.CurrentSelections.Where(selection => !(selection is Page) && !SelectedComponentsContainsDescriptor(selection)));
				}
				// An empty result gives null, not an empty array.
				return list.Count == 0 ? null : list.ToArray();
			}
		}

		private bool PropertyGridCanDisplayAllSelections
		{
			get
			{
				var selections = _toolKitSelectionService.CurrentSelections;
				// Example: two controls selected and three tree selections means the counts
				// differ, so this is false. With no control selected the count test is skipped.
				if (selections == null
					|| ((_currentSelectionService.SelectionCount > 0)
					&& (_currentSelectionService.SelectionCount != selections.Length)))
				{ return false; }

				foreach (System.Windows.Forms.Control control in _currentSelectionService.GetSelectedComponents())
				{
					// Matching compares references, so every selected control's Tag must be one of
					// the tree selections, or this is false.
					if (selections.FirstOrDefault(selection => control.Tag == selection) == null) { return false; }
				}

				return true;
			}
		}

		private bool SelectedComponentsContainsDescriptor(object controlDescriptor)
		{
			foreach (System.Windows.Forms.Control control in _currentSelectionService.GetSelectedComponents())
			{
				if (control.Tag == controlDescriptor) { return true; }
			}

			return false;
		}

		#endregion Properties

	}
}
