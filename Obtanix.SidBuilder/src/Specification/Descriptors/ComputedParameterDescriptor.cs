using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Computed parameter is a placeholder parameter.  SpecItemDescriptor does the bare minimum of operations to
   /// make sure it it valid per the schema.  Because it is tricky business to make a parameter that would
   /// match all features of any other parameter, and in many cases not appropriate, this parameter is meant
   /// to be only a placeholder that does not manipulate data as through would another parameter type.
   /// </summary>
   /// <remarks>
   /// ComputedParameterDescriptor.cs is part of the internal implemention of Obtanix.SidBuilder
   /// </remarks>
   internal class ComputedParameterDescriptor : SpecItemDescriptor
   {
      private ExpressionDescriptor _expressionDescriptor;

      /// <summary>
      /// The data type is always a high precision FloatDescriptor, so callers cannot choose one for
      /// a computed parameter.
      /// </summary>
      public ComputedParameterDescriptor(string name, AccessType access, int readSecurityLevel,
         int writeSecurityLevel, TextValue initialValue, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum,
         string units, string description, uint nonVolatileGroupId, ExpressionDescriptor expressionDescriptor)
         : base(name, access, new FloatDescriptor(FloatDescriptor.PrecisionEnum.PrecisionHigh), readSecurityLevel, writeSecurityLevel,
            initialValue, minimum, maximum, units, description, nonVolatileGroupId)
      {
         _expressionDescriptor = expressionDescriptor;
      }

      /// <summary>
      /// Copy constructor; the expression descriptor reference is shared with the source, not
      /// copied.
      /// </summary>
      public ComputedParameterDescriptor(ComputedParameterDescriptor descriptor)
         : base(descriptor)
      {
         _expressionDescriptor = descriptor.ExpressionDescriptor;
      }

      /// <summary>
      /// Exposing of a public setter property facilitates reflection property display, editing and serialization.
      /// </summary>
      public ExpressionDescriptor ExpressionDescriptor
      {
         get
         {
            return _expressionDescriptor;
         }

         set
         {
            _expressionDescriptor = value;
         }
      }

      /// <summary>
      /// These new members only hide the base properties from the property grid; the base values
      /// are still stored and read through the base type.
      /// </summary>
      [System.ComponentModel.Browsable(false)]
      public new RangeLimitDescriptor Maximum
      {
         get
         {
            return base.Maximum;
         }
      }

      [System.ComponentModel.Browsable(false)]
      public new RangeLimitDescriptor Minimum
      {
         get
         {
            return base.Minimum;
         }
      }


      [System.ComponentModel.Browsable(false)]
      public new DataTypeProperty DataType
      {
         get
         {
            return base.DataType;
         }
      }

      [System.ComponentModel.Browsable(false)]
      public new TextValue InitialValue
      {
         get
         {
            return base.InitialValue;
         }
      }

      [System.ComponentModel.Browsable(false)]
      public new uint NonVolatileGroupId
      {
         get
         {
            return base.NonVolatileGroupId;
         }
      }

      /// <summary>
      /// Only the access rule is checked here. A parameter whose initial access is ReadOnly must
      /// stay ReadOnly, otherwise an error is added to messages.
      /// </summary>
      public override void Validate(IUserMessages messages)
      {
         if (base.InitialAccess == AccessType.ReadOnly && base.Access != AccessType.ReadOnly)
         {
            messages.AddError("Parameter: " + this.Name.DisplayName + " must have ReadOnly access because the device only supports ReadOnly access for this parameter.");
         }
      }
   }
}
