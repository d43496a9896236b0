/*
 * Flags tool graph nodes whose device parameters, arrays or lookup-table arrays have a requested
 * AccessType in a ToolDeviceToSidSpecificationsMaps. Each protected helper looks up descriptors
 * and compares their Access with that type. On a match it builds a ValidationResult through
 * GetValidationResult and appends it to the inherited _validationResults list. The parents stack
 * is only passed through to locate the node. Derived rules supply the lookup-table wording, and
 * CanValidate screens out value sources not bound to a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKitCore.ToolValidation
{
    public abstract class UpdateOptionsToolValidationRule : ToolValidationRule
    {
        protected UpdateOptionsToolValidationRule(ToolDocument toolDocument, bool isSelected, bool showResults) : base(toolDocument, isSelected, showResults) { }

        /// <summary>
        /// Called once per flagged lookup-table array. additionalInfo is "Index", "Horizontal
        /// Index" or "Vertical Index" for index arrays, and stays null for the output array.
        /// </summary>
        protected abstract string GetLookupTableValidationMessage(string displayName, ToolParameterName lookupTableParamName, string additionalInfo = null);

        #region Protected methods

        protected void ValidateBasicParameter(IToolGraphNode node, Stack<IToolGraphNode> parents, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, ToolParameterName toolParameterName, AccessType accessType, string validationMessage)
        {
            // The name is checked against the parameter map and the array map independently, so a
            // name matching in both adds two results with the same message.
            var parameterDescriptor = toolDeviceToSidSpecificationsMaps.ParameterDescriptor(toolParameterName);
            if (parameterDescriptor != null && parameterDescriptor.Access == accessType)
            {
                _validationResults.Add(GetValidationResult(node, parents, validationMessage));
            }

            var arrayDescriptor = toolDeviceToSidSpecificationsMaps.ArrayDescriptor(toolParameterName);
            if (arrayDescriptor != null && arrayDescriptor.Access == accessType)
            {
                _validationResults.Add(GetValidationResult(node, parents, validationMessage));
            }
        }

        protected void ValidateLookupTable(IToolGraphNode node, Stack<IToolGraphNode> parents, ToolDeviceToSidSpecificationsMaps toolDeviceToSidSpecificationsMaps, AccessType accessType, bool updateContinuously)
        {
            var parameterAssociate = node as IParameterAssociate;
            var lookupTablename = GetToolParameterName(parameterAssociate);
            var lookupTableDescriptor = toolDeviceToSidSpecificationsMaps.LookupTableDescriptor(lookupTablename);
            // Gate: go on only when the table is known and at least one of its
            // LookupTableArrayDescriptors has the requested access. Each index and output array is
            // then tested on its own.
            if(lookupTableDescriptor != null && lookupTableDescriptor.LookupTableArrayDescriptors.Where(d => d.Access == accessType).Count() > 0)
            {
                // A 2D table is checked on IndexArrayDescriptors[0] and its output. A node that is
                // neither 2D nor 3D adds nothing.
                var lookupTable2DDescriptor = node as LookupTable2DDescriptor;
                if (lookupTable2DDescriptor != null)
                {
                    // An array is reported only when its continuous-update flag equals
                    // updateContinuously and its own Access equals accessType. For example, index
                    // flag true, updateContinuously true and a matching access give an "Index"
                    // result; because the output is tested separately, one node can yield two
                    // results.
                    if (lookupTable2DDescriptor.UpdateIndexContinuously == updateContinuously && lookupTableDescriptor.IndexArrayDescriptors[0].Access == accessType)
                    {
                        var toolParameterName = new ToolParameterName(parameterAssociate.DeviceName, lookupTableDescriptor.IndexArrayDescriptors[0].Name);
                        _validationResults.Add(GetValidationResult(node, parents, GetLookupTableValidationMessage(lookupTable2DDescriptor.DisplayName, toolParameterName, "Index")));
                    }

                    if (lookupTable2DDescriptor.UpdateOutputContinuously == updateContinuously && lookupTableDescriptor.OutputArrayDescriptor.Access == accessType)
                    {
                        var toolParameterName = new ToolParameterName(parameterAssociate.DeviceName, lookupTableDescriptor.OutputArrayDescriptor.Name);
                        _validationResults.Add(GetValidationResult(node, parents, GetLookupTableValidationMessage(lookupTable2DDescriptor.DisplayName, toolParameterName)));
                    }
                }
                else
                {
                    // 3D tables use IndexArrayDescriptors[0] as the horizontal index and [1] as
                    // the vertical index, so one node can yield up to three results.
                    var lookupTable3DDescriptor = node as LookupTable3DDescriptor;
                    if (lookupTable3DDescriptor != null)
                    {
                        if (lookupTable3DDescriptor.UpdateHorizontalIndexContinuously == updateContinuously && lookupTableDescriptor.IndexArrayDescriptors[0].Access == accessType)
                        {
                            var toolParameterName = new ToolParameterName(parameterAssociate.DeviceName, lookupTableDescriptor.IndexArrayDescriptors[0].Name);
                            _validationResults.Add(GetValidationResult(node, parents, GetLookupTableValidationMessage(lookupTable3DDescriptor.DisplayName, toolParameterName, "Horizontal Index")));
                        }

                        if (lookupTable3DDescriptor.UpdateVerticalIndexContinuously == updateContinuously && lookupTableDescriptor.IndexArrayDescriptors[1].Access == accessType)
                        {
                            var toolParameterName = new ToolParameterName(parameterAssociate.DeviceName, lookupTableDescriptor.IndexArrayDescriptors[1].Name);
                            _validationResults.Add(GetValidationResult(node, parents, GetLookupTableValidationMessage(lookupTable3DDescriptor.DisplayName, toolParameterName, "Vertical Index")));
                        }

                        if (lookupTable3DDescriptor.UpdateOutputContinuously == updateContinuously && lookupTableDescriptor.OutputArrayDescriptor.Access == accessType)
                        {
                            var toolParameterName = new ToolParameterName(parameterAssociate.DeviceName, lookupTableDescriptor.OutputArrayDescriptor.Name);
                            _validationResults.Add(GetValidationResult(node, parents, GetLookupTableValidationMessage(lookupTable3DDescriptor.DisplayName, toolParameterName)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only for a DoubleValueSourceDescriptor whose Source is not
        /// ValueSource.Parameter. Every other node passes.
        /// </summary>
        protected bool CanValidate(IToolGraphNode node)
        {
            if (node is DoubleValueSourceDescriptor doubleValueSourceDescriptor && doubleValueSourceDescriptor.Source != ValueSource.Parameter)
                return false;

            return true;
        }

        protected ValidationResult GetValidationResult(IToolGraphNode node, Stack<IToolGraphNode> parents, string validationMessage)
        {
            // The result records the concrete rule type from GetType(), which keeps results from
            // different derived rules apart. It also carries the search info for the node's
            // visible location and the node's image key.
            ToolGraphNodeSearchInfo visibleToolGraphTabSearchInfo = GetVisibleToolGraphNodeSearchInfo(node, parents);
            return new ValidationResult(GetType(), visibleToolGraphTabSearchInfo, validationMessage, GetImageResourceKey(node));
        }

        #endregion

    }
}
