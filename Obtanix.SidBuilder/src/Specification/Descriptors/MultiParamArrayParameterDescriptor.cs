/*
 * Describes an array parameter whose data type is a MultiParameterArrayDescriptor. The element
 * list and the expression are held by that type descriptor, and the properties here read and write
 * through it. Expressions are checked before they are stored and must not name another parameter.
 * Validate runs the base checks first, then the array's structural checks, then a range check of
 * each initial element value against the minimum and maximum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SidBuilder.Editors;
using Obtanix.SidBuilder.SidWriter;

namespace Obtanix.SidBuilder.Specification.Descriptors {
    internal class MultiParamArrayParameterDescriptor : SpecItemDescriptor {

        public MultiParamArrayParameterDescriptor( string name, AccessType access, IDataTypeDescriptor dataTypeDescriptor,
            int readSecurityLevel, int writeSecurityLevel, TextValue initialValue, RangeLimitDescriptor minimum,
            RangeLimitDescriptor maximum, string units, string description, uint nonVolatileGroupId, ExpressionDescriptor expressionDescriptor ) :
            base( name, access, dataTypeDescriptor, readSecurityLevel, writeSecurityLevel,
                initialValue, minimum, maximum, units, description, nonVolatileGroupId ) {

            // Checked before storing, so an expression that names a parameter never reaches the
            // array descriptor.
            AssertValidExpression( expressionDescriptor );
            ArrayDescriptor.Expression = expressionDescriptor;
            
        }

        public MultiParamArrayParameterDescriptor( MultiParamArrayParameterDescriptor descriptor )
            :base ( descriptor ) {
                // Gives the copy's array descriptor the source's expression object.
                ArrayDescriptor.Expression = descriptor.ArrayDescriptor.Expression;
            }

#region functional getters and setters

        [Editor( typeof( ArrayEditor ), typeof( UITypeEditor ) )]
        public List<MultiParamArrayElementDescriptor> ArrayItems {
            get {
                return ArrayDescriptor.ElementDescriptors;
            }
            set {
                ArrayDescriptor.ElementDescriptors = value;
            }
        }

        public ExpressionDescriptor ExpressionDescriptor {
            get {
                return ArrayDescriptor.Expression;
            }
            set {
                if ( value == null ) {
                    // Null is rejected before AssertValidExpression, which reads a member of the
                    // expression.
                    throw new NullReferenceException();
                }
                ExpressionDescriptor expressionDescriptor = value;
                AssertValidExpression( expressionDescriptor );
                ArrayDescriptor.Expression = expressionDescriptor;
            }
        }

        // NonVolatileGroupId is always 0 on MultiParamArrays and the actual ids are managed on the elements.
        [ ReadOnly(true) ]
        new public uint NonVolatileGroupId {
            get {
                return base.NonVolatileGroupId;
            }
            // Still writable in code; ReadOnly(true) only keeps the property grid from editing it.
            set {
                base.NonVolatileGroupId = value;
            }
        }
#endregion

        public override void Validate( IUserMessages messages ) {
            // The base checks run first, and every message from the array checks carries the
            // array's display name as a prefix.
            base.Validate( messages );
            string messagePrefix = "Array " + Name.DisplayName + ": ";

            ArrayDescriptor.Validate( messagePrefix , messages );
            ValidateInitialValue( messagePrefix, messages );
        }

        private void ValidateInitialValue( string messagePrefix, IUserMessages messages ) {
            // Skips the range check without a message when the element type is not numeric, or
            // when the initial value, minimum or maximum is missing or does not parse for this
            // array type.
            if (!(((MultiParameterArrayDescriptor)DataTypeDescriptor).DataTypeDescriptor is INumericDescriptor) ||
                    !DataTypeDescriptor.CanParse( InitialValue ) || Minimum == null || !DataTypeDescriptor.CanParse( Minimum.ConstantValue ) ||
                    Maximum == null || !DataTypeDescriptor.CanParse( Maximum.ConstantValue )) {
                return; 
            }

            bool errorsFound = false;
            foreach ( var initialElementValue in InitialValue.Elements ) {
                double intialDoubleValue = initialElementValue.AsDouble();
                double minimumDoubleValue = Minimum.ConstantValue.AsDouble();
                double maximumDoubleValue = Maximum.ConstantValue.AsDouble();

                // An inclusive limit accepts a value equal to it and an exclusive one rejects it:
                // with minimum 0, an element of 0 passes when inclusive and fails when exclusive.
                errorsFound |= Minimum.Inclusive ? intialDoubleValue < minimumDoubleValue : intialDoubleValue <= minimumDoubleValue;
                errorsFound |= Maximum.Inclusive ? intialDoubleValue > maximumDoubleValue : intialDoubleValue >= maximumDoubleValue;

                // Reports once and stops at the first element out of range.
                if ( errorsFound ) {
                    messages.AddError( messagePrefix + "the initial value is outside of the valid range." );
                    return;
                }
            }
        }

        private void AssertValidExpression( ExpressionDescriptor expression ) {
            // Only an expression whose parameter display name is null or empty is accepted; any
            // other throws a plain Exception.
            if ( !String.IsNullOrEmpty( expression.ParameterName.DisplayName ) ) {
                throw new Exception( "Expression Parameter Name must be empty.  Arrays can't be derived from other arrays." );
            }
        }

        private MultiParameterArrayDescriptor ArrayDescriptor {
            get {
                // The cast throws InvalidCastException if the data type is any other kind of
                // descriptor.
                return (MultiParameterArrayDescriptor)DataTypeDescriptor;
            }
        }

    }
}
