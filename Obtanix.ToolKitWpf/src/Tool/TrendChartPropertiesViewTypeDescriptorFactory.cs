/*
 * Supplies property descriptions for trend chart descriptors in run mode. For a
 * TrendChartDescriptor instance it builds a TrendChartTypeDescriptor; for a type-only query or any
 * other object it returns null.
 */
using Obtanix.ToolKit.Tool;
using System.ComponentModel;
using System;

namespace Obtanix.ToolKitWpf.Tool
{
    public class TrendChartPropertiesViewTypeDescriptorFactory : TypeDescriptionProvider
    {
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            if (instance != null)
            {
                if (instance is TrendChartDescriptor)
                {
                    return new Obtanix.ToolKitWpf.Tool.TrendChartTypeDescriptor(instance as Obtanix.ToolKit.Tool.TrendChartDescriptor,
                                                                         ControlDescriptorTypeDescriptor.Mode.Run);
                }
            }
            return null;
        }
    }
}
