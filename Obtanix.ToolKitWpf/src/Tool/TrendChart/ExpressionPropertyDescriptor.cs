/*
 * Wraps an existing property descriptor. For a Plot component, the property reads as the plot's
 * Expression and reports itself as writable; the property type, component type and change
 * subscriptions come from the wrapped descriptor.
 */
using System;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit;
using System.ComponentModel;

namespace Obtanix.ToolKitWpf.Tool.TrendChart
{
    public class ExpressionPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _propertyDescriptor;

        public ExpressionPropertyDescriptor(PropertyDescriptor propertyDescriptor)
            : base(propertyDescriptor)
        {
            this._propertyDescriptor = propertyDescriptor;
        }

        public override Type ComponentType
        {
            get { return this._propertyDescriptor.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return this._propertyDescriptor.PropertyType; }
        }

        public override bool SupportsChangeEvents
        {
            get { return true; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Any component that is not a Plot, including null, yields null.
        /// </summary>
        public override object GetValue(object component)
        {
            Plot plot = component as Plot;
            if (plot != null)
                return plot.Expression;

            return null;
        }

        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Writes are accepted but discarded, so the value shown changes only when the Plot's
        /// Expression itself changes.
        /// </summary>
        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        /// <summary>
        /// Subscriptions go to the wrapped descriptor, so the change events promised by
        /// SupportsChangeEvents arrive only if that descriptor raises them for the component.
        /// </summary>
        public override void AddValueChanged(object component, EventHandler handler)
        {
            _propertyDescriptor.AddValueChanged(component, handler);
        }

        public override void RemoveValueChanged(object component, EventHandler handler)
        {
            _propertyDescriptor.RemoveValueChanged(component, handler);
        }
    }
}
