/*
 * Reports every visible parameter of each sid specification, in each view, that no node of the
 * tool graph references. Validate first collects the parameter names used in the graph, grouped
 * under their enclosing view. It then compares each view's specifications against that record and
 * adds one grouped result for each parameter that was not referenced. GetExportData turns this
 * rule's results into rows of group name and message. The inherited warning support signals when
 * some device map still has unassigned sids.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class SidParametersNotUsedToolValidationRule : SidWarningProviderToolValidationRule
    {
        /// <summary>
        /// Passed to the base as the text of the warning raised while not all sids are assigned.
        /// </summary>
        private const string ValidationWarningMessage = "Unable to add 'Unused sid parameters' validation results for unavailable specifications.";
        /// <summary>
        /// Names referenced by graph nodes, keyed by their enclosing view. Every occurrence is
        /// appended, so lists can hold duplicates, which only matters for Contains lookups.
        /// </summary>
        private readonly Dictionary<BaseView, List<ToolParameterName>> _usedViewParameterNames = new Dictionary<BaseView, List<ToolParameterName>>();
        public SidParametersNotUsedToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults) : base(toolDocument, isSelected, showResults, ValidationWarningMessage)
        {
        }

        public override string ShortDescription => "Unused param";

        public override string Description => "Sid parameter not used in tool.";

        public override string ExtendedDescription => "Rule display all parameters defined in the service interface definition, but not referenced at least once in the service tool. Results are grouped by sid specification used in each view.";

        public override IEnumerable<IValidationResult> Validate()
        {
            // Required because the same rule instance can run repeatedly; stale names from an
            // earlier run would hide parameters that are now unused.
            _usedViewParameterNames.Clear();
            
            RunValidation(Validate);
            AddValidationResults();
            
            // Results are ordered by the string form of each result's CustomData.
            return _validationResults.OrderBy(r => r.CustomData.ToString());
        }

        /// <summary>
        /// Called for each node of the tool graph; parents holds the node's ancestors.
        /// </summary>
        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            if (node is IParameterAssociate parameterAssociate)
            {
                // Stack enumeration starts from the top, so this picks the first BaseView found
                // from the top of the stack. Offline editor button descriptors are excluded even
                // though they match BaseView.
                var baseView = parents.FirstOrDefault(p => p is BaseView && !(p is OfflineEditorButtonDescriptor)) as BaseView;
                if (_usedViewParameterNames.ContainsKey(baseView))
                {
                    _usedViewParameterNames[baseView].Add(GetToolParameterName(parameterAssociate));
                }
                else
                {
                    _usedViewParameterNames.Add(baseView, new List<ToolParameterName> { GetToolParameterName(parameterAssociate) });
                }
            }
            // Recursion into children happens whether or not this node was a parameter associate,
            // so nested references are found at any depth.
            ValidateSubNodes(node, parents, (n, p) => Validate(n, p));
        }

        private void AddValidationResults()
        {
            foreach (var view in _toolDocument.AllViews)
            {
                foreach (ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap in view.ToolDeviceToSidSpecificationsMaps)
                {
                    foreach (SidDescriptionToSidDocumentMap sidDescriptionToSidSpecificationMap in toolDeviceToSidSpecificationsMap.SidDescriptionToSidDocumentMaps)
                    {
                        // A view with no recorded names referenced nothing, so every visible
                        // parameter of every specification in it is reported.
                        if (!_usedViewParameterNames.ContainsKey(view))
                        {
                            foreach (IParameterDescriptor parameter in sidDescriptionToSidSpecificationMap.VisibleParameters)
                            {
                                AddValidationResults(parameter.Name, view, toolDeviceToSidSpecificationsMap, sidDescriptionToSidSpecificationMap);
                            }
                        }
                        else
                        {
                            var usedParameters = _usedViewParameterNames[view];
                            foreach (IParameterDescriptor parameter in sidDescriptionToSidSpecificationMap.VisibleParameters)
                            {
                                // The lookup key combines the device map name with the parameter
                                // name. A parameter counts as used only if it was referenced under
                                // this same device map; Contains relies on ToolParameterName's
                                // equality.
                                if (!usedParameters.Contains(new ToolParameterName(toolDeviceToSidSpecificationsMap.Name, parameter.Name)))
                                {
                                    AddValidationResults(parameter.Name, view, toolDeviceToSidSpecificationsMap, sidDescriptionToSidSpecificationMap);
                                    
                                }
                            }
                        }
                    }
                }
            }
        }

        private void AddValidationResults(ParameterName parameterName, BaseView view, ToolDeviceToSidSpecificationsMap toolDeviceToSidSpecificationsMap, SidDescriptionToSidDocumentMap sidDescriptionToSidSpecificationMap)
        {
            var validationMessage = $"Sid parameter '{parameterName}' not found.";
            // Results are grouped under "Unused sid parameters", with a path of view name, device
            // map name and specification, and carry the parameter name.
            _validationResults.Add(new CustomGroupValidationResult(typeof(SidParametersNotUsedToolValidationRule), null, validationMessage, null, "Unused sid parameters", new []
            {
                view.Name.ToString(),
                toolDeviceToSidSpecificationsMap.Name.ToString(),
                sidDescriptionToSidSpecificationMap.Specification
            }, parameterName));
        }

        public override IEnumerable<string[]> GetExportData(IEnumerable<IValidationResult> validationResults)
        {
            // Rows are appended after the base rule's template rows.
            var templateArray = CreateBaseExportDataTemplate();

            // The incoming results may come from other rules, so only this rule's type is kept.
            // Rows are sorted by FullStackDisplayName, then GroupName.
            foreach (var validationResult in validationResults.Where(r => r.RuleType == GetType()).OrderBy(r=>r.FullStackDisplayName).ThenBy(r=>r.GroupName))
            {
                templateArray.Add(new [] { validationResult.GroupName, validationResult.ValidationMessage });
            }
           
            return templateArray;
        }
    }
}
