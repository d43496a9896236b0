/*
 * Reports tool elements whose parameter has no descriptor in the sid specifications. RunValidation
 * drives the three-argument callback, which passes the ToolDeviceToSidSpecificationsMaps down
 * through ValidateSubNodes so that every node is looked up against the same maps. Parameter
 * associates are reported at the search info of their visible node. Page container visibility
 * configurations are reported once for each parent path to each affected page or folder. The
 * warning text reaches the SidWarningProviderToolValidationRule base through the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class ParameterNotFoundInSidToolValidationRule : SidWarningProviderToolValidationRule
    {
        #region Members

        /// <summary>
        /// Handed to the base class as this rule's warning text.
        /// </summary>
        private const string ValidationWarningMessage =
            "'Parameter not found' validation while one or more specification is unavailable could return large amount of validation results.";

        #endregion

        #region Properties

        public ParameterNotFoundInSidToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults, ValidationWarningMessage)
        {

        }

        public override string ShortDescription
        {
            get { return "Parameter not found in sid"; }
        }

        public override string Description
        {
            get { return "Parameter not found in sid document."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display tool elements that are connected with parameters not found in associated sid document."; }
        }

        #endregion

        #region Methods

        public override IEnumerable<IValidationResult> Validate()
        {
            RunValidation(Validate);
            return _validationResults;
        }

        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
        {
            if (node is IParameterAssociate parameterAssociate && CanValidate(node))
            {
                ToolParameterName toolParamName = GetToolParameterName(parameterAssociate);

                // A null descriptor is the not-found case; any returned descriptor means the
                // parameter exists.
                if (toolDeviceToSidSpecificationsMaps.Descriptor(toolParamName) == null)
                {
                    // The result, together with its name and image, comes from the search info
                    // that GetVisibleToolGraphNodeSearchInfo returns, not from the node itself.
                    ToolGraphNodeSearchInfo visibleNodeSearchInfo = GetVisibleToolGraphNodeSearchInfo(node, parents);
                    string name = GetNodeDisplayName(visibleNodeSearchInfo);
                    string validationMessage = string.Empty;

                    if (!string.IsNullOrWhiteSpace(name))
                        validationMessage = $"Parameter name '{toolParamName.ParameterName.ToString()}' not found in sid for '{name}' component.";
                    else
                        validationMessage = $"Parameter name '{toolParamName.ParameterName.ToString()}' not found in sid.";

                    _validationResults.Add(new ValidationResult(typeof(ParameterNotFoundInSidToolValidationRule),
                        visibleNodeSearchInfo, validationMessage, GetImageResourceKey(visibleNodeSearchInfo)));
                }
            }
            else if (node is PageContainersVisibilityConfiguration pageContainersVisibilityConfiguration)
            {
                ValidatePageContainersVisibility(pageContainersVisibilityConfiguration, parents, toolDeviceToSidSpecificationsMaps);
            }
            
            ValidateSubNodes(node, parents, toolDeviceToSidSpecificationsMaps, (n, p, s) =>
            {
                Validate(n, p, s);
            });
        }

        private void ValidatePageContainersVisibility(PageContainersVisibilityConfiguration pageContainersVisibilityConfiguration,
            Stack<IToolGraphNode> parents, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps)
        {
            // The visibility parameter is looked up once. Only when it is missing are the listed
            // containers resolved and reported.
            if (toolDeviceToSidSpecificationsMaps.Descriptor(pageContainersVisibilityConfiguration.ToolParameterName) == null)
            {
                // The first view in stack enumeration order resolves the container guids.
                var baseView = parents.FirstOrDefault(p => p is BaseView) as BaseView;

                foreach (var containerGuid in pageContainersVisibilityConfiguration.Guids)
                {
                    var pageContainer = baseView.GetPageContainer(containerGuid);

                    // Guids that resolve to no container are passed over without a result.
                    if (pageContainer != null)
                    {
                        // Containers that are not a Page are labelled 'Folder' in the message.
                        string validationMessage = $"{((pageContainer is Page) ? "Page" : "Folder")} '{pageContainer.Name}' Visibility Configuration parameter '{pageContainersVisibilityConfiguration.ToolParameterName.ToString()}' not found in sid.";
                        string imageResourceKey = GetImageResourceKey(pageContainer);

                        // One result is added per path from GetParentStacks, so a container
                        // reached by two paths gets two results with the same message.
                        foreach (var parentStack in GetParentStacks(pageContainer, baseView))
                        {
                            _validationResults.Add(new ValidationResult(typeof(ParameterNotFoundInSidToolValidationRule),
                                new PageContainerToolGraphNodeSearchInfo(pageContainer, new Stack<IToolGraphNode>(parentStack)), validationMessage, imageResourceKey));
                        }
                    }
                }
            }
        }

        private bool CanValidate(IToolGraphNode node)
        {
            // A DoubleValueSourceDescriptor is checked only when its Source is Parameter. Every
            // other node type passes.
            if (node is DoubleValueSourceDescriptor doubleValueSourceDescriptor)
            {
                if (doubleValueSourceDescriptor.Source != ValueSource.Parameter)
                    return false;
            }

            return true;
        }
        #endregion
    }
}
