using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// This class handles the component properties grid,
	/// and automatically responds to selection changed
	/// </summary>
	class ComponentPropertiesGridController : IDisposable
	{
		#region Fields (4)

		/// <summary>
		/// These controls are owned by the caller. This class only wires events and sets properties
		/// on them.
		/// </summary>
		private PropertyGrid _componentPropertyGrid;
		private ImageLinkLabel _selectNextComponentLinkLabel;
		private ISelectionService _currentSelectionService;
		/// <summary>
		/// One controller can follow several design surfaces. It keeps every service it subscribed
		/// to so Dispose can detach from each.
		/// </summary>
		private List<ISelectionService> _selectionServices = new List<ISelectionService>();

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentPropertiesGridController"/> class.
		/// </summary>
		/// <param name="componentPropertyGrid">The component property grid.</param>
		/// <param name="selectNextComponentLinkLabel">The select next component link label.</param>
		public ComponentPropertiesGridController(PropertyGrid componentPropertyGrid, ImageLinkLabel selectNextComponentLinkLabel)
		{
			_componentPropertyGrid = componentPropertyGrid;
			_selectNextComponentLinkLabel = selectNextComponentLinkLabel;
			// The link's enabled state is set in OnSelectionChanged. The click handler relies on
			// it being enabled only when one control sits inside an IControlCollectionService
			// parent.
			_selectNextComponentLinkLabel.Click += new EventHandler(_selectNextComponentLinkLabel_Click);
		}

		#endregion Constructors

		#region Methods (6)

		// Public Methods (2) 

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			foreach (ISelectionService serv in _selectionServices)
			{
				// Detaching with a new delegate works because delegates to the same method on the
				// same instance compare equal.
				serv.SelectionChanged -= new EventHandler(OnSelectionChanged);
			}
			_selectionServices.Clear();
			_componentPropertyGrid = null;
		}

		/// <summary>
		/// Adds the selection service.
		/// </summary>
		/// <param name="selectionService">The selection service.</param>
		public void AddSelectionService(ISelectionService selectionService)
		{
			// The duplicate check keeps a service from being subscribed twice, which would update
			// the grid twice per change.
			if (_selectionServices.Contains(selectionService))
			{
				return;
			}

			_selectionServices.Add(selectionService);
			selectionService.SelectionChanged += new EventHandler(OnSelectionChanged);
		}

		// Private Methods (4) 

		/// <summary>
		/// Sets the selected control.
		/// </summary>
		/// <param name="control">The control.</param>
		private void SetSelectedControl(object control)
		{
			// A non-Control selection, including null, leaves the grid without a site.
			_componentPropertyGrid.SelectedObject = control;
			// Setting the grid's site to the control's site lets the grid reach the designer
			// services of the surface the control lives on.
			_componentPropertyGrid.Site = control is Control ? ((Control)control).Site : null;
		}

		/// <summary>
		/// Sets the selected controls.
		/// </summary>
		/// <param name="controls">The controls.</param>
		private void SetSelectedControls(object[] controls)
		{
			// Callers must pass at least one element. The site is taken from the first control
			// only, even when the selection spans several.
			_componentPropertyGrid.SelectedObjects = controls;
			_componentPropertyGrid.Site = controls[0] is Control ? ((Control)controls[0]).Site : null;
		}

		/// <summary>
		/// Update the properties grid based on the selection from the selection service
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void OnSelectionChanged(object sender, EventArgs e)
		{
			// Whichever service raised the event becomes current. The link's click handler then
			// acts on the surface that changed last, and the sender must be an ISelectionService.
			_currentSelectionService = sender as ISelectionService;

			// if no items are selected, deselect the item
			if (_currentSelectionService.SelectionCount == 0)
			{
				SetSelectedControl(null);
			}
			else
			{
				// The array is sized from SelectionCount before copying, so the count and the
				// collection returned must agree.
				object[] controls = new object[_currentSelectionService.SelectionCount];
				_currentSelectionService.GetSelectedComponents().CopyTo(controls, 0);
				SetSelectedControls(controls);
			}

			// Update the component hierarchy link label 
			Control primarySelectedControl = _currentSelectionService.PrimarySelection as Control;
			// The && short-circuits, so Parent is read only when exactly one component is
			// selected and it is a Control. With several selected, or none, the link is disabled.
			_selectNextComponentLinkLabel.Enabled = _currentSelectionService.SelectionCount == 1 && primarySelectedControl != null && primarySelectedControl.Parent is IControlCollectionService;
		}

		/// <summary>
		/// Selects the next child in the tool hierarchy.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void _selectNextComponentLinkLabel_Click(object sender, EventArgs e)
		{
			// This uses the service that raised the last selection change. The cast of Parent
			// holds because the link is enabled only when the parent implements
			// IControlCollectionService.
			Control selectedControl = _currentSelectionService.PrimarySelection as Control;

			((IControlCollectionService)selectedControl.Parent).SelectNextControl(_currentSelectionService);
		}

		#endregion Methods
	}
}
