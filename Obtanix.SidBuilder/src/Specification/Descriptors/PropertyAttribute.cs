using System;
using System.Collections.Generic;

namespace Obtanix.SidBuilder.Specification.Descriptors {
    /// <summary>
    /// Custom Attribute class that's applied to classes that require special treatment when they're selected in the PropertyGrid.
    /// 'Special Treatment' is defined in the property grid and in the instantiation of any Types in PropertyTypeList.
    /// </summary>
    public class PropertyAttribute : Attribute {
        private List<Type> _propertyTypeList = new List<Type>();
        public PropertyAttribute( Type[] propertyListType ) {
            // The given array is copied, so changing the caller's array later does not change this
            // attribute.
            _propertyTypeList = new List<Type>( propertyListType );
        }

        public List<Type> PropertyTypeList {
            get {
                return _propertyTypeList;
            }
        }
    }
}
