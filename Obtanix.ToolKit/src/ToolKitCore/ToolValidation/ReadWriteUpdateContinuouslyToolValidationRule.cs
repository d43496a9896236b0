/*
 * Reports components tied to read-write sid parameters that are set to update continuously. It
 * mirrors the ReadOnly rule with the update test inverted and READ_WRITE access. Continuously
 * updated components go to ValidateBasicParameter and all others go to ValidateLookupTable, with
 * the specification maps passed down through ValidateSubNodes. It also reports any continuously
 * updated component whose parameter has a logic manager descriptor.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class ReadWriteUpdateContinuouslyToolValidationRule : UpdateOptionsToolValidationRule
    {
        #region Properties

        public ReadWriteUpdateContinuouslyToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {

        }

        public override string ShortDescription
        {
            get { return "ReadWrite param update"; }
        }

        public override string Description
        {
            get { return "Components marked as Update Continuously having ReadWrite parameter Access Type."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display all components with update option set to Update Continuously having ReadWrite parameter Access Type."; }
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
                ToolParameterName toolParameterName = GetToolParameterName(parameterAssociate);

                // Only update-option providers with UpdateContinuously true reach this branch. All
                // other nodes go to the lookup-table check.
                if (node is IUpdateOptionsProvider updateOptionsProvider && updateOptionsProvider.UpdateContinuously)
                {
                    ToolGraphNodeSearchInfo nodeSearchInfo = GetVisibleToolGraphNodeSearchInfo(node, parents);
                    string nodeDisplayName = GetNodeDisplayName(nodeSearchInfo);
                    string validationMessage = string.Empty;

                    if (!string.IsNullOrWhiteSpace(nodeDisplayName))
                        validationMessage = $"Component '{nodeDisplayName}' associated with ReadWrite parameter '{toolParameterName.ToString()}' is set to Update Continuously.";
                    else
                        validationMessage = $"Component associated with ReadWrite parameter '{toolParameterName.ToString()}' is set to Update Continuously.";

                    // The message is built before this call, but ValidateBasicParameter decides,
                    // against READ_WRITE, whether it produces a result.
                    ValidateBasicParameter(node, parents, toolDeviceToSidSpecificationsMaps, toolParameterName, AccessType.READ_WRITE, validationMessage);

                    // This result is added with the same message independently of what
                    // ValidateBasicParameter did. A parameter with a logic manager descriptor is
                    // therefore reported here whatever its access type.
                    if (toolDeviceToSidSpecificationsMaps.LogicManagerDescriptor(toolParameterName) != null)
                        _validationResults.Add(GetValidationResult(node, parents, validationMessage));
                }
                else
                {
                    // The flag is true here, where the ReadOnly rule passes false.
                    ValidateLookupTable(node, parents, toolDeviceToSidSpecificationsMaps, AccessType.READ_WRITE, true);
                }
            }
            
            ValidateSubNodes(node, parents, toolDeviceToSidSpecificationsMaps, (n, p, s) =>
            {
                Validate(n, p, s);
            });
        }

        protected override string GetLookupTableValidationMessage(string displayName, ToolParameterName lookupTableParamName, string additionalInfo = null)
        {
            // This follows the same spacing rule as the ReadOnly override. 'input' becomes 'input
            // ', so the text reads "ReadWrite input parameter", while null leaves "ReadWrite
            // parameter".
            if (!string.IsNullOrWhiteSpace(additionalInfo))
                additionalInfo = $"{additionalInfo} ";

            if (!string.IsNullOrWhiteSpace(displayName))
                return $"LookupTable '{displayName}' ReadWrite {additionalInfo}parameter '{lookupTableParamName.ToString()}' is set to Update Continuously.";

            // Fallback text used when the display name is null or whitespace.
            return $"LookupTable ReadWrite {additionalInfo}parameter '{lookupTableParamName.ToString()}' is set to Update Continuously.";
        }

        #endregion
    }
}
