/*
 * Supplies a custom property description so that a property grid shows only the properties that
 * fit the object's current data type. The grid calls GetProperties, which takes the reflected
 * property list and looks up each property on its declaring type. A property that carries a
 * PropertyAttribute is kept only when that attribute's type list contains the runtime type of the
 * SpecItemDescriptor's DataTypeDescriptor; every other property found is kept as is. The other
 * interface members return the object itself, plain reflected data, or null.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using Obtanix.SidBuilder.Editors;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder.Specification.Descriptors
{
    public abstract class PropertyTypeDescriptor : ICustomTypeDescriptor 
    {
        #region ICustomTypeDescriptor Members

        /// <summary>
        /// Returning this tells the grid that this object owns every listed property, so edits are
        /// applied to it directly.
        /// </summary>
        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// Passing true makes TypeDescriptor skip the custom descriptor, so the lookup does not
        /// call back into this implementation.
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        /// <summary>
        /// Forwards with no attribute filter, so both overloads go through the same data-type
        /// filtering.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return ((ICustomTypeDescriptor)this).GetProperties( null );
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this);
        }

        /// <summary>
        /// Returning null here and in the members below means the grid gets no converter, editor,
        /// default property or events from this object.
        /// </summary>
        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            return null;
        }

        System.ComponentModel.EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return null;
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return null;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties( Attribute[] attributes )
        {
   			// Starts empty, and each reflected descriptor is added in reflected order only if it
   			// passes the checks below.
   			PropertyDescriptorCollection collection = new PropertyDescriptorCollection(null);
	        
            // The true argument reads the plain reflected properties instead of calling back into
            // this method.
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(this, attributes, true))
            {
                // A property whose PropertyInfo can't be found by name on its component type is
                // left out of the result.
                PropertyInfo property = descriptor.ComponentType.GetProperty(descriptor.Name);
                if (property != null)
                {
                    Attribute[] customAttributes = Attribute.GetCustomAttributes(property);
                    if (customAttributes.Length != 0)
                    {
                        // A property with attributes but no PropertyAttribute is kept, the same as
                        // a property with no attributes.
                        Attribute attr = ContainsPropertyAttributeList(customAttributes);
                        if (attr != null)
                        {
                            // For example, Minimum lists FixedRealDescriptor, FloatDescriptor,
                            // IntegerDescriptor, EnumeratedIntegerDescriptor and
                            // MultiParameterArrayDescriptor, so it is shown for an integer item
                            // and hidden for a BooleanDescriptor item.
                            if (FindPropertyType(property, attr))
                            {
                                collection.Add(descriptor);
                            }
                        }
                        else
                        {
                            collection.Add(descriptor);
                        }
                    }
                    else
                    {
                        collection.Add(descriptor);
                    }
                }
            }
			return collection;
        }

        /// <summary>
        /// Returns the first attribute whose type is exactly PropertyAttribute, or null; an
        /// attribute of a type derived from PropertyAttribute does not match.
        /// </summary>
        private Attribute ContainsPropertyAttributeList(Attribute[] attList)
        {
            foreach (Attribute attribute in attList)
            {
                if (attribute.GetType() == typeof(PropertyAttribute))
                {
                    return attribute;
                }
            }
            return null;
        }

        /// <summary>
        /// This finds the type of property based on the type of 
        /// data type descriptor of this specItem.
        /// </summary>
        private bool FindPropertyType(PropertyInfo pi, Attribute propertyAttributeList)
        {
            // Requires this object to be a SpecItemDescriptor, and compares the data type's exact
            // runtime type, so a subclass of a listed descriptor type does not match.
            return ((PropertyAttribute)propertyAttributeList).PropertyTypeList.Contains(((SpecItemDescriptor)this).DataTypeDescriptor.GetType());
        }

        #endregion
    }
}
