/*
 * Reports every control descriptor in the tool graph whose Location has a negative X or Y
 * coordinate. Validate walks the graph through RunValidation, and the private overload recurses
 * into each node's children through ValidateSubNodes. For each offending control it adds one
 * ValidationResult, with a message that names every negative coordinate.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class InvalidLocationToolValidationRule : ToolValidationRule
    {
        public InvalidLocationToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {
        }

        public override string ShortDescription
        {
            get { return "Component location"; }
        }

        public override string Description
        {
            get { return "Component location."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display all components having X or Y location coordinate set to negative value which could result in limited component visibility."; }
        }

        public override IEnumerable<IValidationResult> Validate()
        {
            RunValidation(Validate);

            return _validationResults;
        }

        private void Validate(IToolGraphNode node, Stack<IToolGraphNode> parents)
        {
            IControlDescriptor controlDescriptor = node as IControlDescriptor;
            
            if (controlDescriptor != null)
            {
                // Zero is accepted, and only strictly negative coordinates are reported. A control
                // is reported once even if both coordinates are negative.
                if (controlDescriptor.Location.X < 0 || controlDescriptor.Location.Y < 0)
                {
                    // The search info gets its own Stack built from parents, so later changes to
                    // parents during the walk do not reach it.
                    ToolGraphNodeSearchInfo nodeSearchInfo = new ToolGraphNodeSearchInfo(node, new Stack<IToolGraphNode>(parents));
                    _validationResults.Add(new ValidationResult(typeof(InvalidLocationToolValidationRule), nodeSearchInfo, GetValidationMessage(controlDescriptor, nodeSearchInfo), GetImageResourceKey(node)));
                }
            }

            // The walk recurses into every node's children, whether or not the node was a control
            // or was reported.
            ValidateSubNodes(node, parents, (n, p) =>
            {
                Validate(n, p);
            });
        }

        /// <summary>
        /// Builds the message from the display name and then appends one sentence per negative
        /// coordinate, X first. For example, "Gauge1" at (-5, -2) gives "Invalid 'Gauge1' component
        /// location. X value is set to '-5'. Y value is set to '-2'."
        /// </summary>
        private string GetValidationMessage(IControlDescriptor controlDescriptor, ToolGraphNodeSearchInfo nodeSearchInfo)
        {
            string nodeName = GetNodeDisplayName(nodeSearchInfo);
            string validationMessage = string.Empty;

            if (!string.IsNullOrWhiteSpace(nodeName))
            {
                validationMessage = string.Format("Invalid '{0}' component location.", nodeName);
            }
            else
            {
                validationMessage = "Invalid component location.";
            }

            double x = controlDescriptor.Location.X;
            double y = controlDescriptor.Location.Y;

            if (x < 0)
            {
                validationMessage += string.Format(" X value is set to '{0}'.", x);
            }
            if (y < 0)
            {
                validationMessage += string.Format(" Y value is set to '{0}'.", y);
            }
            
            return validationMessage;
        }      
    }
}
