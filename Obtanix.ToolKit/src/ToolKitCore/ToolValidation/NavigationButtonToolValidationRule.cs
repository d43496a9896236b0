/*
 * Reports navigation buttons whose action cannot work from where they sit. For each
 * NavigationButtonDescriptor, the traversal callback finds the enclosing view and page in the
 * parents stack and then switches on NavigationAction. A Page action must have every mapped target
 * resolve, a Next button must not sit on the view's last page, and a Previous button must not sit
 * on its first page. Findings are added to the shared _validationResults list through
 * GetValidationResult, and Validate returns that list after RunValidation.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class NavigationButtonToolValidationRule : ToolValidationRule
    {
        #region Properties

        public NavigationButtonToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {

        }

        public override string ShortDescription
        {
            get { return "Navigation button mappings"; }
        }

        public override string Description
        {
            get { return "Navigation button mappings."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display all navigation buttons having incorrect navigation action setup."; }
        }

        #endregion

        #region Methods

        public override IEnumerable<IValidationResult> Validate()
        {
            RunValidation(Validate);
            return _validationResults;
        }

        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            if (node is NavigationButtonDescriptor navigationButtonDescriptor)
            {
                // FirstOrDefault returns the first match in Stack enumeration order, which starts
                // at the most recently pushed entry. Either value is null when no ancestor of that
                // type is present.
                var containingView = parents.FirstOrDefault(p => p is BaseView) as BaseView;
                var containingPage = parents.FirstOrDefault(p => p is Page) as Page;

                if (navigationButtonDescriptor.NavigationAction == PageNavigationAction.Page)
                {
                    // Every view-to-page mapping is checked, so one button can produce one result
                    // for each target that does not resolve.
                    foreach (var viewToPageMap in navigationButtonDescriptor.ViewToPageGuidMappings)
                    {
                        // The mapping key is the view asked to resolve the page guid. A null
                        // result means that view holds no container with that guid.
                        var page = viewToPageMap.Key.GetPageContainer(viewToPageMap.Value);

                        if (page == null)
                        {
                            string validationMessage = $"Navigation Button '{navigationButtonDescriptor.DisplayName}' is navigating to page that not exists in the '{viewToPageMap.Key}'.";
                            _validationResults.Add(GetValidationResult(node, parents, validationMessage));
                        }
                    }
                }
                else if (navigationButtonDescriptor.NavigationAction == PageNavigationAction.Next)
                {
                    if (IsLastPageInView(containingView, containingPage))
                    {
                        string validationMessage = $"Navigation Button '{navigationButtonDescriptor.DisplayName}' is navigating to next page while button is on the last page of '{containingView}'.";
                        _validationResults.Add(GetValidationResult(node, parents, validationMessage));
                    }
                }
                else if (navigationButtonDescriptor.NavigationAction == PageNavigationAction.Previous)
                {
                    if (IsFirstPageInView(containingView, containingPage))
                    {
                        string validationMessage = $"Navigation Button '{navigationButtonDescriptor.DisplayName}' is navigating to previous page while button is on the first page of '{containingView}'.";
                        _validationResults.Add(GetValidationResult(node, parents, validationMessage));
                    }
                }
            }

            ValidateSubNodes(node, parents, (n, p) =>
            {
                Validate(n, p);
            });
        }

        /// <summary>
        /// Copies the parents stack so the stored path is unaffected by later pushes and pops
        /// during traversal.
        /// </summary>
        private ValidationResult GetValidationResult(IToolGraphNode node, Stack<IToolGraphNode> parents, string validationMessage)
        {
            return new ValidationResult(typeof(NavigationButtonToolValidationRule),
                new ToolGraphNodeSearchInfo(node, new Stack<IToolGraphNode>(parents)), validationMessage, GetImageResourceKey(node));
        }

        private bool IsLastPageInView(BaseView baseView, Page page)
        {
            // Only children whose exact type is Page are counted, so subclasses and other children
            // are left out. With sorted pages A, B and C, a Next button on C has index 2, which
            // equals 3 - 1, so it is reported.
            SortedNodeCollection pages = new SortedNodeCollection(baseView.Children.Where(x => x.GetType() == typeof(Page)).ToList());

            if (pages.IndexOf(page) == pages.Count - 1)
                return true;

            return false;
        }

        private bool IsFirstPageInView(BaseView baseView, Page page)
        {
            SortedNodeCollection pages = new SortedNodeCollection(baseView.Children.Where(x => x.GetType() == typeof(Page)).ToList());

            // The first page is flagged only when the document hides its home page. Otherwise a
            // Previous button at index 0 is not reported.
            if (_toolDocument.HideHomePage && pages.IndexOf(page) == 0)
                return true;

            return false;
        }

        #endregion
    }
}
