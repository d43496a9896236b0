/*
 * Wraps an existing property descriptor. The component type, property type and change
 * subscriptions come from the wrapped descriptor, while the value is read straight from a Plot's
 * Expression. Writes and resets do nothing here, and the property always reports itself as
 * writable, serializable and not resettable.
 */
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKitWpf.Utility;
using System;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.ToolDesigner.PropertyEditors
{
    /// <summary>
    /// Custom data type used to override trend plot expression property
    /// </summary>
    public class ExpressionPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _propertyDescriptor;

        /// <summary>
        /// Passing the wrapped descriptor to the base constructor copies its name and attributes.
        /// </summary>
        public ExpressionPropertyDescriptor(PropertyDescriptor propertyDescriptor) : base(propertyDescriptor)
        {
            _propertyDescriptor = propertyDescriptor;
        }

        public override Type ComponentType
        {
            get { return _propertyDescriptor.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get
            {
                // Always writable, whatever the wrapped descriptor reports.
                return false;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return _propertyDescriptor.PropertyType;
            }
        }

        public override bool SupportsChangeEvents
        {
            get { return true; }
        }

        /// <summary>
        /// Never resettable, which matches ResetValue doing nothing.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override object GetValue(object component)
        {
            var plot = component as Plot;
            // A null or non-Plot component yields null.
            if (plot != null) return plot.Expression;
            return null;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            // Expression Builder Handles This
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override void AddValueChanged(object component, EventHandler handler)
        {
            // Subscriptions go to the wrapped descriptor, so notifications follow the underlying
            // property.
            _propertyDescriptor.AddValueChanged(component, handler);
        }

        public override void RemoveValueChanged(object component, EventHandler handler)
        {
            _propertyDescriptor.RemoveValueChanged(component, handler);
        }
    }
}
