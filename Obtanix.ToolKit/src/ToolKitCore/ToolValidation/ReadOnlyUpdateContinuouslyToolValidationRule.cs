/*
 * Reports components tied to read-only sid parameters that are not set to update continuously. The
 * traversal callback passes the specification maps down through ValidateSubNodes. Each eligible
 * node goes to one of two UpdateOptionsToolValidationRule helpers: ValidateBasicParameter for
 * components whose continuous update is off, and ValidateLookupTable for all others. The
 * lookup-table path builds its text through the GetLookupTableValidationMessage override here.
 */
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public class ReadOnlyUpdateContinuouslyToolValidationRule : UpdateOptionsToolValidationRule
    {
        #region Properties

        public ReadOnlyUpdateContinuouslyToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults)
            : base(toolDocument, isSelected, showResults)
        {

        }

        public override string ShortDescription
        {
            get { return "ReadOnly param update"; }
        }

        public override string Description
        {
            get { return "Components not marked as Update Continuously having ReadOnly parameter Access Type."; }
        }

        public override string ExtendedDescription
        {
            get { return "Rule display all components with update option not set to Update Continuously having ReadOnly parameter Access Type."; }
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

                // Only update-option providers with UpdateContinuously false reach the basic
                // check. Nodes without update options, or with continuous update on, fall through
                // to the lookup-table check.
                if (node is IUpdateOptionsProvider updateOptionsProvider && !updateOptionsProvider.UpdateContinuously)
                {
                    ToolGraphNodeSearchInfo nodeSearchInfo = GetVisibleToolGraphNodeSearchInfo(node, parents);
                    string nodeDisplayName = GetNodeDisplayName(nodeSearchInfo);
                    string validationMessage = string.Empty;

                    if (!string.IsNullOrWhiteSpace(nodeDisplayName))
                        validationMessage = $"Component '{nodeDisplayName}' associated with ReadOnly parameter '{toolParameterName.ToString()}' is not set to Update Continuously.";
                    else
                        validationMessage = $"Component associated with ReadOnly parameter '{toolParameterName.ToString()}' is not set to Update Continuously.";

                    // The message is prepared here, but ValidateBasicParameter decides, against
                    // READ_ONLY, whether a result is added. The name in the message comes from the
                    // visible node's search info.
                    ValidateBasicParameter(node, parents, toolDeviceToSidSpecificationsMaps, toolParameterName, AccessType.READ_ONLY, validationMessage);
                }
                else
                {
                    // The final flag is false here and true in the ReadWrite rule.
                    ValidateLookupTable(node, parents, toolDeviceToSidSpecificationsMaps, AccessType.READ_ONLY, false);
                }
            }

            ValidateSubNodes(node, parents, toolDeviceToSidSpecificationsMaps, (n, p, s) =>
            {
                Validate(n, p, s);
            });
        }

        protected override string GetLookupTableValidationMessage(string displayName, ToolParameterName lookupTableParamName, string additionalInfo = null)
        {
            // The trailing space keeps words apart. With 'input' and the name 'T1', the text reads
            // "LookupTable 'T1' ReadOnly input parameter ...", while null interpolates as empty
            // and gives "ReadOnly parameter".
            if (!string.IsNullOrWhiteSpace(additionalInfo))
                additionalInfo = $"{additionalInfo} ";

            if (!string.IsNullOrWhiteSpace(displayName))
                return $"LookupTable '{displayName}' ReadOnly {additionalInfo}parameter '{lookupTableParamName.ToString()}' is not set to Update Continuously.";

            // Fallback text used when the display name is null or whitespace.
            return $"LookupTable ReadOnly {additionalInfo}parameter '{lookupTableParamName.ToString()}' is not set to Update Continuously.";
        }

        #endregion
    }
}
