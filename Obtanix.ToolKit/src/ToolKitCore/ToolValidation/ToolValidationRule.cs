using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    /// <summary>
    /// Base of the rules that check a tool design: walks every view of the tool, depth first,
    /// handing each node to the rule with the stack of its parents (nearest parent on top), and
    /// gathers the rule's findings in _validationResults. It also gives the rows of the CSV report.
    /// </summary>
    public abstract class ToolValidationRule : IToolValidationRule, IExportableToolValidationRule
    {
        public const string EntryReferenceReportColumnName = "Entry reference";
        public const string ValidationMessageReportColumnName = "Validation message";

        protected readonly ToolDocument _toolDocument;
        protected readonly List<IValidationResult> _validationResults = new List<IValidationResult>();

        protected ToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
        {
            _toolDocument = toolDocument;
            IsSelected = isSelected;
            ShowResults = showResults;
        }

        public bool IsSelected { get; set; }

        public bool ShowResults { get; set; }

        public abstract string ShortDescription { get; }

        public abstract string Description { get; }

        public abstract string ExtendedDescription { get; }

        public virtual string ExportInfo => Description;

        public abstract IEnumerable<IValidationResult> Validate();

        /// <summary>
        /// One row per result of this rule: where the component is, the view and page it is on, and
        /// the message, under a header row.
        /// </summary>
        public virtual IEnumerable<string[]> GetExportData(IEnumerable<IValidationResult> validationResults)
        {
            var exportData = new List<string[]> { new[] { EntryReferenceReportColumnName, "Page", ValidationMessageReportColumnName } };
            foreach (var validationResult in validationResults.Where(r => r.RuleType == GetType()).OrderBy(r => r.MainGroupName).ThenBy(r => r.GroupName).ThenBy(r => r.FullStackDisplayName))
            {
                exportData.Add(new[] { FormatExportDataEntry(validationResult.FullStackDisplayName),
                                       validationResult.MainGroupName + " | " + validationResult.GroupName,
                                       FormatExportDataEntry(validationResult.ValidationMessage) });
            }
            return exportData;
        }

        /// <summary>
        /// The header row of a two-column report: where the finding is, and its message.
        /// </summary>
        protected List<string[]> CreateBaseExportDataTemplate()
        {
            return new List<string[]> { new[] { EntryReferenceReportColumnName, ValidationMessageReportColumnName } };
        }

        /// <summary>
        /// Starts a new run: forgets the results of the last one and hands each view of the tool to
        /// the rule.
        /// </summary>
        protected void RunValidation(Action<IToolGraphNode, Stack<IToolGraphNode>> validate)
        {
            _validationResults.Clear();
            foreach (var view in _toolDocument.AllViews)
            {
                validate(view, new Stack<IToolGraphNode>());
            }
        }

        /// <summary>
        /// As above, also handing on the device-to-SID maps of the view being walked.
        /// </summary>
        protected void RunValidation(Action<IToolGraphNode, Stack<IToolGraphNode>, ToolDeviceToSidSpecificationsMaps> validate)
        {
            _validationResults.Clear();
            foreach (var view in _toolDocument.AllViews)
            {
                validate(view, new Stack<IToolGraphNode>(), view.ToolDeviceToSidSpecificationsMaps);
            }
        }

        protected void ValidateSubNodes(IToolGraphNode node, Stack<IToolGraphNode> parents, Action<IToolGraphNode, Stack<IToolGraphNode>> validate)
        {
            parents.Push(node);
            foreach (var child in node.Children)
            {
                validate(child, parents);
            }
            parents.Pop();
        }

        protected void ValidateSubNodes(IToolGraphNode node, Stack<IToolGraphNode> parents, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps,
            Action<IToolGraphNode, Stack<IToolGraphNode>, ToolDeviceToSidSpecificationsMaps> validate)
        {
            parents.Push(node);
            foreach (var child in node.Children)
            {
                validate(child, parents, toolDeviceToSidSpecificationsMaps);
            }
            parents.Pop();
        }

        protected ToolParameterName GetToolParameterName(IParameterAssociate parameterAssociate)
        {
            return new ToolParameterName(parameterAssociate.DeviceName, parameterAssociate.ParameterName);
        }

        protected virtual ValidationEntry GetValidationEntry(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            var nodeSearchInfo = GetVisibleToolGraphNodeSearchInfo(node, parents);
            return new ValidationEntry(node, nodeSearchInfo, GetImageResourceKey(nodeSearchInfo));
        }

        /// <summary>
        /// Where a finding is shown: the node itself when it is something the designer shows (a
        /// component, a page or a view), else the nearest parent that is, such as the chart that
        /// holds a value source.
        /// </summary>
        protected ToolGraphNodeSearchInfo GetVisibleToolGraphNodeSearchInfo(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            if (IsVisible(node))
            {
                return new ToolGraphNodeSearchInfo(node, new Stack<IToolGraphNode>(parents));
            }

            var ancestors = parents.ToList();
            int index = ancestors.FindIndex(IsVisible);
            if (index < 0)
            {
                return new ToolGraphNodeSearchInfo(node, new Stack<IToolGraphNode>(parents));
            }
            return new ToolGraphNodeSearchInfo(ancestors[index], new Stack<IToolGraphNode>(ancestors.Skip(index + 1)));
        }

        /// <summary>
        /// Every path of parents from the view down to the node (nearest parent on top); a shared
        /// node can be reached through more than one.
        /// </summary>
        protected IEnumerable<Stack<IToolGraphNode>> GetParentStacks(IToolGraphNode node, BaseView view)
        {
            var found = new List<Stack<IToolGraphNode>>();
            var parents = new Stack<IToolGraphNode>();
            CollectParentStacks(view, node, parents, found);
            return found;
        }

        private static void CollectParentStacks(IToolGraphNode current, IToolGraphNode node, Stack<IToolGraphNode> parents, List<Stack<IToolGraphNode>> found)
        {
            parents.Push(current);
            foreach (var child in current.Children)
            {
                if (child == node)
                {
                    found.Add(new Stack<IToolGraphNode>(parents.Reverse()));
                }
                CollectParentStacks(child, node, parents, found);
            }
            parents.Pop();
        }

        protected string GetImageResourceKey(IToolGraphNode node)
        {
            return (node as IVisualAttributesProvider)?.ImageResourceKey ?? (node as IImageResourceKeyProvider)?.ImageResourceKey;
        }

        protected string GetImageResourceKey(ToolGraphNodeSearchInfo nodeSearchInfo)
        {
            return nodeSearchInfo == null ? null : GetImageResourceKey(nodeSearchInfo.NodeToBeSearched);
        }

        protected string GetNodeDisplayName(ToolGraphNodeSearchInfo nodeSearchInfo)
        {
            return (nodeSearchInfo?.NodeToBeSearched as IVisualAttributesProvider)?.DisplayName;
        }

        /// <summary>
        /// A report cell holds one line.
        /// </summary>
        protected string FormatExportDataEntry(string entry)
        {
            return entry?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ') ?? string.Empty;
        }

        private static bool IsVisible(IToolGraphNode node)
        {
            return node is IControlDescriptor || node is IPageContainer || node is BaseView;
        }
    }
}
