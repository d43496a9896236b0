/*
 * Designs a Page, the root of the designer tree: it is built with no parent designer and with a
 * parent stack that PagesViewModel derives from the page in the element's Tag. Change aggregation
 * and change operations are passed straight to the page node, so child designers whose calls reach
 * this designer record their edits on the page. The page draws no outline, selection or sharing
 * adorners and can be focused but not dragged. When the view model switches to another page, it
 * reloads itself for that page and selects itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Navigation;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKitWpf.Tool;
using Obtanix.ToolKitWpf.ToolDesigner.Adorners;
using Page = Obtanix.ToolKit.Tool.Page;

namespace Obtanix.ToolKitWpf.ToolDesigner.Designers
{
    /// <summary>
    /// This class provides the logic for handling design time behaviors for a Page container
    /// </summary>
    public class PageDesigner : NodeSwitchingContainerDesigner
    {
		//*****************************************************************************

		private readonly FrameworkElement _element;
		/// <summary>
		/// Used again in OnContainerNodeChanged to build the parent stack for whichever page is
		/// newly shown.
		/// </summary>
		private readonly PagesViewModel _pagesViewModel;
        private readonly SelectionService _selectionService;
        /// <summary>
        /// Consulted when the page switches, to skip re-selecting the page while navigation or a
        /// clear is in progress.
        /// </summary>
        private readonly ToolKitSelectionService _toolKitSelectionService;
        private bool _focusableState;

        //*****************************************************************************
        public PageDesigner(Panel element,
            IContainerViewModel viewModel,
            PagesViewModel pagesViewModel,
            SelectionService selectionService,
            ToolKitSelectionService toolKitSelectionService,
            WpfPresentationFactoryBase presentationFactory,
            IServiceProvider serviceProvider, IUserInteraction userInteraction) :
            base(element, viewModel, selectionService, null, pagesViewModel.GetParentPageContainerStack(element.Tag as Page), presentationFactory, serviceProvider, userInteraction)
        {
            _element = element;
            _pagesViewModel = pagesViewModel;
            _selectionService = selectionService;
            // Any selection left over from earlier design work is cleared when a page designer is
            // created.
            _selectionService?.ClearSelection();
            _toolKitSelectionService = toolKitSelectionService;

			// set focusable to true so this element can be focused
			// and mouse over highlights are shown however record the
			// current value of focusable so we can restore it on disposal
			_focusableState = _element.Focusable;
			_element.Focusable = true;
            _element.Focus();
		}

        //*****************************************************************************
        public override void Dispose()
		{
            // Puts back the value recorded in the constructor, so the element leaves design mode
            // exactly as focusable as it was.
            _element.Focusable = _focusableState;
            base.Dispose();
        }

        //*****************************************************************************
        public override void BeginAggregatingChangeOperations(string aggregateName)
        {
			// Aggregation goes to the page node rather than to a parent designer, since a page
			// designer is created without one.
			PageNode.BeginAggregatingChangeOperations(aggregateName);
		}

		//*****************************************************************************
		public override void EndAggregatingChangeOperations()
        {
			PageNode.EndAggregatingChangeOperations();
		}

		//*****************************************************************************
		public override void AddChangeOperation(Obtanix.ToolKit.Tool.UndoRedo.IChangeOperation changeOperation)
        {
			PageNode.AddChangeOperation(changeOperation);
		}

		//*****************************************************************************
		protected override void AddOutlineAdorner(AdornerLayer adornerLayer)
        {
		}

		//*****************************************************************************
		protected override void RemoveOutlineAdorner(AdornerLayer adornerLayer)
        {
		}

		//*****************************************************************************
		protected override void AddSelectionAdorner(AdornerLayer adornerLayer, SelectionAdorner selectionAdorner)
        {
		}

		//*****************************************************************************
		protected override void RemoveSelectionAdorner(AdornerLayer adornerLayer)
        {
		}

		//*****************************************************************************
		protected override void OnContainerNodeChanged(IToolGraphNode newGraphNode)
		{
			// Unlike the base handler, which reuses a copy of this designer's current parent
			// stack, the stack is rebuilt for the new page, which is also loaded as this
			// designer's own graph node.
			LoadContainerNode(newGraphNode, _pagesViewModel.GetParentPageContainerStack(newGraphNode as Page));
            LoadGraphNode(newGraphNode);
            // During navigation or a selection clear the current selection is left alone;
            // otherwise the new page becomes the only selected item.
            if (!_toolKitSelectionService.NavigationOrClearInProcess)
            {
                _selectionService?.ClearSelection();
                _selectionService?.Select(this);
            }
		}

        //*****************************************************************************
        protected override void AddSharingAdorner()
        {
        }

        //*****************************************************************************
        protected override void RemoveSharingAdorner()
        {
        }

		//*****************************************************************************
		protected override bool CanParent(IControlDescriptor[] descriptors)
		{
			// Returns false as soon as one descriptor is refused or no page is loaded; an empty
			// array returns true.
			foreach(IControlDescriptor d in descriptors)
			{
				if (PageNode == null || !PageNode.CanParent(d))
				{
                    return false;
                }
            }
            return true;
        }

		//*****************************************************************************
		protected override void MouseDownOccurred(MouseButtonEventArgs e)
        {
            // With multiselect on, the base container handling runs; otherwise the mouse state is
            // captured without the base drag setup and the page alone is selected.
            if (IsMultiselectEnabled)
                base.MouseDownOccurred(e);
            else
            {
                // similar to the logic taken from container designer
                // but don't call mouse initialization on the base
                // want page to be focusable but not draggable
                CaptureStateOnMouseDown(e);

                _selectionService?.ClearSelection();
                _selectionService?.Select(this);
            }
        }

		//*****************************************************************************
		private Page PageNode { get { return (Page)GraphNode; } }
    }
}
