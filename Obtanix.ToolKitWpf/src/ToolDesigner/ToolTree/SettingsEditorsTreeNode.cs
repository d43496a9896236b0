/*
 * Root tree node listing one child per settings view of a ToolDocument, kept in step through the
 * document's SettingsViewAdded and SettingsViewRemoved events. Creating a child asks the user for
 * a SID file, adds a settings view for its specification and binds the document to the view's
 * first device map. Deleting closes any open editor through ISettingsManagerService before the
 * view is removed, and the removal event then drops and disposes the tree node. The constructor
 * subscribes before filling the tree, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolOptions;
using Obtanix.ToolKitWpf.ViewModels;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class SettingsEditorsTreeNode : ToolTreeNode
	{
        private readonly ToolDocument _toolDocument;
        private readonly ToolKitSelectionService _selectionService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private readonly ToolTreeFactory _toolTreeFactory;

        public SettingsEditorsTreeNode(ToolTreeFactory toolTreeFactory, ToolDocument toolDocument, ToolKitSelectionService selectionService, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            : base(() => "Settings Editors", "WindowsTreeXAML")
        {
            _toolTreeFactory = toolTreeFactory;
            _toolDocument = toolDocument;
            _selectionService = selectionService;
            _userInteraction = userInteraction;
            _serviceProvider = serviceProvider;
            _toolDocument.SettingsViewAdded += SettingsViewAdded;
            _toolDocument.SettingsViewRemoved += SettingsViewRemoved;

            InitializeTree();
        }

        public override void Dispose()
        {
            base.Dispose();
            _toolDocument.SettingsViewAdded -= SettingsViewAdded;
            _toolDocument.SettingsViewRemoved -= SettingsViewRemoved;
        }

		public override string CreateNewCommandToolTip => "Add new settings editor";
		public override string CreateNewCommandImageResourceKey => "AddWindowTreeXAML";

		public override void CreateNewSubItem()
		{
			ISidDocument sidDocument = SelectSidDocument();
			if (sidDocument == null)
			{
				return; // No .sid file was selected, no SID Editor will be added.
			}

            BaseView editorView = _toolDocument.AddSettingsView(sidDocument.Specification);
			// Only the first device map of the new view gets the chosen SID document.
			editorView.ToolDeviceToSidSpecificationsMaps.First().DefaultSidDescriptionToSidDocumentMap.SidDocument = sidDocument;
		}

		public override bool IsDeleteSupported => true;

		/// <summary>
		/// Closes an open editor before its view is removed.
		/// </summary>
		public override void Delete(ToolTreeNode node)
		{
			// Nodes of any other type are ignored.
			SettingsEditorTreeNode editorTreeNode = node as SettingsEditorTreeNode;
			if (editorTreeNode == null)
			{
				return;
			}
            // The editor is closed before RemoveSettingsView, so no open editor stays bound to a
            // removed view.
            ISettingsManagerService manager = (ISettingsManagerService)_serviceProvider.GetService(typeof(ISettingsManagerService));
			manager.CloseSettingsEditor(editorTreeNode.SettingsEditor);

			_toolDocument.RemoveSettingsView(editorTreeNode.SettingsEditor);
		}

		public override bool IsImportViewsSupported => true;

		public override void ImportViews()
		{
			// The using block disposes the view model once the dialog closes, whatever its result.
			using (ImportViewsViewModel viewModel = new ImportViewsViewModel(_toolDocument, _serviceProvider))
			{
				_userInteraction.ShowDialog(viewModel);
			}
		}

		public override bool IsMoveUpSupported => false;
		public override bool IsMoveDownSupported => false;

		public override void UserSelectionInDesignerChanged()
		{
			base.UserSelectionInDesignerChanged();
			// A change of selection in the designer clears this node's own tree selection.
			IsSelected = false;
		}

        private SettingsEditorTreeNode CreateSettingsEditorTreeNode(SettingsView view, ToolKitSelectionService selectionService, ToolDocument toolDocument)
        {
            return new SettingsEditorTreeNode(_toolTreeFactory, view, selectionService, toolDocument, this, UserInteraction);
        }

        protected override void OnSelectionChanged()
		{
			if (IsSelected)
			{
				_selectionService.Select(this);
			}
			else
			{
				_selectionService.Deselect(this);
			}
		}

		protected ToolKitSelectionService SelectionService => _selectionService;

		protected IUserInteraction UserInteraction => _userInteraction;

        /// <summary>
        /// Filled once at construction; later changes arrive through the document events.
        /// </summary>
        protected void InitializeTree()
        {
            foreach (SettingsView settingsView in _toolDocument.SettingsViews)
            {
                ChildNodes.Add(CreateSettingsEditorTreeNode(settingsView, SelectionService, _toolDocument));
            }
        }

		private void SettingsViewRemoved(SettingsView view)
		{
			// Finds the child whose graph node is the removed view.
			ToolTreeNode viewTreeNode = null;
			foreach (ToolTreeNode childView in ChildNodes)
			{
				if (childView is ToolGraphTreeNode && ((ToolGraphTreeNode) childView).GraphNode == view)
				{
					viewTreeNode = childView;
					break;
				}
			}

			ChildNodes.Remove(viewTreeNode);
			viewTreeNode.Dispose();
			// Selecting this root afterwards moves the selection off the removed node onto its
			// parent.
			IsSelected = true;
		}

		private void SettingsViewAdded(SettingsView view)
		{
			ChildNodes.Add(CreateSettingsEditorTreeNode(view, SelectionService, _toolDocument));
			// Expands the root so the new editor node is visible.
			IsExpanded = true;
		}

		/// <summary>
		/// Requests the user to select an sid file for the active settings editor.
		/// </summary>
		/// <returns>The selected SID document, or null if none was selected or it could not be opened</returns>
		private ISidDocument SelectSidDocument()
		{
            SidSpecSelectorViewModel sidSelectViewModel = null;
            // The view model is disposed on each return path, including the error path, where it
            // is still null if its constructor threw.
            try
			{
				// Prompt the user to select an sid file for the current project.
				sidSelectViewModel = new SidSpecSelectorViewModel(_serviceProvider);
                if (!_userInteraction.ShowDialog(sidSelectViewModel))
				{
					sidSelectViewModel.Dispose();
					return null;
				}

				ISidDocument sidDocument = sidSelectViewModel.SidDocument;
                sidSelectViewModel.Dispose();

                return sidDocument;
			}
			catch (FormatException)
			{
				sidSelectViewModel?.Dispose();
				// The message title is the entry assembly's product name, or null when there is no
				// entry assembly or product attribute.
				_userInteraction.InformUser(Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product, "Error: unable to open SID file. Check the diagnostics log for more information.");
				return null;
			}
		}
	}
}
