/*
 * Reports visual components whose width or height is zero or negative. Validate hands its per-node
 * Validate callback to the base RunValidation and then returns the shared _validationResults list
 * that the callback fills. The callback checks each control descriptor, records a ValidationResult
 * for each bad size, and recurses through ValidateSubNodes. Home pages and properties panels are
 * spared the width check, and controls under a ParameterGroupDescriptor are not checked at all.
 */
using System.Collections.Generic;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Search;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class InvalidSizeToolValidationRule : ToolValidationRule
    {
        #region Properties

        public InvalidSizeToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {

        }

        public override string ShortDescription
        {
            get { return "Component size"; }
        }

        public override string Description
        {
            get { return "Component size."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display all components having Width or Height size set to negative or 0 value which could result in limited component visibility."; }
        }

        #endregion

        #region Methods

        public override IEnumerable<IValidationResult> Validate()
        {
            RunValidation(Validate);
            return _validationResults;
        }

        /// <summary>
        /// Returns false for ToolHomePage and ToolPropertiesPanelDescriptor, so those two are
        /// judged on height alone. Every other control descriptor gets both checks.
        /// </summary>
        private bool CanValidateComponentWidth(IControlDescriptor controlDescriptor)
        {
            if (controlDescriptor is ToolHomePage || controlDescriptor is ToolPropertiesPanelDescriptor)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Any node that IsParentedBy reports as under a ParameterGroupDescriptor is excluded from
        /// both size checks.
        /// </summary>
        private bool CanValidateSize(IToolGraphNode node)
        {
            if (node.IsParentedBy(typeof(ParameterGroupDescriptor)))
                return false;
            else
                return true;
        }

        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            if (node is IControlDescriptor controlDescriptor && CanValidateSize(controlDescriptor))
            {
                // Width is flagged only for types that CanValidateComponentWidth allows, while
                // height is flagged for every type. For example, a 0 x 300 home page passes, and a
                // 0 x 300 button is reported.
                if ((controlDescriptor.Size.Width <= 0 && CanValidateComponentWidth(controlDescriptor)) || controlDescriptor.Size.Height <= 0)
                {
                    // The parents stack is copied so that the path stored in the result stays as
                    // it is while traversal goes on.
                    var nodeSearchInfo = new ToolGraphNodeSearchInfo(node, new Stack<IToolGraphNode>(parents));
                    _validationResults.Add(new ValidationResult(typeof(InvalidSizeToolValidationRule), nodeSearchInfo,
                        GetValidationMessage(controlDescriptor, nodeSearchInfo), GetImageResourceKey(node)));
                }
            }          

            // Recursion continues below every node, whether or not it was reported, so nested
            // controls are checked too.
            ValidateSubNodes(node, parents, (n, p) =>
            {
                Validate(n, p);
            });
        }

        private string GetValidationMessage(IControlDescriptor controlDescriptor, ToolGraphNodeSearchInfo nodeSearchInfo)
        {
            string name = GetNodeDisplayName(nodeSearchInfo);
            string message = string.Empty;

            if (!string.IsNullOrWhiteSpace(name))
                message = $"Invalid '{name}' component size.";
            else
                message = $"Invalid component size.";

            double width = controlDescriptor.Size.Width;
            double height = controlDescriptor.Size.Height;

            // Each non-positive dimension gets its own sentence, so a 0 x -5 control gets both.
            // This test does not consult CanValidateComponentWidth, so a home page reported for
            // its height also has a non-positive width listed.
            if (width <= 0.0)
                message += $" Width value is set to '{width}'.";

            if (height <= 0.0)
                message += $" Height value is set to '{height}'.";

            return message;
        }

        #endregion
    }
}
