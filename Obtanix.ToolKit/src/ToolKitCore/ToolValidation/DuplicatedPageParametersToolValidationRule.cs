/*
 * Finds pages on which more than one component is bound to the same tool parameter, and reports
 * each of those components. Validate clears the per-page map and walks the tool graph through
 * RunValidation. For each parameter-associated node it records the node under its page and
 * parameter name. AddValidationResults then emits a CustomGroupValidationResult for every node in
 * a bucket that holds two or more nodes. Subtrees under a SwitchablePanel are never visited.
 * GetExportData turns those results into table rows, sorted by group and display name.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class DuplicatedPageParametersToolValidationRule : ToolValidationRule
    {
        /// <summary>
        /// Maps each page to its parameter names, and each name to the nodes bound to it on that
        /// page. The map persists between calls, so Validate clears it before each walk.
        /// </summary>
        private Dictionary<Page, Dictionary<ToolParameterName, List<ValidationEntry>>> _pageValidationEntries = new Dictionary<Page, Dictionary<ToolParameterName, List<ValidationEntry>>>();

        public DuplicatedPageParametersToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {
        }

        public override string ShortDescription
        {
            get { return "Multiple page components"; }
        }

        public override string Description
        {
            get { return "Multiple components associated with the same sid parameter on the same page."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display components associated with the same sid parameter on the same page excluding components contained within switchable panels."; }
        }

        /// <summary>
        /// Order matters here. Clearing first keeps nodes from a previous run out of the counts,
        /// and the walk must finish building the map before AddValidationResults reads it.
        /// </summary>
        public override IEnumerable<IValidationResult> Validate()
        {
            _pageValidationEntries.Clear();

            RunValidation(Validate);

            AddValidationResults();

            return _validationResults;
        }

        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            // Returning before ValidateSubNodes skips the panel's whole subtree, not just the
            // panel itself.
            if (node is SwitchablePanel)
            {
                return;
            }

            IParameterAssociate parameterAssociate = node as IParameterAssociate;
            if (parameterAssociate != null && CanValidate(node))
            {
                ToolParameterName toolParamName = GetToolParameterName(parameterAssociate);

                // FirstOrDefault takes the first Page in the Stack's enumeration order, which
                // starts from the most recently pushed ancestor.
                Page page = parents.FirstOrDefault(p => p is Page) as Page;

                if (_pageValidationEntries.Keys.Contains(page))
                {
                    // This branch handles a parameter already seen on this page. The node is added
                    // only if it is not already listed, so visiting the same node twice does not
                    // count as a duplicate.
                    if (_pageValidationEntries[page].Any(c => c.Key.Equals(toolParamName)))
                    {
                        List<ValidationEntry> parameterEntries = _pageValidationEntries[page][toolParamName];

                        if (!parameterEntries.Any(e => e.ToolGraphNode.Equals(node)))
                        {
                            parameterEntries.Add(GetValidationEntry(node, parents));
                        }
                    }
                    else
                    {
                        // This is the first node for the parameter on a page that is already
                        // known, so it starts a new one-entry bucket.
                        List<ValidationEntry> validationEntries = new List<ValidationEntry> { GetValidationEntry(node, parents) };
                        _pageValidationEntries[page].Add(toolParamName, validationEntries);
                    }
                }
                else
                {
                    // This is the first node seen on the page, so both levels of the map are
                    // created here.
                    Dictionary<ToolParameterName, List<ValidationEntry>> parameterNameToValidationEntry = new Dictionary<ToolParameterName, List<ValidationEntry>>();
                    List<ValidationEntry> validationEntries = new List<ValidationEntry> { GetValidationEntry(node, parents) };
                    parameterNameToValidationEntry.Add(toolParamName, validationEntries);
                    _pageValidationEntries.Add(page, parameterNameToValidationEntry);
                }
            }

            // Recursion continues into the children for every node except a SwitchablePanel,
            // including nodes that are not parameter associates.
            ValidateSubNodes(node, parents, (n, p) =>
            {
                Validate(n, p);
            });
        }

        /// <summary>
        /// Returns true for every node except a DoubleValueSourceDescriptor whose Source is
        /// anything other than ValueSource.Parameter.
        /// </summary>
        private bool CanValidate(IToolGraphNode node)
        {
            DoubleValueSourceDescriptor doubleValueSource = node as DoubleValueSourceDescriptor;
            if (doubleValueSource != null && doubleValueSource.Source != ValueSource.Parameter)
            {
                //Can only validate parameters
                return false;
            }

            return true;
        }

        private void AddValidationResults()
        {
            foreach (var pageEntries in _pageValidationEntries)
            {
                foreach (var parameterEntries in pageEntries.Value)
                {
                    // Only buckets with two or more nodes are reported, and each node in such a
                    // bucket gets its own result. For example, three gauges on one page bound to
                    // the same parameter give three results.
                    if (parameterEntries.Value.Count > 1)
                    {
                        foreach (ValidationEntry validationEntry in parameterEntries.Value)
                        {
                            string nodeName = GetNodeDisplayName(validationEntry.NodeSearchInfo);
                            string validationMessage = string.Empty;

                            if (!string.IsNullOrWhiteSpace(nodeName))
                            {
                                validationMessage = string.Format("Component '{0}' associated with '{1}' parameter found.", nodeName, parameterEntries.Key);
                            }
                            else
                            {
                                validationMessage = string.Format("Component associated with '{0}' parameter found.", parameterEntries.Key);
                            }

                            // The main group is the view name, and the group is "PageName |
                            // Parameter". The ToolParameterName itself goes into CustomData so
                            // that GetExportData can read the parameter name back.
                            _validationResults.Add(new CustomGroupValidationResult(typeof(DuplicatedPageParametersToolValidationRule), validationEntry.NodeSearchInfo, validationMessage, validationEntry.ImageResourceKey, validationEntry.NodeSearchInfo.ViewName, new string[] { validationEntry.NodeSearchInfo.PageName, parameterEntries.Key.ToString() }, parameterEntries.Key));
                        }
                    }
                }
            }
        }

        protected override ValidationEntry GetValidationEntry(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            ToolGraphNodeSearchInfo nodeSearchInfo = GetVisibleToolGraphNodeSearchInfo(node, parents);

            return new ValidationEntry(node, nodeSearchInfo, GetImageResourceKey(nodeSearchInfo));
        }

        /// <summary>
        /// CustomData holds the ToolParameterName that AddValidationResults set, so its ToString is
        /// the parameter text. A result without custom data yields an empty string.
        /// </summary>
        private string GetParameterName(IValidationResult validationResults)
        {
            if (validationResults.CustomData != null)
            {
                return validationResults.CustomData.ToString();
            }

            return string.Empty;
        }

        public override IEnumerable<string[]> GetExportData(IEnumerable<IValidationResult> validationResults)
        {
            List<string[]> exportData;

            var headers = new List<string[]>() { new string[] { EntryReferenceReportColumnName, "Page", "Parameter name", ValidationMessageReportColumnName } };
            exportData = headers;

            // The rows are filtered to this rule's results, then sorted by group and then by
            // display name. The Cast relies on AddValidationResults creating only
            // CustomGroupValidationResult instances for this rule type.
            CustomGroupValidationResult[] customGroupValidationResults = validationResults.Where(r => r.RuleType == GetType()).OrderBy(r => r.GroupName).ThenBy(r => r.FullStackDisplayName).Cast<CustomGroupValidationResult>().ToArray();
            foreach (CustomGroupValidationResult customValidationResult in customGroupValidationResults)
            {
                string parameterName = GetParameterName(customValidationResult);

                // The page column is rebuilt by removing " | Parameter" from the group name. For
                // example, view "View1", group "Main | Speed" and parameter "Speed" give "View1 |
                // Main".
                exportData.Add(new string[] { FormatExportDataEntry(customValidationResult.FullStackDisplayName),
                                              customValidationResult.MainGroupName + " | " + customValidationResult.GroupName.Replace(" | " + parameterName, string.Empty),
                                              parameterName,
                                              FormatExportDataEntry(customValidationResult.ValidationMessage) });
            }

            return exportData;
        }
    }
}
