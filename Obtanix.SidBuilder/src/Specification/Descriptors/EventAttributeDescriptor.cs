using System;
using System.ComponentModel;

using Obtanix.Sid;
using System.Xml.Serialization;
using Obtanix.Sid.Descriptors;
namespace Obtanix.SidBuilder.Specification.Descriptors
{
   /// <summary>
   /// Describes a constant or variable attribute that is attached to event status messages.
   /// </summary>
   public abstract class EventAttributeDescriptor : IDisposable, ICloneable
   {
      private string _name;
      private IDataTypeDescriptor _dataTypeDescriptor;
      private string _description;
      private bool _isConstant;

      /// <summary>
      /// IsConstant is fixed at construction and has no setter.
      /// </summary>
      protected EventAttributeDescriptor(IDataTypeDescriptor dataTypeDescriptor, string name, bool isConstant)
      {
         _dataTypeDescriptor = dataTypeDescriptor;
         _name = name;
         _isConstant = isConstant;
      }

      public abstract object DataTypeDescriptorObject { get; set; }

      public abstract object Clone();

      public void Dispose()
      {
      }

      public string Name
      {
         get
         {
            return _name;
         }
         set
         {
            _name = value;
         }
      }

      public string Description
      {
         get
         {
            return _description;
         }
         set
         {
            _description = value;
         }
      }

      /// <summary>
      /// Data Type Descriptor of the constant or variable.
      /// </summary>
      [Browsable(false)]
      public IDataTypeDescriptor DataTypeDescriptor
      {
         get
         {
            return _dataTypeDescriptor;
         }

         set
         {
            _dataTypeDescriptor = value;
         }
      }

      /// <summary>
      /// Is this attribute a variable attribute with data coming from the device
      /// or a constant attribute with data defined in the Kernel Signature Data.
      /// </summary>
      [DisplayName("Is Constant")]
      [Description("Is this attribute a variable attribute with data coming from the device "
         + "or a constant attribute with data defined in the ToolKit.")]
      public bool IsConstant
      {
         get
         {
            return _isConstant;
         }
      }

      /// <summary>
      /// Attempts to determine an appropriate initial data value from the current data type
      /// and/or default values listed in the specification.
      /// </summary>
      /// <returns>A string value with a potentially lossless value perfectly matching the initial/default values.</returns>
      public string GetInitialValue()
      {
         // Example: a bit vector gives "0", a boolean gives "False", and an integer gives its
         // default minimum, such as the lowest used value of an enumeration.
         if (_dataTypeDescriptor != null)
         {
            if (_dataTypeDescriptor is BitVectorDescriptor)
            {
               return "0";
            }
            if (_dataTypeDescriptor is BooleanDescriptor)
            {
               return false.ToString();
            }
            if (_dataTypeDescriptor is IntegerDescriptor)
            {
               // Attempting to ensure data really is initialized before referenced.
               return _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsString();
            }
            // Any other data type gets this literal text as its initial value.
            return "EmptyString";
         }
         return null;
      }

      /// <summary>
      /// Attempts to ensure the input string value follows the format appropriate for the data type descriptor.
      /// </summary>
      /// <param name="value">The input string that needs to conform to it's descriptor.</param>
      /// <returns>null, if the value param is null, or a string formatted based on the descriptor ruleset.</returns>
      public string GetDataTypeValue(string value)
      {
         // Null or empty input gives null whatever the data type.
         if (string.IsNullOrEmpty(value))
         {
            return null;
         }
         if (_dataTypeDescriptor != null)
         {
            if (_dataTypeDescriptor is BooleanDescriptor)
            {
               // Make sure that the value can be parsed into a boolean
               try
               {
                  return bool.Parse(value).ToString();
               }
               catch (FormatException)
               {
                  // Text that is not a boolean falls back to a number: a value above zero becomes
                  // True and zero or below becomes False. Text that is not a number either gives
                  // False, while a number outside the int range throws OverflowException, which is
                  // not caught.
                  try
                  {
                     // Provide a best match attempt
                     if (int.Parse(value) > 0)
                     {
                        return true.ToString();
                     }

                     return false.ToString();
                  }
                  catch (FormatException)
                  {
                     return false.ToString();
                  }
               }
            }
            // Example: "true" gives "1" and "false" gives "0". Other text is kept if the
            // descriptor can parse it, otherwise it is replaced by the initial value.
            if (_dataTypeDescriptor is IntegerDescriptor || _dataTypeDescriptor is BitVectorDescriptor)
            {
               try
               {
                  // Make sure we didn't just forget to change the descriptor when we changed the input value.
                  if (bool.Parse(value) == true)
                  {
                     return "1";
                  }
                  return "0";
               }
               catch (FormatException)
               {
                  if (_dataTypeDescriptor.CanParse( new TextValue(value)))
                  {
                     return value;
                  }
                  return GetInitialValue();
               }
            }
            return value;
         }
         return null;
      }

      /// <summary>
      /// Integers are checked against the data type's default limits, not against limits set on the
      /// attribute. Any other data type passes.
      /// </summary>
      public bool VerifyValueWithinRange(TextValue tv)
      {
         if (_dataTypeDescriptor is IntegerDescriptor)
         {
            long min = _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsLong();
            long max = _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsLong();
            long value = tv.AsLong();
            if ((value < min) || (value > max))
            {
               return false;

            }
            return true;
         }

         if (_dataTypeDescriptor is BooleanDescriptor)
         {
            try
            {
               bool b = tv.AsBoolean();

               return true;
            }
            catch (FormatException)
            {
            }
            return false;
         }

         return true;
      }

      public override string ToString()
      {
         return _name;
      }

      public override bool Equals(object obj)
      {
         EventAttributeDescriptor that = obj as EventAttributeDescriptor;

         if (that == null)
         {
            return false;
         }
         // When both data types are set, matching types count as equal even if the instances
         // differ; otherwise the data type references must be identical.
         if (_dataTypeDescriptor != null && that._dataTypeDescriptor != null)
         {
            if (string.Equals(_name, that._name))
            {
               if ((_dataTypeDescriptor == that._dataTypeDescriptor) || _dataTypeDescriptor.GetType() == that._dataTypeDescriptor.GetType())
               {
                  if (string.Equals(_description, that._description))
                  {
                     return (_isConstant == that._isConstant);
                  }
               }
            }
            return false;
         }
         else
         {
            return (string.Equals(_name, that._name) && (_dataTypeDescriptor == that._dataTypeDescriptor) &&
               string.Equals(_description, that._description) && _isConstant == that._isConstant);
         }
      }

      /// <summary>
      /// Reference hash, so value-equal attributes can hash differently when used as dictionary
      /// keys.
      /// </summary>
      public override int GetHashCode()
      {
         return base.GetHashCode();
      }
   }
}
