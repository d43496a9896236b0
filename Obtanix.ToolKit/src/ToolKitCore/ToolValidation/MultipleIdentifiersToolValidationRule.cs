/*
 * Finds sid parameters that different components bind to with different identifiers. The traversal
 * callback groups each component that is both a parameter associate and an identifier provider
 * under its ToolParameterName, keeping one entry per distinct identifier. After RunValidation has
 * walked the graph, AddValidationResults turns every group with two or more identifiers into
 * grouped results, which Validate sorts before returning them. GetExportData flattens those
 * results into report rows, with the header row first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class MultipleIdentifiersToolValidationRule : ToolValidationRule
    {
        #region Members

        /// <summary>
        /// Maps each parameter name to one entry per distinct identifier seen for it. For each
        /// identifier, the first component found is the one kept.
        /// </summary>
        private Dictionary<ToolParameterName, List<ValidationEntry>> _parameterNameValidationEntries = new Dictionary<ToolParameterName, List<ValidationEntry>>();

        #endregion

        #region Properties

        public MultipleIdentifiersToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {

        }

        public override string ShortDescription
        {
            get { return "Multiple identifiers"; }
        }

        public override string Description
        {
            get { return "Components that use more than one unique identifier for sid parameter in the service tool."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display all components having more than one unique identifier setup for associated sid parameter in the service tool."; }
        }

        #endregion

        #region Methods

        public override IEnumerable<IValidationResult> Validate()
        {
            // Without this clear, groups left over from an earlier run would be merged into this
            // run's results.
            _parameterNameValidationEntries.Clear();

            RunValidation(Validate);
            // This must run after RunValidation, because the groups are complete only once the
            // whole graph has been walked.
            AddValidationResults();

            // Sorting by GroupName and then FullStackDisplayName keeps the results for one
            // parameter together.
            return _validationResults
                .OrderBy(r => r.GroupName)
                    .ThenBy(r => r.FullStackDisplayName);
        }

        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            if (node is IParameterAssociate parameterAssociate)
            {
                // Only nodes that are both parameter associates and identifier providers are
                // grouped. All other nodes are just traversed.
                if (node is IComponentIdentifierProvider componentIdentifierProvider)
                {
                    ToolParameterName toolParameterName = GetToolParameterName(parameterAssociate);

                    // Keys are compared by ToolParameterName equality, so components bound to the
                    // same parameter share one list.
                    if (_parameterNameValidationEntries.Keys.Contains(toolParameterName))
                    {
                        List<ValidationEntry> validationEntries = _parameterNameValidationEntries[toolParameterName];

                        // An identifier already in the list is not added again, so the list length
                        // counts distinct identifiers. For identifiers 1, 1 and 2 on one
                        // parameter, the list ends with two entries.
                        if (CanAddValidationEntry(componentIdentifierProvider, validationEntries))
                            validationEntries.Add(GetValidationEntry(node, parents));
                    }
                    else
                    {
                        List<ValidationEntry> validationEntries = new List<ValidationEntry>()
                        {
                            GetValidationEntry(node, parents)
                        };

                        _parameterNameValidationEntries.Add(toolParameterName, validationEntries);    
                    }    
                }
            }
            
            ValidateSubNodes(node, parents, (n, p) =>
            {
                Validate(n, p);
            });
        }

        private bool CanAddValidationEntry(IComponentIdentifierProvider componentIdentifierProvider,
            List<ValidationEntry> validationEntries)
        {
            // Every stored node came in through the identifier-provider branch, so the cast yields
            // a provider. Identifiers are compared with Equals.
            if (!validationEntries.Select(v => v.ToolGraphNode as IComponentIdentifierProvider).Any(c => c.Identifier.Equals(componentIdentifierProvider.Identifier)))
                return true;

            return false;
        }

        private void AddValidationResults()
        {
            foreach (var entryItem in _parameterNameValidationEntries)
            {
                // A single entry means the parameter has one identifier, so it is not reported.
                // With two or more entries, each entry gets its own result; for example,
                // identifiers 1 and 2 yield two results.
                if (entryItem.Value.Count > 1)
                {
                    foreach (var item in entryItem.Value)
                    {
                        string entryReferenceName = $"Identifier '{GetIdentifierText(item)}' associated with parameter '{entryItem.Key}' found.";
                        _validationResults.Add(new CustomGroupValidationResult(typeof(MultipleIdentifiersToolValidationRule), 
                            item.NodeSearchInfo, entryReferenceName, item.ImageResourceKey, "Multiple identifiers", entryItem.Key.ToString()));
                    }
                }
            }
        }

        private string GetIdentifierText(ValidationEntry validationEntry)
        {
            return GetIdentifierText(validationEntry.ToolGraphNode);
        }

        /// <summary>
        /// Returns an empty string for null or for a node without an identifier, so the export
        /// column never holds null.
        /// </summary>
        private string GetIdentifierText(IToolGraphNode node)
        {
            if (node == null)
                return string.Empty;

            if (node is IComponentIdentifierProvider componentIdentifierProvider)
                return componentIdentifierProvider.Identifier.ToString();

            return string.Empty;
        }

        public override IEnumerable<string[]> GetExportData(IEnumerable<IValidationResult> validationResults)
        {
            List<string[]> entries = new List<string[]>();

            string[] headerEntry = new string[]
            {
                EntryReferenceReportColumnName,
                "Parameter name",
                "Identifier",
                ValidationMessageReportColumnName
            };

            entries.Add(headerEntry);

            // Only results produced by this rule type are exported, and each is cast to
            // ValidationResult so its search info can be read.
            foreach (ValidationResult validationResult in validationResults.Where(r => r.RuleType == GetType()).Cast<ValidationResult>())
            {
                // The column order matches the header, with GroupName under 'Parameter name'. A
                // missing NodeSearchInfo gives an empty identifier.
                string[] entry = new string[]
                {
                    FormatExportDataEntry(validationResult.FullStackDisplayName),
                    validationResult.GroupName,
                    GetIdentifierText(validationResult.NodeSearchInfo?.NodeToBeSearched),                  
                    FormatExportDataEntry(validationResult.ValidationMessage)
                };

                entries.Add(entry);
            }

            return entries;
        }

        #endregion
    }
}
