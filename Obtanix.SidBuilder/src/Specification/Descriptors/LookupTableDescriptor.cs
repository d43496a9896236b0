/*
 * Describes a lookup table as one output array, a set of index arrays and the names of the input
 * parameters that drive them, with input name i paired with index array i. Validate collects
 * problems in IUserMessages instead of throwing. It first reports missing members and input names
 * absent from the document, then, when all three members are set and the counts match, checks each
 * input/index pair through ValidateInputAndIndex. A pair must use a multi-parameter index array,
 * be numeric on both sides, and agree in type as AreSameDataType decides from the effects of their
 * expressions.
 */
using System;
using System.Linq;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors {
    internal class LookupTableDescriptor : IParameterDescriptor {
        private readonly SpecItemDescriptor _outputArrayDescriptor;
        /// <summary>
        /// Index arrays pair with input parameter names by position, so Validate requires both
        /// arrays to have the same length.
        /// </summary>
        private readonly SpecItemDescriptor[] _indexArrayDescriptors;
        private readonly ParameterName[] _inputParameterNames;

        public LookupTableDescriptor( SpecItemDescriptor outputArrayDescriptor, SpecItemDescriptor[] indexArrayDescriptors, ParameterName[] inputParameterNames ) {
            _outputArrayDescriptor = outputArrayDescriptor; 
            _indexArrayDescriptors = indexArrayDescriptors; 
            _inputParameterNames = inputParameterNames;
        }

        /// <summary>
        /// Falls back to the default ParameterName when no output array is set, so Validate can
        /// still build its messages before it reports the missing output.
        /// </summary>
        public ParameterName Name { get { return _outputArrayDescriptor == null ? default(ParameterName) : _outputArrayDescriptor.Name; }}
        public int IndexCount { get { return _indexArrayDescriptors.Length; }}
        public SpecItemDescriptor OutputArrayDescriptor { get { return _outputArrayDescriptor; }}
        public SpecItemDescriptor[] IndexArrayDescriptors { get { return _indexArrayDescriptors; }}
        public ParameterName[] InputParameterNames { get { return _inputParameterNames; }}
        public SpecItemDescriptor[] LookupTableArrayDescriptors {
            get {
                // The output array comes first, then the index arrays in their stored order, built
                // fresh on each call: output O with index arrays A and B gives [O, A, B].
                return new[] { _outputArrayDescriptor }.Concat( _indexArrayDescriptors ).ToArray();
            } 
        }

        public override string ToString() {
            return _outputArrayDescriptor.Name.DisplayName;
        }

        /// <summary>
        /// Errors are added to messages rather than thrown, so one call can report several
        /// problems.
        /// </summary>
        public void Validate( IUserMessages messages, SidSpecDocument sidSpecDocument ) {
            if (OutputArrayDescriptor == null) {
                messages.AddError("Lookup Table: " + Name + " has not had an OutputArrayDescriptor assigned.");
            }

            if (IndexArrayDescriptors == null) {
                messages.AddError("Lookup Table: " + Name + " has not had IndexArrayDescriptors assigned.");
            }

            if (InputParameterNames == null) {
                messages.AddError("Lookup Table: " + Name + " has not had InputParameterNames assigned.");
            }
            else {
                foreach (ParameterName inputParameterName in InputParameterNames ) {
                    // An input name that the document's parameter table maps to null is reported
                    // here; ValidateInputAndIndex repeats the same lookup for each paired name
                    // later.
                    if ( sidSpecDocument.AllParameterDescriptors[inputParameterName] == null) {
                        messages.AddError("Lookup Table: " + Name + " InputParameter: " + inputParameterName.EscapedName + " is not included in the Items list.");
                    }
                }
            }

            // Stops before the pairwise checks, which index into all three members and would fail
            // on a null one.
            if (OutputArrayDescriptor == null || IndexArrayDescriptors == null || InputParameterNames == null) {
                return;
            }
            // For example two input names with three index arrays give this single error and no
            // per-pair checks.
            if (InputParameterNames.Length != IndexArrayDescriptors.Length) {
                messages.AddError( "Lookup Table: " + Name + " input parameter count and index array count are not equal." );
                return;
            }
            // Each pair is checked on its own and adds at most one error, so one bad pair does not
            // hide problems in the others.
            for ( int indexIndex = 0; indexIndex < InputParameterNames.Length; indexIndex++ ) {
                ValidateInputAndIndex( indexIndex, messages, sidSpecDocument );
            }
        }

        /// <summary>
        /// validate that  corresponding input and index items are actually present in the array
        /// and have the same data types.
        /// </summary>
        private void ValidateInputAndIndex( int index, IUserMessages messages, SidSpecDocument sidSpecDocument ) {

            ParameterName inputParameterName = InputParameterNames[index];
            // The cast gives null when the index array is not a multi-parameter array, which is
            // reported as an error below.
            MultiParamArrayParameterDescriptor indexArrayParameterDescriptor = IndexArrayDescriptors[index] as MultiParamArrayParameterDescriptor;
            // The uncast descriptor is kept only for its display name in the messages below.
            SpecItemDescriptor indexSpecItemDescriptor = IndexArrayDescriptors[index];
            if (indexArrayParameterDescriptor == null) {
                messages.AddError("Lookup Table: " + Name + " index array " + index + " is not a multi-parameter array.");
                return;
            }

            SpecItemDescriptor inputSpecItemDescriptor =  (SpecItemDescriptor)sidSpecDocument.AllParameterDescriptors[inputParameterName];
            if (inputSpecItemDescriptor == null) {
                messages.AddError("Index array: " + indexSpecItemDescriptor.Name.DisplayName + " InputParameter: " + inputParameterName.EscapedName + " is not present in the parameters list.");
                return;
            }

            // The first element's data type stands for the whole index array, and both sides must
            // implement INumericDescriptor before their types are compared.
            if (!(indexArrayParameterDescriptor.ArrayItems[0].DataType is INumericDescriptor) ||
                !(inputSpecItemDescriptor.DataTypeDescriptor is INumericDescriptor)) {
                messages.AddError("Index array: " + indexSpecItemDescriptor.Name.DisplayName + " InputParameter: " + inputParameterName.EscapedName + " must both be numeric.");
                return;
            }

            if (!AreSameDataType(inputSpecItemDescriptor, indexArrayParameterDescriptor)) {
                messages.AddError( "Lookup table " + Name + ": Input parameter " + inputParameterName.EscapedName + " has different data type than index array.");
                return;
            }
        }

        // both must be the same type and be either both post-processing or not post-processing.
        private bool AreSameDataType(SpecItemDescriptor input, MultiParamArrayParameterDescriptor indexArray) {
            // check if they are the same basic type (Flot, Unsigned, Integer)
            IDataTypeDescriptor specItemDataType = input.DataTypeDescriptor;
            // An input counts as having an effect only when it is a computed parameter whose
            // expression reports HasAnEffect; any other kind of descriptor counts as having none.
            bool inputHasAnEffect = (input is ComputedParameterDescriptor && ((ComputedParameterDescriptor) input).ExpressionDescriptor.HasAnEffect);

            IDataTypeDescriptor arrayDataType = indexArray.ArrayItems[0].DataType;
            // The index array's expression is held by its MultiParameterArrayDescriptor, and a
            // null expression counts as having no effect.
            ExpressionDescriptor expressionDescriptor = ((MultiParameterArrayDescriptor) indexArray.DataTypeDescriptor).Expression;
            bool arrayHasAnEffect = expressionDescriptor != null && expressionDescriptor.HasAnEffect;

            // If both have an effect the pair passes without comparing types; if neither has one,
            // the basic types must be Equal; a mix always fails. For example a computed input with
            // an effective expression against an index array with no expression returns false.
            return ( ( inputHasAnEffect &&  arrayHasAnEffect ) || (!inputHasAnEffect && !arrayHasAnEffect && specItemDataType.Equals(arrayDataType) ) );
        }

        /// <summary>
        /// Lookup tables take no part in text search and are never hidden.
        /// </summary>
        public bool SupportsTextSearch {
            get { return false; }
        }

        public bool IsHidden {
            get { return false; }
        }
    }
}
